/*
 * Starts a timer on one bot, naming the unit by id and giving the timer value. Create reads the id
 * from the Unit, so the unit passed in must not be null.
 */
using UnityEngine.Networking;

namespace Network
{
    /// <summary>
    /// Starts the timer shown over a bot, e.g. a boss countdown.
    /// </summary>
    public class StartBotTimerData : BaseData
    {
        public const short MsgType = 2020;

        public string UnitId { get; private set; }
        public uint Timer { get; private set; }

        public static StartBotTimerData Create(Unit unit, uint timer)
        {
            var data = DataFactory.Create<StartBotTimerData>();
            data.UnitId = unit.Id;
            data.Timer = timer;
            return data;
        }

        public override void Deserialize(NetworkReader reader)
        {
            UnitId = reader.ReadString();
            // The timer is a packed uint, so small values take fewer bytes, and Serialize must use
            // the matching packed write.
            Timer = reader.ReadPackedUInt32();
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(UnitId);
            writer.WritePackedUInt32(Timer);
        }

        public override string EventName
        {
            get { return Connector.EVENT_START_BOT_TIMER; }
        }
    }
}
