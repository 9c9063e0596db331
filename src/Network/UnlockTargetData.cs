/*
 * Network message of type 1099 with no fields; Serialize and Deserialize write and read nothing,
 * and Create obtains instances through DataFactory.
 */
using UnityEngine.Networking;

namespace Network
{
    public class UnlockTargetData : BaseData
    {
        public const short MsgType = 1099;

        public UnlockTargetData()
        {

        }

        public static UnlockTargetData Create()
        {
            return DataFactory.Create<UnlockTargetData>();
        }

        public override void Deserialize(NetworkReader reader)
        {

        }

        public override void Serialize(NetworkWriter writer)
        {

        }
    }
}
