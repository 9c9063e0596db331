/*
 * Syncs a melee aim cone: whether it is on, its origin, its direction, its angle and its extra
 * length. Equals compares what would be sent, so differences below wire precision are not changes.
 * Serialize writes the bool and, only while aiming, the compressed origin and direction followed
 * by the angle and the extra length as hundredths.
 */
using GamePlay.Sync;
using UnityEngine;
using UnityEngine.Networking;

namespace Network
{
    public partial struct MeleeAiming
    {
        public bool IsAiming;
        public Vector3 Origin;
        public Vector3 Direction;
        public float Angle;
        public float AdditionalLenth;
        public CompressedVector CompressedOrigin;
        public CompressedDirection CompressedDirection;

        /// <summary>
        /// Builds the compressed origin and direction once here, so Equals can compare them without
        /// compressing again.
        /// </summary>
        public MeleeAiming(bool isAiming, Vector3 origin, Vector3 direction, float angle, float additionalLenth)
        {
            IsAiming = isAiming;
            Origin = origin;
            Direction = direction;
            Angle = angle;
            AdditionalLenth = additionalLenth;
            CompressedOrigin = new CompressedVector(origin);
            CompressedDirection = new CompressedDirection(direction);
        }
    }

    public class SyncMeleeAiming : SyncValue<MeleeAiming>
    {
        public SyncMeleeAiming() : base(new MeleeAiming { IsAiming = false }, 1 << 20) { }

        protected override bool Equals(MeleeAiming left, MeleeAiming right)
        {
            return left.IsAiming == right.IsAiming &&
                CompressedVector.Equals(left.CompressedOrigin, right.CompressedOrigin) &&
                 CompressedDirection.Equals(left.CompressedDirection, right.CompressedDirection) &&
                GetCompressed(left.Angle) == GetCompressed(right.Angle) &&
                GetCompressed(left.AdditionalLenth) == GetCompressed(right.AdditionalLenth);
        }

        private static readonly float SCALE = 100;

        /// <summary>
        /// Truncates to hundredths, so an angle of 45.678 sends 4567 and reads back as 45.67.
        /// Values from 0 to 655.35 fit the ushort.
        /// </summary>
        private ushort GetCompressed(float value)
        {
            return (ushort)(value * SCALE);
        }

        /// <summary>
        /// When not aiming, only the bool is written.
        /// </summary>
        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(Value.IsAiming);
            if (Value.IsAiming)
            {
                Value.CompressedOrigin.Serialize(writer);
                Value.CompressedDirection.Serialize(writer);
                writer.Write(GetCompressed(Value.Angle));
                writer.Write(GetCompressed(Value.AdditionalLenth));
            }
        }

        /// <summary>
        /// Fields must be read in the order Serialize writes them. A non-aiming value keeps zero
        /// vectors and numbers, and the compressed forms are rebuilt from the decoded vectors.
        /// </summary>
        public override void Deserialize(NetworkReader reader)
        {
            var value = new MeleeAiming { IsAiming = reader.ReadBoolean() };
            if (value.IsAiming)
            {
                var origin = Vector3.zero;
                var direction = Vector3.zero;
                CompressedVector.Deserialize(reader, ref origin);
                CompressedDirection.Deserialize(reader, ref direction);
                value.Origin = origin;
                value.Direction = direction;
                value.CompressedOrigin = new CompressedVector(origin);
                value.CompressedDirection = new CompressedDirection(direction);
                value.Angle = reader.ReadUInt16() / SCALE;
                value.AdditionalLenth = reader.ReadUInt16() / SCALE;
            }
            Value = value;
        }
    }
}
