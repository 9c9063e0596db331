/*
 * Signals that the player gives up the fight. The message has no fields, so Serialize and
 * Deserialize write and read nothing, and only its type tells the receiver what happened.
 */
using UnityEngine.Networking;

namespace Network
{
    /// <summary>
    /// The player gives the fight up.
    /// </summary>
    public class SurrenderingData : BaseData
    {
        public const short MsgType = 1103;

        public static SurrenderingData Create()
        {
            return DataFactory.Create<SurrenderingData>();
        }

        public override void Deserialize(NetworkReader reader)
        {
        }

        public override void Serialize(NetworkWriter writer)
        {
        }
    }
}
