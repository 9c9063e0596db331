// Stand-in for the engine's internal UnityEngine.Networking.ChannelPacket (UNet): the bytes queued on a channel before they go out.
using System;

namespace UnityEngine.Networking
{
    internal struct ChannelPacket
    {
        private int _position;
        private byte[] _buffer;

        public ChannelPacket(int packetSize)
        {
            _position = 0;
            _buffer = new byte[packetSize];
        }

        public void Reset()
        {
            _position = 0;
        }

        public bool IsEmpty()
        {
            return _position == 0;
        }

        public void Write(byte[] bytes, int numBytes)
        {
            // The buffer grows to fit any write, where the engine's packet keeps a fixed size and
            // the channel checks for space first.
            if (_position + numBytes > _buffer.Length)
            {
                Array.Resize(ref _buffer, Math.Max(_buffer.Length * 2, _position + numBytes));
            }
            Array.Copy(bytes, 0, _buffer, _position, numBytes);
            _position += numBytes;
        }

        internal byte[] ToArray()
        {
            byte[] result = new byte[_position];
            Array.Copy(_buffer, result, _position);
            return result;
        }
    }
}
