using UnityEngine.Networking;

namespace Network
{
    /// <summary>
    /// The client has loaded the fight scene and is ready to play.
    /// </summary>
    public class ReadyData : BaseData
    {
        public const short MsgType = 1003;

        public static ReadyData Create()
        {
            return DataFactory.Create<ReadyData>();
        }

        public override void Deserialize(NetworkReader reader)
        {
        }

        public override void Serialize(NetworkWriter writer)
        {
        }
    }
}
