/*
 * Signals a target capture as a message with an empty body: only its message type is sent, and the
 * receiver raises the connector's capture event.
 */
using UnityEngine.Networking;

namespace Network
{
    /// <summary>
    /// A target was captured.
    /// </summary>
    public class TargetCaptureData : BaseData
    {
        public const short MsgType = 1074;

        public override void Deserialize(NetworkReader reader)
        {
        }

        public override void Serialize(NetworkWriter writer)
        {
        }

        public override string EventName
        {
            get { return Connector.EVENT_TARGET_CAPTURE; }
        }
    }
}
