/*
 * Sends a position as three 16-bit integers. The offset from a center point is scaled by 500 and
 * truncated, giving steps of 0.002 units and a range of roughly plus or minus 65.5 units around
 * the center. The one-argument constructor, GetPosition() and the static helpers all read
 * WorldCenter.Position, so both sides must hold the same center for positions to match.
 */
using Network;
using UnityEngine;
using UnityEngine.Networking;

namespace GamePlay.Sync
{
    public struct CompressedVector
    {
        //7FFF is 32767, short's max value
        private const float SCALE = 500f;

        public short x;
        public short y;
        public short z;

        /// <summary>
        /// Casting truncates toward zero: an offset of 1.2345 becomes 617 and decodes to 1.234.
        /// </summary>
        public CompressedVector(Vector3 vector, Vector3 center)
        {
            Vector3 offset = vector - center;
            x = (short) (offset.x * SCALE);
            y = (short) (offset.y * SCALE);
            z = (short) (offset.z * SCALE);
        }

        public CompressedVector(Vector3 vector) : this(vector, WorldCenter.Position) { }

        public static bool Equals(CompressedVector left, CompressedVector right)
        {
            return left.x == right.x && left.y == right.y && left.z == right.z;
        }

        public Vector3 GetPosition(Vector3 center)
        {
            Vector3 vector = new Vector3(x / SCALE, y / SCALE, z / SCALE);
            return vector + center;
        }

        public Vector3 GetPosition() {
            return GetPosition(WorldCenter.Position);
        }

        /// <summary>
        /// Write and Read must keep the same x, y, z order; each returns the offset after its last
        /// field.
        /// </summary>
        public int Write(byte[] bytes,int offset)
        {
            offset = Network.ByteArray.Write(bytes, offset, x);
            offset = Network.ByteArray.Write(bytes, offset, y);
            return Network.ByteArray.Write(bytes, offset, z);
        }

        public int Read(byte[] bytes,int offset)
        {
            offset = Network.ByteArray.Read(bytes, offset, ref x);
            offset = Network.ByteArray.Read(bytes, offset, ref y);
            return Network.ByteArray.Read(bytes, offset, ref z);
        }

        /// <summary>
        /// Reads the three 16-bit values in the same order Serialize writes them.
        /// </summary>
        public void Deserialize(NetworkReader reader)
        {
            x = reader.ReadInt16();
            y = reader.ReadInt16();
            z = reader.ReadInt16();
        }

        public void Serialize(NetworkWriter writer)
        {
            writer.Write(x);
            writer.Write(y);
            writer.Write(z);
        }

        public static void Deserialize(NetworkReader reader, ref Vector3 position) {
            var compressed = new CompressedVector();
            compressed.Deserialize(reader);
            position = compressed.GetPosition(WorldCenter.Position);
        }

        public static void Serialize(NetworkWriter writer, Vector3 position) {
            new CompressedVector(position).Serialize(writer);
        }
    }
}
