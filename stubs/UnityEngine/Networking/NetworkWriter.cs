// Stand-in for the engine's UnityEngine.Networking.NetworkWriter (UNet): writes values as little-endian bytes into a growing buffer.
using System;
using System.Text;

namespace UnityEngine.Networking
{
    public class NetworkWriter
    {
        private const int MaxStringLength = 1024 * 32;

        private static readonly UTF8Encoding s_Encoding = new UTF8Encoding();
        private static readonly byte[] s_StringWriteBuffer = new byte[MaxStringLength];

        private byte[] _buffer;
        private int _position;

        public NetworkWriter()
        {
            _buffer = new byte[64];
        }

        public NetworkWriter(byte[] buffer)
        {
            _buffer = buffer;
        }

        public short Position
        {
            get { return (short)_position; }
        }

        public byte[] ToArray()
        {
            byte[] result = new byte[_position];
            Array.Copy(_buffer, result, _position);
            return result;
        }

        public byte[] AsArray()
        {
            return _buffer;
        }

        internal ArraySegment<byte> AsArraySegment()
        {
            return new ArraySegment<byte>(_buffer, 0, _position);
        }

        private void Reserve(int count)
        {
            if (_position + count <= _buffer.Length)
            {
                return;
            }
            // The buffer doubles, or grows to the exact size needed if that is larger, where
            // UNet's buffer grows by a factor of 1.5. Only the capacity differs, and with it the
            // length of AsArray, not the bytes written.
            int size = Math.Max(_buffer.Length * 2, _position + count);
            Array.Resize(ref _buffer, size);
        }

        private void WriteByteInternal(byte value)
        {
            Reserve(1);
            _buffer[_position++] = value;
        }

        private void WriteBytesInternal(byte[] buffer, int offset, int count)
        {
            Reserve(count);
            Array.Copy(buffer, offset, _buffer, _position, count);
            _position += count;
        }

        public void WritePackedUInt32(uint value)
        {
            if (value <= 240)
            {
                WriteByteInternal((byte)value);
                return;
            }
            if (value <= 2287)
            {
                WriteByteInternal((byte)((value - 240) / 256 + 241));
                WriteByteInternal((byte)((value - 240) % 256));
                return;
            }
            if (value <= 67823)
            {
                WriteByteInternal(249);
                WriteByteInternal((byte)((value - 2288) / 256));
                WriteByteInternal((byte)((value - 2288) % 256));
                return;
            }
            if (value <= 16777215)
            {
                WriteByteInternal(250);
                WriteByteInternal((byte)(value & 0xFF));
                WriteByteInternal((byte)((value >> 8) & 0xFF));
                WriteByteInternal((byte)((value >> 16) & 0xFF));
                return;
            }
            WriteByteInternal(251);
            WriteByteInternal((byte)(value & 0xFF));
            WriteByteInternal((byte)((value >> 8) & 0xFF));
            WriteByteInternal((byte)((value >> 16) & 0xFF));
            WriteByteInternal((byte)((value >> 24) & 0xFF));
        }

        public void WritePackedUInt64(ulong value)
        {
            if (value <= 240)
            {
                WriteByteInternal((byte)value);
                return;
            }
            if (value <= 2287)
            {
                WriteByteInternal((byte)((value - 240) / 256 + 241));
                WriteByteInternal((byte)((value - 240) % 256));
                return;
            }
            if (value <= 67823)
            {
                WriteByteInternal(249);
                WriteByteInternal((byte)((value - 2288) / 256));
                WriteByteInternal((byte)((value - 2288) % 256));
                return;
            }
            int count;
            if (value <= 16777215)
            {
                count = 3;
            }
            else if (value <= 4294967295)
            {
                count = 4;
            }
            else if (value <= 1099511627775)
            {
                count = 5;
            }
            else if (value <= 281474976710655)
            {
                count = 6;
            }
            else if (value <= 72057594037927935)
            {
                count = 7;
            }
            else
            {
                count = 8;
            }
            WriteByteInternal((byte)(247 + count));
            for (int i = 0; i < count; i++)
            {
                WriteByteInternal((byte)((value >> (8 * i)) & 0xFF));
            }
        }

        public void Write(NetworkInstanceId value)
        {
            WritePackedUInt32(value.Value);
        }

        public void Write(char value)
        {
            WriteByteInternal((byte)value);
        }

        public void Write(byte value)
        {
            WriteByteInternal(value);
        }

        public void Write(sbyte value)
        {
            WriteByteInternal((byte)value);
        }

        public void Write(short value)
        {
            WriteByteInternal((byte)(value & 0xFF));
            WriteByteInternal((byte)((value >> 8) & 0xFF));
        }

        public void Write(ushort value)
        {
            WriteByteInternal((byte)(value & 0xFF));
            WriteByteInternal((byte)((value >> 8) & 0xFF));
        }

        public void Write(int value)
        {
            Write((uint)value);
        }

