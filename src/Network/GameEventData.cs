/*
 * Carries a game event enum and a custom event id string. The Create overloads set
 * GameEvents.CustomEvent when only an id is given, and an empty id when only an event is given.
 */
using UnityEngine.Networking;

namespace Network
{
    using UnityEngine;

    public class GameEventData : BaseData
    {
        public const short MsgType = 1059;

        /// <summary>
        /// Sender is set only by Create and is never filled by Deserialize, because it is not part
        /// of the wire data.
        /// </summary>
        public GameObject Sender { get; private set; }

        public GameEvents Event { get; private set; }
        public string CustomGameEventId;

        public static GameEventData Create(GameEvents anEvent, GameObject gameObject = null)
        {
            return Create(anEvent, string.Empty, gameObject);
        }

        public static GameEventData Create(string customEventId, GameObject gameObject = null)
        {
            return Create(GameEvents.CustomEvent, customEventId, gameObject);
        }

        public static GameEventData Create(GameEvents anEvent, string customEventId, GameObject gameObject = null)
        {
            var data = DataFactory.Create<GameEventData>();
            data.Event = anEvent;
            data.CustomGameEventId = customEventId;
            data.Sender = gameObject;
            return data;
        }

        public override void Deserialize(NetworkReader reader)
        {
            // Event is sent as a 32-bit integer, so the numeric values of the GameEvents members
            // are part of the wire format.
            Event = (GameEvents) reader.ReadInt32();
            CustomGameEventId = reader.ReadString();
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write((int)Event);
            writer.Write(CustomGameEventId);
        }

        public override string EventName { get{ return "Connector.gameEvent"; } }
    }
}
