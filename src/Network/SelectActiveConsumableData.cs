/*
 * Names the consumable item chosen as active for its consumable type. Create stores the item id
 * and type, and the serialization methods carry them as an Int32 and a byte.
 */
using UnityEngine.Networking;

namespace Network
{
    /// <summary>
    /// The consumable item chosen as the active one of its type.
    /// </summary>
    public class SelectActiveConsumableData : BaseData
    {
        public const short MsgType = 1096;

        public int ItemId { get; private set; }
        public ConsumableType Type { get; private set; }

        public static SelectActiveConsumableData Create(int itemId, ConsumableType type)
        {
            var data = DataFactory.Create<SelectActiveConsumableData>();
            data.ItemId = itemId;
            data.Type = type;
            return data;
        }

        public override void Deserialize(NetworkReader reader)
        {
            ItemId = reader.ReadInt32();
            // The type travels as a single byte, so ConsumableType values must stay within 0 to
            // 255 to survive the casts on both sides.
            Type = (ConsumableType)reader.ReadByte();
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(ItemId);
            writer.Write((byte)Type);
        }

        public override string EventName
        {
            get { return Connector.EVENT_SELECT_ACTIVE_CONSUMABLE; }
        }
    }
}
