using UnityEngine.Networking;

namespace Network
{
    /// <summary>
    /// The player let go of the move buttons.
    /// </summary>
    public class StopMoveData : BaseData
    {
        public const short MsgType = 1104;

        public static StopMoveData Create()
        {
            return DataFactory.Create<StopMoveData>();
        }

        public override void Deserialize(NetworkReader reader)
        {
        }

        public override void Serialize(NetworkWriter writer)
        {
        }
    }
}
