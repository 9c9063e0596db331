/*
 * A payload-free signal: Serialize and Deserialize write and read nothing, so only the arrival of
 * the message type carries meaning.
 */
using UnityEngine.Networking;

namespace Network
{
    // событие скрытия
    public class HideData : BaseData
    {
        public new const short MsgType = 1040;

        public static HideData Create()
        {
            return DataFactory.Create<HideData>();
        }

        public override void Deserialize(NetworkReader reader)
        {
        }

        public override void Serialize(NetworkWriter writer)
        {
        }
    }
}
