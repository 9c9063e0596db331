using UnityEngine.Networking;

namespace Network
{
    /// <summary>
    /// Payload of one network message. Each message writes its fields in Serialize and reads them
    /// back in the same order in Deserialize.
    /// </summary>
    public class BaseData
    {
        public virtual short MessageType
        {
            get { return 0; }
        }

        /// <summary>
        /// Event under which the receiving side publishes the message on CommandsStreams.Main.
        /// </summary>
        public virtual string EventName
        {
            get { return string.Empty; }
        }

        public virtual void Serialize(NetworkWriter writer)
        {
        }

        public virtual void Deserialize(NetworkReader reader)
        {
        }
    }
}
