// Stand-in for the engine's UnityEngine.Networking.NetworkReader (UNet): reads the bytes NetworkWriter wrote, in the same layout.
using System;
using System.Text;

namespace UnityEngine.Networking
{
    public class NetworkReader
    {
        private const int MaxStringLength = 1024 * 32;

        private static readonly UTF8Encoding s_Encoding = new UTF8Encoding();

        private readonly byte[] _buffer;
        private readonly int _length;
        private int _position;

        public NetworkReader()
        {
            _buffer = new byte[1024];
            _length = _buffer.Length;
        }

        /// <summary>
        /// UNet's reader built from a writer wraps the writer's whole underlying array, so its
        /// Length and read bounds cover the full capacity. This stub stops at the bytes written, so
        /// reading past them throws here, where UNet would return whatever bytes are left in the
        /// array.
        /// </summary>
        public NetworkReader(NetworkWriter writer)
        {
            ArraySegment<byte> segment = writer.AsArraySegment();
            _buffer = segment.Array;
            _length = segment.Count;
        }

        public NetworkReader(byte[] buffer)
        {
            _buffer = buffer;
            _length = buffer.Length;
        }

        internal NetworkReader(byte[] buffer, int length)
        {
            _buffer = buffer;
            _length = length;
        }

        public uint Position
        {
            get { return (uint)_position; }
        }

        public int Length
        {
            get { return _length; }
        }

        internal void Replace(int position)
        {
            _position = position;
        }

        private byte ReadByteInternal()
        {
            if (_position >= _length)
            {
                throw new IndexOutOfRangeException("NetworkReader:ReadByte out of range:" + ToString());
            }
            return _buffer[_position++];
        }

        private void ReadBytesInternal(byte[] buffer, int count)
        {
            if (_position + count > _length)
            {
                throw new IndexOutOfRangeException("NetworkReader:ReadBytes out of range: (" + count + ") " + ToString());
            }
            Array.Copy(_buffer, _position, buffer, 0, count);
            _position += count;
        }

        public uint ReadPackedUInt32()
        {
            byte a0 = ReadByte();
            if (a0 < 241)
            {
                return a0;
            }
            byte a1 = ReadByte();
            if (a0 >= 241 && a0 <= 248)
            {
                return (uint)(240 + 256 * (a0 - 241) + a1);
            }
            byte a2 = ReadByte();
            if (a0 == 249)
            {
                return (uint)(2288 + 256 * a1 + a2);
            }
            byte a3 = ReadByte();
            if (a0 == 250)
            {
                return a1 + ((uint)a2 << 8) + ((uint)a3 << 16);
            }
            byte a4 = ReadByte();
            if (a0 >= 251)
            {
                return a1 + ((uint)a2 << 8) + ((uint)a3 << 16) + ((uint)a4 << 24);
            }
            throw new IndexOutOfRangeException("ReadPackedUInt32() failure: " + a0);
        }

        public ulong ReadPackedUInt64()
        {
            byte a0 = ReadByte();
            if (a0 < 241)
            {
                return a0;
            }
            byte a1 = ReadByte();
            if (a0 >= 241 && a0 <= 248)
            {
                return 240 + 256 * (a0 - 241UL) + a1;
            }
            byte a2 = ReadByte();
            if (a0 == 249)
            {
                return 2288 + 256UL * a1 + a2;
            }
            int count = a0 - 247;
            ulong value = a1 + ((ulong)a2 << 8);
            for (int i = 2; i < count; i++)
            {
                value += (ulong)ReadByte() << (8 * i);
            }
            return value;
        }

        public NetworkInstanceId ReadNetworkId()
        {
            return new NetworkInstanceId(ReadPackedUInt32());
        }

        public byte ReadByte()
        {
            return ReadByteInternal();
        }

        public sbyte ReadSByte()
        {
            return (sbyte)ReadByteInternal();
        }

        public short ReadInt16()
        {
            ushort value = 0;
            value |= ReadByteInternal();
            value |= (ushort)(ReadByteInternal() << 8);
            return (short)value;
        }

        public ushort ReadUInt16()
        {
            ushort value = 0;
            value |= ReadByteInternal();
            value |= (ushort)(ReadByteInternal() << 8);
            return value;
        }

        public int ReadInt32()
        {
            return (int)ReadUInt32();
        }

        public uint ReadUInt32()
        {
            uint value = 0;
            value |= ReadByteInternal();
            value |= (uint)(ReadByteInternal() << 8);
            value |= (uint)(ReadByteInternal() << 16);
            value |= (uint)(ReadByteInternal() << 24);
            return value;
        }

        public float ReadSingle()
        {
            return BitConverter.UInt32BitsToSingle(ReadUInt32());
        }

        public string ReadString()
        {
            ushort numBytes = ReadUInt16();
            if (numBytes == 0)
            {
                return string.Empty;
            }
            if (numBytes >= MaxStringLength)
            {
                throw new IndexOutOfRangeException("ReadString() too long: " + numBytes);
            }
            if (_position + numBytes > _length)
            {
                throw new IndexOutOfRangeException("NetworkReader:ReadString out of range: (" + numBytes + ") " + ToString());
            }
            string value = s_Encoding.GetString(_buffer, _position, numBytes);
            _position += numBytes;
            return value;
        }

        public bool ReadBoolean()
        {
            return ReadByteInternal() == 1;
        }

        public byte[] ReadBytes(int count)
        {
            if (count < 0)
            {
                throw new IndexOutOfRangeException("NetworkReader ReadBytes " + count);
            }
            byte[] value = new byte[count];
            ReadBytesInternal(value, count);
            return value;
        }

        public byte[] ReadBytesAndSize()
        {
            ushort sz = ReadUInt16();
            if (sz == 0)
            {
                return new byte[0];
            }
            return ReadBytes(sz);
        }

        public Vector3 ReadVector3()
        {
            return new Vector3(ReadSingle(), ReadSingle(), ReadSingle());
        }

        public Quaternion ReadQuaternion()
        {
            return new Quaternion(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());
        }

        public NetworkHash128 ReadNetworkHash128()
        {
            NetworkHash128 hash;
            hash.i0 = ReadByte();
            hash.i1 = ReadByte();
            hash.i2 = ReadByte();
            hash.i3 = ReadByte();
            hash.i4 = ReadByte();
            hash.i5 = ReadByte();
            hash.i6 = ReadByte();
            hash.i7 = ReadByte();
            hash.i8 = ReadByte();
            hash.i9 = ReadByte();
            hash.i10 = ReadByte();
            hash.i11 = ReadByte();
            hash.i12 = ReadByte();
            hash.i13 = ReadByte();
            hash.i14 = ReadByte();
            hash.i15 = ReadByte();
            return hash;
        }

        public override string ToString()
        {
            return "NetBuf sz:" + _length + " pos:" + _position;
        }
    }
}
