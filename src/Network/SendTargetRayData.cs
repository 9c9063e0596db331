/*
 * Carries an aiming command: whether it is enabled, the rotation to aim along and whether to apply
 * it immediately. Create sets Immediately to false when the caller leaves it out.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Network
{
    /// <summary>
    /// Tells the client to aim along the given rotation, e.g. when it stops on a map point.
    /// </summary>
    public class SendTargetRayData : BaseData
    {
        public const short MsgType = 1060;

        public bool Enabled { get; private set; }
        public Quaternion Rotation { get; private set; }
        public bool Immediately { get; private set; }

        public static SendTargetRayData Create(bool enabled, Quaternion rotation, bool immediately = false)
        {
            var data = DataFactory.Create<SendTargetRayData>();
            data.Enabled = enabled;
            data.Rotation = rotation;
            data.Immediately = immediately;
            return data;
        }

        /// <summary>
        /// Reads a boolean, a quaternion and a boolean, the exact order Serialize writes them. The
        /// quaternion is read in full, not compressed.
        /// </summary>
        public override void Deserialize(NetworkReader reader)
        {
            Enabled = reader.ReadBoolean();
            Rotation = reader.ReadQuaternion();
            Immediately = reader.ReadBoolean();
        }

        public override void Serialize(NetworkWriter writer)
        {
            // Enabled is written even when false, so the rotation is always part of the message.
            writer.Write(Enabled);
            writer.Write(Rotation);
            writer.Write(Immediately);
        }

        public override string EventName
        {
            get { return Connector.EVENT_SEND_TARGET_DATA; }
        }
    }
}
