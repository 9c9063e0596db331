/*
 * Syncs a detonation aim marker: whether it is on, its position, its radius and its time. Equals
 * compares values at wire precision, so only changes that would survive encoding count. Serialize
 * writes the bool and, only while aiming, the compressed position followed by the radius and the
 * time as hundredths.
 */
using GamePlay.Sync;
using UnityEngine;
using UnityEngine.Networking;

namespace Network
{
    public partial struct DetonateAiming
    {
        public bool IsAiming;
        public Vector3 Position;
        public float Radius;
        public float Time;
        public CompressedVector CompressedPosition;

        public DetonateAiming(bool isAiming, Vector3 position, float radius, float time)
        {
            IsAiming = isAiming;
            Position = position;
            Radius = radius;
            Time = time;
            CompressedPosition = new CompressedVector(position);
        }
    }

    public class SyncDetonateAiming : SyncValue<DetonateAiming>
    {
        public SyncDetonateAiming() : base(new DetonateAiming { IsAiming = false }, UnitStateFlags.DetonateAiming) { }

        protected override bool Equals(DetonateAiming left, DetonateAiming right)
        {
            return left.IsAiming == right.IsAiming &&
                CompressedVector.Equals(left.CompressedPosition, right.CompressedPosition) &&
                GetCompressed(left.Radius) == GetCompressed(right.Radius) &&
                GetCompressed(left.Time) == GetCompressed(right.Time);
        }

        private static readonly float SCALE = 100;

        /// <summary>
        /// Keeps two decimals by scaling and truncating, so a radius of 2.345 becomes 234 and reads
        /// back as 2.34. Values from 0 to 655.35 fit the ushort.
        /// </summary>
        private ushort GetCompressed(float value)
        {
            return (ushort)(value * SCALE);
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(Value.IsAiming);
            if (Value.IsAiming)
            {
                Value.CompressedPosition.Serialize(writer);
                writer.Write(GetCompressed(Value.Radius));
                writer.Write(GetCompressed(Value.Time));
            }
        }

        /// <summary>
        /// A non-aiming value keeps zero position, radius and time. CompressedPosition is rebuilt
        /// from the decoded position so later Equals calls compare like with like.
        /// </summary>
        public override void Deserialize(NetworkReader reader)
        {
            var value = new DetonateAiming { IsAiming = reader.ReadBoolean() };
            if (value.IsAiming)
            {
                var position = Vector3.zero;
                CompressedVector.Deserialize(reader, ref position);
                value.Position = position;
                value.CompressedPosition = new CompressedVector(position);
                value.Radius = reader.ReadUInt16() / SCALE;
                value.Time = reader.ReadUInt16() / SCALE;
            }
            Value = value;
        }
    }
}
