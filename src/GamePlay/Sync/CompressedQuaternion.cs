/*
 * Packs a rotation quaternion into 32 bits with the smallest-three scheme and unpacks it again.
 * The component with the largest magnitude is dropped and its index stored in bits 0 to 1. The
 * other three are sign-flipped when needed so the dropped one is non-negative, then each is
 * quantized to 10 bits. GetRotation rebuilds the dropped component from the unit-length rule, and
 * the remaining methods move the packed uint over the network or through a byte buffer.
 */
using Network;
using UnityEngine;
using UnityEngine.Networking;

namespace GamePlay.Sync
{
    public struct CompressedQuaternion
    {
        /// <summary>
        /// Range of any non-largest component of a unit quaternion, about plus or minus 1/sqrt(2);
        /// DELTA is the width of that range.
        /// </summary>
        private const float MINIMUM = -0.70710653f;
        private const float MAXIMUM = 0.70710653f;
        private const float DELTA = 1.4142131f;

        private const int BITS = 10;
        private const int LARGEST = 2;
        private const int MASK = 1023;
        private const float SCALE = 1023f;
        private const float INVERSE_SCALE = 1f / 1023f;

        public uint Data;

        /// <summary>
        /// Expects a unit quaternion, so the three kept components lie in the MINIMUM to MAXIMUM
        /// range and each fits in 10 bits.
        /// </summary>
        public CompressedQuaternion(Quaternion rotation)
        {
            float qx = rotation.x;
            float qy = rotation.y;
            float qz = rotation.z;
            float qw = rotation.w;
            float x = Mathf.Abs(qx);
            float y = Mathf.Abs(qy);
            float z = Mathf.Abs(qz);
            float w = Mathf.Abs(qw);
            int largestIndex = 0;
            // Determine the largest unit vector
            float largest = x;
            // Strict comparisons mean a tie keeps the earlier index, in x, y, z, w order.
            if (y > largest)
            {
                largestIndex = 1;
                largest = y;
            }
            if (z > largest)
            {
                largestIndex = 2;
                largest = z;
            }
            if (w > largest)
            {
                largestIndex = 3;
                largest = w;
            }

            float a = 0f;
            float b = 0f;
            float c = 0f;
            // q and -q give the same rotation, so when the largest component is negative all
            // components are negated, letting the decoder take the positive square root. The kept
            // components stay in x, y, z, w order.
            switch (largestIndex)
            {
                case 0:
                    if (qx >= 0f)
                    {
                        a = qy;
                        b = qz;
                        c = qw;
                    }
                    else
                    {
                        a = -qy;
                        b = -qz;
                        c = -qw;
                    }

                    break;
                case 1:
                    if (qy >= 0f)
                    {
                        a = qx;
                        b = qz;
                        c = qw;
                    }
                    else
                    {
                        a = -qx;
                        b = -qz;
                        c = -qw;
                    }

                    break;
                case 2:
                    if (qz >= 0f)
                    {
                        a = qx;
                        b = qy;
                        c = qw;
                    }
                    else
                    {
                        a = -qx;
                        b = -qy;
                        c = -qw;
                    }

                    break;
                case 3:
                    if (qw >= 0f)
                    {
                        a = qx;
                        b = qy;
                        c = qz;
                    }
                    else
                    {
                        a = -qx;
                        b = -qy;
                        c = -qz;
                    }

                    break;
            }

            // Maps each kept component from about [-0.7071, 0.7071] onto [0, 1]; for example 0
            // becomes about 0.5, which rounds to 512 below.
            float fa = (a - MINIMUM) / DELTA;
            float fb = (b - MINIMUM) / DELTA;
            float fc = (c - MINIMUM) / DELTA;

            Data = 0;
            // Packs c first and a last, then shifts in the 2-bit index, leaving c in bits 22 to
            // 31, b in 12 to 21 and a in 2 to 11.
            Data |= (uint)Mathf.FloorToInt(fc * SCALE + 0.5f);
            Data = Data << BITS;
            Data |= (uint)Mathf.FloorToInt(fb * SCALE + 0.5f);
            Data = Data << BITS;
            Data |= (uint)Mathf.FloorToInt(fa * SCALE + 0.5f);
            Data = Data << LARGEST;
            Data |= (uint)largestIndex;
        }

        public Quaternion GetRotation()
        {
            uint a = Data & 3;
            // Reverses the mapping. 512 decodes to about 0.00069 rather than 0, so a zero
            // component comes back slightly off.
            float fa = ((float)((Data >> LARGEST) & MASK)) * INVERSE_SCALE * DELTA + MINIMUM;
            float fb = ((float)((Data >> 12) & MASK)) * INVERSE_SCALE * DELTA + MINIMUM;
            float fc = ((float)((Data >> 22) & MASK)) * INVERSE_SCALE * DELTA + MINIMUM;
            float x = 0f, y = 0f, z = 0f, w = 1f;
            // The dropped component is the positive root left over by the unit-length rule, which
            // matches the sign normalization in the constructor.
            float fd = Mathf.Sqrt(1f - fa * fa - fb * fb - fc * fc);
            // Places the rebuilt component at its stored index and puts the three decoded values
            // in the remaining slots, in x, y, z, w order.
            switch (a)
            {
                case 0:
                    x = fd;
                    y = fa;
                    z = fb;
                    w = fc;
                    break;
                case 1:
                    x = fa;
                    y = fd;
                    z = fb;
                    w = fc;
                    break;
                case 2:
                    x = fa;
                    y = fb;
                    z = fd;
                    w = fc;
                    break;
                case 3:
                    x = fa;
                    y = fb;
                    z = fc;
                    w = fd;
                    break;
            }
            Quaternion q = new Quaternion(x, y, z, w);
            return q;
        }

        /// <summary>
        /// Compares packed bits, so rotations that quantize to the same value count as equal.
        /// </summary>
        public static bool Equals(CompressedQuaternion left, CompressedQuaternion right)
        {
            return left.Data == right.Data;
        }
        
        public int Write(byte[] bytes,int offset)
        {
            return Network.ByteArray.Write(bytes, offset, Data);
        }

        public int Read(byte[] bytes,int offset)
        {
            return Network.ByteArray.Read(bytes, offset, ref Data);
        }

        public void Deserialize(NetworkReader reader)
        {
            this.Data = reader.ReadUInt32();
        }

        public void Serialize(NetworkWriter writer)
        {
            writer.Write(this.Data);
        }

        /// <summary>
        /// Lets callers send a plain Quaternion; the ref argument is overwritten with the decoded
        /// rotation.
        /// </summary>
        public static void Deserialize(NetworkReader reader, ref Quaternion rotation) {
            var compressed = new CompressedQuaternion();
            compressed.Deserialize(reader);
            rotation = compressed.GetRotation();
        }

        public static void Serialize(NetworkWriter writer, Quaternion rotation) {
            new CompressedQuaternion(rotation).Serialize(writer);
        }
    }
}
