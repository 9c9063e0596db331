/*
 * Sends a chat phrase identified by an integer id, plus the id of the player who sent it.
 */
using UnityEngine.Networking;

namespace Network
{
    public class ChatMessageData : BaseData
    {
        public const short MsgType = 1077;

        public ChatMessageData() { }

        public override short MessageType { get { return ChatMessageData.MsgType; } }

        public int PhraseId { get; private set; }

        public string PlayerId { get; private set; }

        public static ChatMessageData Create(int phraseId, string playerId)
        {
            var instance = DataFactory.Create<ChatMessageData>();
            instance.PhraseId = phraseId;
            instance.PlayerId = playerId;

            return instance;
        }

        public override void Deserialize(NetworkReader reader)
        {
            // The phrase id is a full four-byte int, read before the player id in the order
            // Serialize writes them.
            PhraseId = reader.ReadInt32();
            PlayerId = reader.ReadString();
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(PhraseId);
            writer.Write(PlayerId);
        }

        public override string EventName
        {
            get
            {
                return "Connector.chatMessage";
            }
        }
    }
}
