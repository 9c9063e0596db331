/*
 * Packs one animator parameter change into a byte plus an optional 16-bit value. Bits 3 to 7 of
 * _data hold the parameter index, bit 0 a bool value, bit 1 marks that a short value follows, and
 * bit 2 that another state follows in the stream.
 */
using System;
using Network;

namespace GamePlay.Sync
{
    public struct AnimatorState
    {
        public const int SET_BOOL_FALSE = 0;
        public const int SET_BOOL_TRUE = 1;
        public const int MAX_INDEX_VALUE = 32;
        public const float QUANTIZATION_FACTOR = 1000f;

        private const int HAS_VALUE_MASK = 0x2;
        private const int SEQUENCE_MASK = 0x4;

        public byte _data;
        public short _value;

        public AnimatorState(int index, bool value)
        {
            if (index >= MAX_INDEX_VALUE)
            {
                throw new ArgumentOutOfRangeException("index");
            }

            // Example: index 5 set to true gives (5 << 3) | 1 = 41.
            _data = (byte)((index << 3) | (value ? SET_BOOL_TRUE : SET_BOOL_FALSE));
            _value = 0;
        }

        public AnimatorState(int index, int value)
        {
            if (value > Int16.MaxValue || value < Int16.MinValue)
            {
                throw new ArgumentOutOfRangeException("value");
            }

            _data = (byte)((index << 3) | HAS_VALUE_MASK);
            _value = (short)value;
        }

        public AnimatorState(int index, float value)
        {
            // Floats travel as thousandths: 1.5 is stored as 1500, so values beyond about ±32.767
            // are rejected.
            var quantizedValue = value * QUANTIZATION_FACTOR;
            if (quantizedValue > Int16.MaxValue || quantizedValue < Int16.MinValue)
            {
                throw new ArgumentOutOfRangeException("value");
            }

            _data = (byte)((index << 3) | HAS_VALUE_MASK);
            _value = (short)quantizedValue;
        }

        public int GetIndex()
        {
            return _data >> 3;
        }

        public bool GetValue()
        {
            return (_data & 0x1) != 0;
        }

        public int GetInteger()
        {
            return _value;
        }

        public float GetFloat()
        {
            return _value / QUANTIZATION_FACTOR;
        }

        public int GetSize()
        {
            // One byte for _data, plus two for the short when a value is present.
            return HasValue() ? 3 : 1;
        }

        public bool HasValue()
        {
            return (_data & HAS_VALUE_MASK) != 0;
        }

        public bool HasNextValue()
        {
            return (_data & SEQUENCE_MASK) != 0;
        }

        public int WriteEnd(byte[] bytes, int offset)
        {
            offset = ByteArray.Write(bytes, offset, _data);
            if (HasValue())
            {
                offset = ByteArray.Write(bytes, offset, _value);
            }

            return offset;
        }

        public int Write(byte[] bytes, int offset)
        {
            // Write marks the state with the sequence bit that HasNextValue reports after Read,
            // while WriteEnd leaves the bit as it is; a run of states can be written with Write
            // and its last one with WriteEnd.
            _data |= SEQUENCE_MASK;
            return WriteEnd(bytes, offset);
        }

        public int Read(byte[] bytes, int offset)
        {
            offset = Network.ByteArray.Read(bytes, offset, ref _data);
            if (HasValue())
            {
                offset = Network.ByteArray.Read(bytes, offset, ref _value);
            }

            return offset;
        }
    }
}
