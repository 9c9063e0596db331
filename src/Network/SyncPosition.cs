/*
 * Syncs a unit's position and rotation. UnitPosition stores each value together with its
 * compressed form. Equals compares only the compressed forms, so a change too small to survive
 * compression is not treated as new. Serialize writes both values every time, with no presence
 * flag.
 */
using GamePlay.Sync;
using UnityEngine;
using UnityEngine.Networking;

namespace Network
{
    public partial struct UnitPosition
    {
        public Vector3 Position;
        public Quaternion Rotation;
        public CompressedVector CompressedPosition;
        public CompressedQuaternion CompressedRotation;

        /// <summary>
        /// Compresses once at construction, so Equals can compare the stored forms.
        /// </summary>
        public UnitPosition(Vector3 position, Quaternion rotation)
        {
            Position = position;
            Rotation = rotation;
            CompressedPosition = new CompressedVector(position);
            CompressedRotation = new CompressedQuaternion(rotation);
        }
    }

    public class SyncUnitPosition : SyncValue<UnitPosition>
    {
        public SyncUnitPosition() : base(default(UnitPosition), 1 << 15) { }

        protected override bool Equals(UnitPosition left, UnitPosition right)
        {
            return CompressedVector.Equals(left.CompressedPosition, right.CompressedPosition) &&
                CompressedQuaternion.Equals(left.CompressedRotation, right.CompressedRotation);
        }

        public override void Serialize(NetworkWriter writer)
        {
            Value.CompressedPosition.Serialize(writer);
            Value.CompressedRotation.Serialize(writer);
        }

        /// <summary>
        /// Reads in the order Serialize writes them: position, then rotation.
        /// </summary>
        public override void Deserialize(NetworkReader reader)
        {
            var position = Vector3.zero;
            var rotation = Quaternion.identity;

            CompressedVector.Deserialize(reader, ref position);
            CompressedQuaternion.Deserialize(reader, ref rotation);

            // Position, Rotation and their compressed forms are all set here.
            Value = new UnitPosition(position, rotation);
        }
    }
}
