/*
 * Announces a player's death with the player id and a token count, written as a string followed by
 * a 32-bit integer.
 */
using UnityEngine.Networking;

namespace Network
{
    public class DeathData : BaseData
    {
        public const short MsgType = 1013;

        public string PlayerId { get; private set; }

        public int TokenCount { get; private set; }

        public static DeathData Create(string playerId, int tokenCount)
        {
            DeathData result = DataFactory.Create<DeathData>();
            result.PlayerId = playerId;
            result.TokenCount = tokenCount;
            return result;
        }

        /// <summary>
        /// Fields must be read in the order Serialize writes them, because the stream carries no
        /// field tags.
        /// </summary>
        public override void Deserialize(NetworkReader reader)
        {
            PlayerId = reader.ReadString();
            TokenCount = reader.ReadInt32();
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(PlayerId);
            writer.Write(TokenCount);
        }

        public override string EventName
        {
            get {
                return "Connector.dead";
            }
        }
    }
}
