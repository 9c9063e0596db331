/*
 * Signals that a reload has ended. The message has no fields, so only the message itself and its
 * event name carry meaning.
 */
using UnityEngine.Networking;

namespace Network
{
    /// <summary>
    /// The weapon has finished reloading.
    /// </summary>
    public class ReloadedData : BaseData
    {
        public const short MsgType = 1025;

        public static ReloadedData Create()
        {
            return DataFactory.Create<ReloadedData>();
        }

        /// <summary>
        /// Nothing is read or written, so the message body is empty.
        /// </summary>
        public override void Deserialize(NetworkReader reader)
        {
        }

        public override void Serialize(NetworkWriter writer)
        {
        }

        public override string EventName
        {
            get { return "Connector.stopReload"; }
        }
    }
}
