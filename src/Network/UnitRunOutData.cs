/*
 * Announces that a player's unit has run out. The message carries only the player id string and
 * raises the unit's run-out event when received.
 */
using UnityEngine.Networking;

namespace Network
{
    /// <summary>
    /// The player's unit has run out onto the field.
    /// </summary>
    public class UnitRunOutData : BaseData
    {
        public const short MsgType = 2004;

        public string PlayerId { get; private set; }

        public static UnitRunOutData Create(string playerId)
        {
            var data = DataFactory.Create<UnitRunOutData>();
            data.PlayerId = playerId;
            return data;
        }

        public override void Deserialize(NetworkReader reader)
        {
            PlayerId = reader.ReadString();
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(PlayerId);
        }

        public override string EventName
        {
            // Uses the event name defined on Unit, not one on the connector.
            get { return Unit.EVENT_RUNOUT; }
        }
    }
}
