/*
 * Names, by id, the unit a psi ball should fly at. The id is the message's only field, written and
 * read as one string.
 */
using UnityEngine.Networking;

namespace Network
{
    /// <summary>
    /// Unit the player's psi ball flies at.
    /// </summary>
    public class SetPsiBallTargetData : BaseData
    {
        public const short MsgType = 1091;

        public string TargetId { get; private set; }

        public static SetPsiBallTargetData Create(string targetId)
        {
            var data = DataFactory.Create<SetPsiBallTargetData>();
            // The id is stored as given; nothing here checks that such a unit exists.
            data.TargetId = targetId;
            return data;
        }

        public override void Deserialize(NetworkReader reader)
        {
            TargetId = reader.ReadString();
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(TargetId);
        }
    }
}
