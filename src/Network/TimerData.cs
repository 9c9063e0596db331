/*
 * Carries the fight timer: whole seconds left and three display flags. They are written as one int
 * and three bools in a fixed order that Deserialize reads back the same way, and the connector's
 * timer event is raised for them.
 */
using UnityEngine.Networking;

namespace Network
{
    /// <summary>
    /// Seconds left in the fight and how the timer is shown.
    /// </summary>
    public class TimerData : BaseData
    {
        public const short MsgType = 1052;

        public int Timer { get; private set; }
        public bool Overtime { get; private set; }
        public bool Warning { get; private set; }
        public bool AdditionalTime { get; private set; }

        public static TimerData Create(int timer, bool overtime, bool warning, bool additionalTime)
        {
            var data = DataFactory.Create<TimerData>();
            data.Timer = timer;
            data.Overtime = overtime;
            data.Warning = warning;
            data.AdditionalTime = additionalTime;
            return data;
        }

        public override void Deserialize(NetworkReader reader)
        {
            // The order must match Serialize exactly: the int first, then overtime, warning and
            // additional time.
            Timer = reader.ReadInt32();
            Overtime = reader.ReadBoolean();
            Warning = reader.ReadBoolean();
            AdditionalTime = reader.ReadBoolean();
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(Timer);
            writer.Write(Overtime);
            writer.Write(Warning);
            writer.Write(AdditionalTime);
        }

        public override string EventName
        {
            get { return Connector.EVENT_PVP_TIMER; }
        }
    }
}
