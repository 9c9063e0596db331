using System;
using UnityEngine;

namespace GamePlay.Sync
{
    [Serializable]
    public partial struct TransformState
    {
        public float Timestamp { get; private set; }

        public Vector3 Position { get; private set; }

        public Vector3 Velocity { get; set; }

        public Quaternion Rotation { get; private set; }

        /// <summary>
        /// The chained this() assigns every field first, as a struct constructor needs before it
        /// sets properties. Velocity always starts at zero; callers set it afterwards if needed.
        /// </summary>
        public TransformState(float timestamp, Vector3 position, Quaternion rotation) : this()
        {
            Timestamp = timestamp;
            Position = position;
            Velocity = Vector3.zero;
            Rotation = rotation;
        }

        public TransformState(Vector3 position, Quaternion rotation) : this(0f, position, rotation)
        {
        }

        /// <summary>
        /// t is clamped to 0..1, so Lerp never extrapolates. The result has timestamp 0 and zero
        /// velocity.
        /// </summary>
        public static TransformState Lerp(TransformState left, TransformState right, float t)
        {
            t = Mathf.Clamp01(t);
            return new TransformState(
                Vector3.Lerp(left.Position, right.Position, t),
                Quaternion.Lerp(left.Rotation, right.Rotation, t));
        }

        public override string ToString()
        {
            return string.Format("[Keyframe: Position={0}, Rotation={1}]", Position, Rotation);
        }
    }
}
