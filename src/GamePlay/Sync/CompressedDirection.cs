/*
 * Packs a unit direction into one 32-bit value and unpacks it again. The top three bits hold the
 * signs of x, y and z. The absolute components are rescaled so they sum to 16382, with x stored in
 * bits 14 to 27 and y in bits 0 to 13, and z is rebuilt on decode as 16382 minus the other two.
 * GetDirection reverses the packing and rescales the result to unit length, and the Write/Read and
 * Serialize/Deserialize pairs move the packed value as a single uint.
 */
using Network;
using UnityEngine;
using UnityEngine.Networking;

namespace GamePlay.Sync
{
    public struct CompressedDirection
    {
        private const float SCALE = 100f;
        
        private const uint SIGN_MASK = 0xe0000000;
        private const uint XSIGN_MASK = 0x80000000;
        private const uint YSIGN_MASK = 0x40000000;
        private const uint ZSIGN_MASK = 0x20000000;

        private const uint TOP_MASK = 0x0FFFC000;
        private const uint BOTTOM_MASK = 0x00003FFF;

        /// <summary>
        /// Whole packed value. Equals compares it bit for bit, so two directions are equal only if
        /// they pack identically.
        /// </summary>
        public uint data;

        public CompressedDirection(Vector3 normalized)
        {
            data = 0;
            if (normalized.x < 0)
            {
                data |= XSIGN_MASK;
                normalized.x = -normalized.x;
            }
            if (normalized.y < 0)
            {
                data |= YSIGN_MASK;
                normalized.y = -normalized.y;
            }
            if (normalized.z < 0)
            {
                data |= ZSIGN_MASK;
                normalized.z = -normalized.z;
            }
            // Example: (0.6, 0, -0.8) has a component sum of 1.4, so scale is about 11701.4, x
            // becomes 7020 and y becomes 0. The z sign bit is set, and z itself is not stored.
            float scale = 16382f / (normalized.x + normalized.y + normalized.z);
            int x = (int)(normalized.x * scale);
            int y = (int)(normalized.y * scale);
            // Values of 8192 or more are mirrored through 16383. A mirrored pair always sums to at
            // least 16384, while an unmirrored pair sums to at most 16382, and GetDirection uses
            // that gap to tell them apart.
            if (x >= 8192)
            {
                x = 16383 - x;
                y = 16383 - y;
            }
            data |= (uint)x << 14;
            data |= (uint)y;
        }

        public Vector3 GetDirection()
        {
            // Unpack the bits and form a normal using the missing axis
            uint x = (data & TOP_MASK) >> 14;
            uint y = data & BOTTOM_MASK;
            // Undoes the mirroring applied in the constructor, using the sum rule described there.
            if (x + y >= BOTTOM_MASK)
            {
                x = BOTTOM_MASK - x;
                y = BOTTOM_MASK - y;
            }
            float adjustment = GetAdjustment(x, y);
            Vector3 v = new Vector3(adjustment * x, adjustment * y, adjustment * (16382f - x - y));

            // Unpack the signs
            if ((data & XSIGN_MASK) != 0)
            {
                v.x = -v.x;
            }
            if ((data & YSIGN_MASK) != 0)
            {
                v.y = -v.y;
            }
            if ((data & ZSIGN_MASK) != 0)
            {
                v.z = -v.z;
            }
            return v;
        }

        /// <summary>
        /// Returns the reciprocal of the length of (x, y, 16382 - x - y), so multiplying that
        /// triple by it gives a unit vector.
        /// </summary>
        private float GetAdjustment(uint xbits, uint ybits)
        {
            Vector3 v = new Vector3(xbits, ybits, 16382f - xbits - ybits);
            return 1 / v.magnitude;
        }

        /// <summary>
        /// Write and Read move the packed value through a byte buffer and return the offset
        /// reported by ByteArray, so further fields can be chained after it.
        /// </summary>
        public int Write(byte[] bytes,int offset)
        {
            return Network.ByteArray.Write(bytes, offset, data);
        }

        public int Read(byte[] bytes,int offset)
        {
            return Network.ByteArray.Read(bytes, offset, ref data);
        }

        public void Deserialize(NetworkReader reader)
        {
            this.data = reader.ReadUInt32();
        }

        public void Serialize(NetworkWriter writer)
        {
            writer.Write(this.data);
        }

        public static bool Equals(CompressedDirection left, CompressedDirection right)
        {
            return left.data == right.data;
        }

        /// <summary>
        /// Lets callers serialize a plain Vector3 through this packing; the ref argument is
        /// overwritten with the decoded unit vector.
        /// </summary>
        public static void Deserialize(NetworkReader reader, ref Vector3 position) {
            var direction = new CompressedDirection();
            direction.Deserialize(reader);
            position = direction.GetDirection();
        }

        public static void Serialize(NetworkWriter writer, Vector3 position) {
            new CompressedDirection(position).Serialize(writer);
        }
    }
}