        public void Write(uint value)
        {
            WriteByteInternal((byte)(value & 0xFF));
            WriteByteInternal((byte)((value >> 8) & 0xFF));
            WriteByteInternal((byte)((value >> 16) & 0xFF));
            WriteByteInternal((byte)((value >> 24) & 0xFF));
        }

        public void Write(long value)
        {
            Write((ulong)value);
        }

        public void Write(ulong value)
        {
            for (int i = 0; i < 8; i++)
            {
                WriteByteInternal((byte)((value >> (8 * i)) & 0xFF));
            }
        }

        public void Write(float value)
        {
            Write(BitConverter.SingleToUInt32Bits(value));
        }

        public void Write(double value)
        {
            Write(BitConverter.DoubleToUInt64Bits(value));
        }

        public void Write(decimal value)
        {
            int[] bits = decimal.GetBits(value);
            for (int i = 0; i < 4; i++)
            {
                Write(bits[i]);
            }
        }

        public void Write(string value)
        {
            if (value == null)
            {
                Write((ushort)0);
                return;
            }
            int count = s_Encoding.GetByteCount(value);
            if (count >= MaxStringLength)
            {
                throw new IndexOutOfRangeException("Serialize(string) too long: " + value.Length);
            }
            Write((ushort)count);
            int written = s_Encoding.GetBytes(value, 0, value.Length, s_StringWriteBuffer, 0);
            WriteBytesInternal(s_StringWriteBuffer, 0, written);
        }

        public void Write(bool value)
        {
            WriteByteInternal((byte)(value ? 1 : 0));
        }

        public void Write(byte[] buffer, int count)
        {
            if (count > ushort.MaxValue)
            {
                if (LogFilter.logError)
                {
                    Debug.LogError("NetworkWriter Write: buffer is too large (" + count + ") bytes. The maximum buffer size is 64K bytes.");
                }
                return;
            }
            WriteBytesInternal(buffer, 0, count);
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            if (count > ushort.MaxValue)
            {
                if (LogFilter.logError)
                {
                    Debug.LogError("NetworkWriter Write: buffer is too large (" + count + ") bytes. The maximum buffer size is 64K bytes.");
                }
                return;
            }
            WriteBytesInternal(buffer, offset, count);
        }

        public void WriteBytesAndSize(byte[] buffer, int count)
        {
            if (buffer == null || count == 0)
            {
                Write((ushort)0);
                return;
            }
            if (count > ushort.MaxValue)
            {
                if (LogFilter.logError)
                {
                    Debug.LogError("NetworkWriter WriteBytesAndSize: buffer is too large (" + count + ") bytes. The maximum buffer size is 64K bytes.");
                }
                return;
            }
            Write((ushort)count);
            WriteBytesInternal(buffer, 0, count);
        }

        public void WriteBytesFull(byte[] buffer)
        {
            if (buffer == null)
            {
                Write((ushort)0);
                return;
            }
            if (buffer.Length > ushort.MaxValue)
            {
                if (LogFilter.logError)
                {
                    Debug.LogError("NetworkWriter WriteBytes: buffer is too large (" + buffer.Length + ") bytes. The maximum buffer size is 64K bytes.");
                }
                return;
            }
            Write((ushort)buffer.Length);
            WriteBytesInternal(buffer, 0, buffer.Length);
        }

        public void Write(Vector2 value)
        {
            Write(value.x);
            Write(value.y);
        }

        public void Write(Vector3 value)
        {
            Write(value.x);
            Write(value.y);
            Write(value.z);
        }

        public void Write(Vector4 value)
        {
            Write(value.x);
            Write(value.y);
            Write(value.z);
            Write(value.w);
        }

        public void Write(Color value)
        {
            Write(value.r);
            Write(value.g);
            Write(value.b);
            Write(value.a);
        }

        public void Write(Color32 value)
        {
            Write(value.r);
            Write(value.g);
            Write(value.b);
            Write(value.a);
        }

        public void Write(Quaternion value)
        {
            Write(value.x);
            Write(value.y);
            Write(value.z);
            Write(value.w);
        }

        public void Write(Rect value)
        {
            Write(value.xMin);
            Write(value.yMin);
            Write(value.width);
            Write(value.height);
        }

        public void Write(NetworkHash128 value)
        {
            Write(value.i0);
            Write(value.i1);
            Write(value.i2);
            Write(value.i3);
            Write(value.i4);
            Write(value.i5);
            Write(value.i6);
            Write(value.i7);
            Write(value.i8);
            Write(value.i9);
            Write(value.i10);
            Write(value.i11);
            Write(value.i12);
            Write(value.i13);
            Write(value.i14);
            Write(value.i15);
        }

        public void Write(MessageBase msg)
        {
            msg.Serialize(this);
        }

        public void SeekZero()
        {
            _position = 0;
        }

        public void StartMessage(short msgType)
        {
            SeekZero();
            WriteByteInternal(0);
            WriteByteInternal(0);
            Write(msgType);
        }

        public void FinishMessage()
        {
            ushort size = (ushort)(_position - 4);
            _buffer[0] = (byte)(size & 0xFF);
            _buffer[1] = (byte)((size >> 8) & 0xFF);
        }
    }
}
