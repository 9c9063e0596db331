/*
 * An exit message with no payload. Create just returns a factory instance and both serialization
 * methods are empty, so only the message type matters.
 */
using UnityEngine.Networking;

namespace Network
{
    public class ExitData : BaseData
    {
        public const short MsgType = 1005;

        public static ExitData Create()
        {
            return DataFactory.Create<ExitData>();
        }

        public override void Deserialize(NetworkReader reader)
        {
        }

        public override void Serialize(NetworkWriter writer)
        {
        }
    }
}
