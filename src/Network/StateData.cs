/*
 * Carries one serialized state frame as raw bytes, with a timestamp and a main index. Create
 * copies the sender's bytes into the message's own buffer. Deserialize reads the bytes back, grows
 * the buffer when needed and rebuilds CurrentFrame from it.
 */
using System;
using UnityEngine.Networking;

namespace Network
{
    /// <summary>
    /// One state frame of the player's game layer, packed as bytes, with the index of the frame
    /// it is a diff against (-1 for a full frame).
    /// </summary>
    public class StateData : BaseData
    {
        public const short MsgType = 1049;

        private Frame _currentFrame = new Frame();
        /// <summary>
        /// Starts at StateManager.BUFFER_SIZE and is only ever enlarged, never shrunk.
        /// </summary>
        private byte[] _buffer = new byte[StateManager.BUFFER_SIZE];
        private int _length;

        public Frame CurrentFrame
        {
            get { return _currentFrame; }
            set { _currentFrame = value; }
        }

        public short MainIndex { get; private set; }
        public int Timestamp { get; private set; }

        public static StateData Create(byte[] bytes, int length, short mainIndex, int timestamp)
        {
            var data = DataFactory.Create<StateData>();
            if (data._buffer.Length < length)
            {
                Array.Resize(ref data._buffer, length);
            }
            // The bytes are copied, so the caller may change its own array after Create returns.
            Array.Copy(bytes, data._buffer, length);
            data._length = length;
            data.MainIndex = mainIndex;
            data.Timestamp = timestamp;
            return data;
        }

        public override void Deserialize(NetworkReader reader)
        {
            Timestamp = reader.ReadInt32();
            MainIndex = reader.ReadInt16();
            // The length is read as a UInt16 to match the size prefix that WriteBytesAndSize puts
            // before the bytes in Serialize.
            _length = reader.ReadUInt16();
            if (_buffer.Length < _length)
            {
                Array.Resize(ref _buffer, _length);
            }
            reader.ReadBuffer(_buffer, _length);
            _currentFrame.FromBytes(_buffer);
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(Timestamp);
            writer.Write(MainIndex);
            writer.WriteBytesAndSize(_buffer, _length);
        }

        public override string EventName
        {
            get { return Connector.EVENT_FRAME_RECIEVED; }
        }
    }
}
