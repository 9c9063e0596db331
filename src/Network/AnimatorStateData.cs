/*
 * Carries one serialized animator frame with a timestamp. On the sending side, Create copies the
 * caller's bytes into _buffer and Serialize writes them with a length prefix. On the receiving
 * side, Deserialize reads the prefixed bytes into the separate _readBuffer and decodes them into
 * CurrentFrame.
 */
using System;
using UnityEngine.Networking;

namespace Network
{
    public class AnimatorStateData : BaseData
    {
        public const int BUFFER_SIZE = 1024;

        public const short MsgType = 1089;

        private AnimatorFrame _currentFrame = new AnimatorFrame();
        /// <summary>
        /// Both buffers start at BUFFER_SIZE and only ever grow, so once a large frame arrives the
        /// larger array is kept for later messages.
        /// </summary>
        private byte[] _buffer = new byte[BUFFER_SIZE];
        private byte[] _readBuffer = new byte[BUFFER_SIZE];
        private int _length;

        public AnimatorStateData() { }

        public AnimatorFrame CurrentFrame
        {
            get { return _currentFrame; }
            set { _currentFrame = value; }
        }
        
        public int Timestamp { get; private set; }

        public static AnimatorStateData Create(byte[] bytes, int length, int timestamp)
        {
            var instance = DataFactory.Create<AnimatorStateData>();
            instance.SetBytes(bytes, length);
            instance.Timestamp = timestamp;

            return instance;
        }

        private void SetBytes(byte[] bytes, int length)
        {
            // _length, not the array size, limits what Serialize sends, since the buffer may be
            // larger than the data.
            _length = length;
            ResizeBuffer(ref _buffer, length);
            Array.Copy(bytes, _buffer, length);
        }

        public override void Deserialize(NetworkReader reader)
        {
            Timestamp = reader.ReadInt32();
            ReadBuffer(reader, ref _readBuffer);
            _currentFrame.FromBytes(_readBuffer);
        }

        private int ReadBuffer(NetworkReader reader, ref byte[] buffer)
        {
            // This 16-bit size matches the prefix WriteBytesAndSize puts before the bytes, so a
            // frame holds at most 65535 bytes.
            ushort size = reader.ReadUInt16();
            ResizeBuffer(ref buffer, size);
            NetworkReaderExt.ReadBuffer(reader, buffer, size);

            return size;
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(Timestamp);
            writer.WriteBytesAndSize(_buffer, _length);
        }

        private void ResizeBuffer(ref byte[] buffer, int length)
        {
            if (buffer.Length < length)
            {
                Array.Resize(ref buffer, length);
            }
        }

        public override string EventName
        {
            get
            {
                return "Connector.animatorFrameRecieved";
            }
        }
    }
}
