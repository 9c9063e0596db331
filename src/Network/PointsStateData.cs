/*
 * Describes a unit's move between map points: the point and slot it holds now, the point and slot
 * it heads for, and the direction of the move. Create sets all five values, and Serialize and
 * Deserialize mirror each other field by field.
 */
using UnityEngine.Networking;

namespace Network
{
    /// <summary>
    /// Map point and slot the unit stands on and the one it moves to.
    /// </summary>
    public class PointsStateData : BaseData
    {
        public const short MsgType = 1043;

        public int CurrentPointId { get; private set; }
        public int CurrentSlotIndex { get; private set; }
        public int NextPointId { get; private set; }
        public int NextSlotIndex { get; private set; }
        public MoveData.Direction Direction { get; private set; }

        /// <summary>
        /// Point ids and slot indices are stored as given, with no range check here.
        /// </summary>
        public static PointsStateData Create(int currentPointId, int currentSlotIndex, int nextPointId, int nextSlotIndex, MoveData.Direction direction)
        {
            var data = DataFactory.Create<PointsStateData>();
            data.CurrentPointId = currentPointId;
            data.CurrentSlotIndex = currentSlotIndex;
            data.NextPointId = nextPointId;
            data.NextSlotIndex = nextSlotIndex;
            data.Direction = direction;
            return data;
        }

        public override void Deserialize(NetworkReader reader)
        {
            CurrentPointId = reader.ReadInt32();
            CurrentSlotIndex = reader.ReadInt32();
            NextPointId = reader.ReadInt32();
            NextSlotIndex = reader.ReadInt32();
            // The direction travels as one byte and is cast back to the enum, so its values must
            // fit in a byte; Serialize writes it with the matching byte cast.
            Direction = (MoveData.Direction)reader.ReadByte();
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(CurrentPointId);
            writer.Write(CurrentSlotIndex);
            writer.Write(NextPointId);
            writer.Write(NextSlotIndex);
            writer.Write((byte)Direction);
        }

        public override string EventName
        {
            get { return "Connector.MapPointsChanged"; }
        }
    }
}
