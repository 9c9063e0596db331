/*
 * Sends the player's aim ray and body rotation as a delta message. The sender calls SetTargetRay
 * and SetRotation with its last sent values, and these set flag bits only for the parts that
 * changed; IsDirty then tells whether anything is worth sending. The flag byte written first tells
 * the reader which of origin, direction and rotation follow, and GetTargetRay fills the missing
 * parts from the receiver's current ray.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Network
{
    /// <summary>
    /// Aiming ray and body rotation of the player. Only the parts that changed since the last
    /// send are written; a flag byte says which follow.
    /// </summary>
    public class TargetRayData : BaseData
    {
        public const short MsgType = 1028;

        /// <summary>
        /// Bits of _flags; each one marks a part that is present in the message.
        /// </summary>
        private const byte ORIGIN_FLAG = 1;
        private const byte DIRECTION_FLAG = 2;
        private const byte ROTATION_FLAG = 4;

        private byte _flags;

        public Vector3 Origin { get; private set; }
        public Vector3 Direction { get; private set; }
        public Quaternion Rotation { get; private set; }

        public static TargetRayData Create()
        {
            return DataFactory.Create<TargetRayData>();
        }

        public static TargetRayData Create(Ray ray, Quaternion rotation)
        {
            var data = DataFactory.Create<TargetRayData>();
            data.Origin = ray.origin;
            data.Direction = ray.direction;
            data.Rotation = rotation;
            // A full message sets all three bits, so every part is written.
            data._flags = ORIGIN_FLAG | DIRECTION_FLAG | ROTATION_FLAG;
            return data;
        }

        /// <summary>
        /// Takes the parts of the ray that differ from the last sent one and stores them as sent.
        /// </summary>
        public void SetTargetRay(Ray ray, ref Ray lastRay)
        {
            // Unity's vector != treats very small differences as equal, so tiny jitter sets no
            // bit.
            if (ray.origin != lastRay.origin)
            {
                Origin = ray.origin;
                _flags |= ORIGIN_FLAG;
            }

            if (ray.direction != lastRay.direction)
            {
                Direction = ray.direction;
                _flags |= DIRECTION_FLAG;
            }

            // The caller's last ray is updated even when nothing differed, so the next call
            // compares against this one.
            lastRay = ray;
        }

        public void SetRotation(Quaternion rotation, ref Quaternion lastRotation)
        {
            if (rotation != lastRotation)
            {
                Rotation = rotation;
                _flags |= ROTATION_FLAG;
            }

            lastRotation = rotation;
        }

        public bool IsDirty()
        {
            return _flags != 0;
        }

        public bool HasRotation()
        {
            return (_flags & ROTATION_FLAG) != 0;
        }

        /// <summary>
        /// The given ray with the parts this message carries put in.
        /// </summary>
        public Ray GetTargetRay(Ray current)
        {
            // Example: with flags 2 only the direction comes from the message, and the origin
            // stays that of current.
            var origin = (_flags & ORIGIN_FLAG) != 0 ? Origin : current.origin;
            var direction = (_flags & DIRECTION_FLAG) != 0 ? Direction : current.direction;
            return new Ray(origin, direction);
        }

        public override void Deserialize(NetworkReader reader)
        {
            // The flag byte decides which parts follow, so the read order must match Serialize:
            // origin, direction, rotation.
            _flags = reader.ReadByte();
            if ((_flags & ORIGIN_FLAG) != 0)
            {
                Origin = reader.ReadVector3();
            }
            if ((_flags & DIRECTION_FLAG) != 0)
            {
                Direction = reader.ReadVector3();
            }
            if ((_flags & ROTATION_FLAG) != 0)
            {
                Rotation = reader.ReadQuaternion();
            }
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(_flags);
            if ((_flags & ORIGIN_FLAG) != 0)
            {
                writer.Write(Origin);
            }
            if ((_flags & DIRECTION_FLAG) != 0)
            {
                writer.Write(Direction);
            }
            if ((_flags & ROTATION_FLAG) != 0)
            {
                writer.Write(Rotation);
            }
        }
    }
}
