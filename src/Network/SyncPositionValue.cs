/*
 * Syncs a single Vector3 that is sent compressed. Equals compresses both sides first, so two
 * values that compress the same count as unchanged.
 */
using GamePlay.Sync;
using UnityEngine;
using UnityEngine.Networking;

namespace Network
{
    public class SyncPositionValue : SyncValue<Vector3>
    {
        public SyncPositionValue(Vector3 defaultValue, uint flag) : base(defaultValue, flag) { }

        /// <summary>
        /// Compresses both vectors on every call, unlike the structs that store a compressed copy.
        /// </summary>
        protected override bool Equals(Vector3 left, Vector3 right)
        {
            return CompressedVector.Equals(new CompressedVector(left), new CompressedVector(right));
        }

        public override void Serialize(NetworkWriter writer)
        {
            CompressedVector.Serialize(writer, Value);
        }

        public override void Deserialize(NetworkReader reader)
        {
            Vector3 position = Vector3.zero;
            CompressedVector.Deserialize(reader, ref position);
            Value = position;
        }
    }
}
