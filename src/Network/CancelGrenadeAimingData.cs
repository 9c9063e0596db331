/*
 * Signals that grenade aiming was cancelled. The message has no payload, so its type alone carries
 * the meaning.
 */
using UnityEngine.Networking;

namespace Network
{
    public class CancelGrenadeAimingData : BaseData
    {
        public const short MsgType = 1081;

        public CancelGrenadeAimingData() { }

        public override short MessageType { get { return CancelGrenadeAimingData.MsgType; } }

        public static CancelGrenadeAimingData Create()
        {
            return DataFactory.Create<CancelGrenadeAimingData>();
        }

        /// <summary>
        /// Nothing is read or written. Both methods must stay empty together so sender and receiver
        /// agree on a zero-length body.
        /// </summary>
        public override void Deserialize(NetworkReader reader)
        {
        }

        public override void Serialize(NetworkWriter writer)
        {
        }

        public override string EventName
        {
            get
            {
                return "Connector.EventCancelGrenadeAiming";
            }
        }
    }
}
