// Stand-in for the game server's AMF3 codec: the values the client's Amf class reads and writes (no dates, objects or XML).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace GameServer
{
    public static class Amf3
    {
        private const int MinInt = -(1 << 28);
        private const int MaxInt = (1 << 28) - 1;

        // The plain values of a reply: null, bool, string, long or int, double, IDictionary (keyed array), IEnumerable (dense array).
        // Strings are written inline.
        public static void Write(Stream s, object value)
        {
            if (value == null)
            {
                s.WriteByte(0x01);
            }
            else if (value is bool)
            {
                s.WriteByte((bool)value ? (byte)0x03 : (byte)0x02);
            }
            else if (value is string)
            {
                s.WriteByte(0x06);
                WriteString(s, (string)value);
            }
            else if (value is long || value is int)
            {
                long n = Convert.ToInt64(value);
                if (n >= MinInt && n <= MaxInt)
                {
                    s.WriteByte(0x04);
                    WriteU29(s, (int)n & 0x1fffffff);
                }
                else
                {
                    WriteDouble(s, n);
                }
            }
            else if (value is double)
            {
                WriteDouble(s, (double)value);
            }
            else if (value is IDictionary)
            {
                s.WriteByte(0x09);
                WriteU29(s, 1);
                foreach (DictionaryEntry entry in (IDictionary)value)
                {
                    WriteString(s, entry.Key.ToString());
                    Write(s, entry.Value);
                }
                s.WriteByte(0x01);
            }
            else
            {
                var items = new List<object>();
                foreach (object item in (IEnumerable)value)
                {
                    items.Add(item);
                }
                s.WriteByte(0x09);
                WriteU29(s, (items.Count << 1) | 1);
                s.WriteByte(0x01);
                foreach (object item in items)
                {
                    Write(s, item);
                }
            }
        }

        private static void WriteDouble(Stream s, double d)
        {
            s.WriteByte(0x05);
            byte[] bytes = BitConverter.GetBytes(d);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }
            s.Write(bytes, 0, 8);
        }

        private static void WriteString(Stream s, string str)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(str);
            WriteU29(s, (bytes.Length << 1) | 1);
            s.Write(bytes, 0, bytes.Length);
        }

        private static void WriteU29(Stream s, int v)
        {
            if (v <= 0x7f)
            {
                s.WriteByte((byte)v);
            }
            else if (v <= 0x3fff)
            {
                s.WriteByte((byte)((v >> 7) | 0x80));
                s.WriteByte((byte)(v & 0x7f));
            }
            else if (v <= 0x1fffff)
            {
                s.WriteByte((byte)((v >> 14) | 0x80));
                s.WriteByte((byte)(((v >> 7) & 0x7f) | 0x80));
                s.WriteByte((byte)(v & 0x7f));
            }
            else
            {
                s.WriteByte((byte)((v >> 22) | 0x80));
                s.WriteByte((byte)(((v >> 15) & 0x7f) | 0x80));
                s.WriteByte((byte)(((v >> 8) & 0x7f) | 0x80));
                s.WriteByte((byte)(v & 0xff));
            }
        }

        // Arrays come back as Dictionary<string, object> (dense items under "0", "1", ... when keys are present too) or List<object>.
        // The client writes no date and no array reference.
        public static object Read(byte[] buffer)
        {
            return new Reader(buffer).Value();
        }

        private class Reader
        {
            private readonly byte[] _buffer;
            private readonly List<string> _strings = new List<string>();
            private int _pos;

            public Reader(byte[] buffer)
            {
                _buffer = buffer;
            }

            public object Value()
            {
                byte marker = _buffer[_pos++];
                switch (marker)
                {
                    // AMF3 keeps an undefined marker apart from null; this reader returns null for
                    // both.
                    case 0x00:
                    case 0x01:
                        return null;
                    case 0x02:
                        return false;
                    case 0x03:
                        return true;
                    case 0x04:
                        int n = U29();
                        return (n & 0x10000000) != 0 ? n - 0x20000000 : n;
                    case 0x05:
                        return Double();
                    case 0x06:
                        return String();
                    case 0x09:
                        return Array();
                    default:
                        throw new InvalidDataException("AMF3 marker " + marker + " is not read here");
                }
            }

            private object Array()
            {
                int header = U29();
                var keyed = new Dictionary<string, object>();
                for (string key = String(); key.Length > 0; key = String())
                {
                    keyed[key] = Value();
                }
                int count = header >> 1;
                if (count == 0)
                {
                    return keyed;
                }
                var dense = new List<object>();
                for (int i = 0; i < count; i++)
                {
                    dense.Add(Value());
                }
                if (keyed.Count == 0)
                {
                    return dense;
                }
                for (int i = 0; i < count; i++)
                {
                    keyed[i.ToString()] = dense[i];
                }
                return keyed;
            }

            private string String()
            {
                int header = U29();
                if ((header & 1) == 0)
                {
                    return _strings[header >> 1];
                }
                int length = header >> 1;
                string str = Encoding.UTF8.GetString(_buffer, _pos, length);
                _pos += length;
                if (length > 0)
                {
                    _strings.Add(str);
                }
                return str;
            }

            private double Double()
            {
                byte[] bytes = new byte[8];
                System.Array.Copy(_buffer, _pos, bytes, 0, 8);
                _pos += 8;
                if (BitConverter.IsLittleEndian)
                {
                    System.Array.Reverse(bytes);
                }
                return BitConverter.ToDouble(bytes, 0);
            }

            private int U29()
            {
                int value = 0;
                for (int i = 0; i < 4; i++)
                {
                    byte b = _buffer[_pos++];
                    if (i == 3)
                    {
                        return (value << 8) | b;
                    }
                    value = (value << 7) | (b & 0x7f);
                    if ((b & 0x80) == 0)
                    {
                        break;
                    }
                }
                return value;
            }
        }
    }
}
