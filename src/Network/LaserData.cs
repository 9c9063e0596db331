/*
 * Switches a link between two ids on or off, with a duration. The fields travel as two strings, a
 * bool, and a full float, so unlike the ushort-encoded packets the duration loses no precision.
 */
using UnityEngine.Networking;

namespace Network
{
    public class LaserData
        : BaseData
    {
        public new const short MsgType = 1061;

        public string FromId { get; private set; }
        public string ToId { get; private set; }
        public bool IsActive { get; private set; }
        public float Duration { get; private set; }

        /// <summary>
        /// duration defaults to 0 when the caller omits it.
        /// </summary>
        public static LaserData Create(string fromId, string toId, bool isActive, float duration = 0F)
        {
            var packetData = DataFactory.Create<LaserData>();
            packetData.FromId = fromId;
            packetData.ToId = toId;
            packetData.IsActive = isActive;
            packetData.Duration = duration;
            return packetData;
        }

        /// <summary>
        /// Десериализация из потока.
        /// </summary>
        /// <param name="reader">Поток байтов для считывания.</param>
        public override void Deserialize(NetworkReader reader)
        {
            // The order must match Serialize: FromId, ToId, IsActive, then Duration.
            FromId = reader.ReadString();
            ToId = reader.ReadString();
            IsActive = reader.ReadBoolean();
            Duration = reader.ReadSingle();
        }

        /// <summary>
        /// Сериализация в поток.
        /// </summary>
        /// <param name="writer">Поток для записи байтов.</param>
        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(FromId);
            writer.Write(ToId);
            writer.Write(IsActive);
            writer.Write(Duration);
        }

        public override string EventName
        {
            get { return "Connector.laser"; }
        }
    }
}
