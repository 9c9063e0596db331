/*
 * Describes one consumable item: its id, count, cooldown, time, type and two flags. Serialize
 * packs these compactly: the id and count as packed unsigned integers, the two float timings as
 * whole hundredths, and the type plus both flags in one byte. Deserialize reverses the same order.
 */
using System;
using UnityEngine.Networking;

namespace Network
{
    public class ConsumableData : BaseData
    {
        public const short MsgType = 1022;

        public int ItemId { get; private set; }
        public ConsumableType Type { get; private set; }
        public bool IsActive { get; private set; }
        public float Time { get; set; }
        public float Cooldown { get; set; }
        public int Count { get; set; }
        public bool AutoUsing { get; private set; }

        /// <summary>
        /// Short form for an inactive item with zero time and zero cooldown and no auto use.
        /// </summary>
        public static ConsumableData Create(int itemId, ConsumableType type, int count)
        {
            return Create(itemId, type, false, 0, 0, count);
        }

        public static ConsumableData Create(int itemId, ConsumableType type, bool isActive, float time, float cooldown, int count, bool autoUsing = false, bool isInUse = false)
        {
            ConsumableData result = DataFactory.Create<ConsumableData>();
            result.ItemId = itemId;
            result.Count = count;
            result.Time = time;
            result.Cooldown = cooldown;
            result.Type = type;
            result.AutoUsing = autoUsing;
            result.IsActive = isActive;

            return result;
        }

        public override void Deserialize(NetworkReader reader)
        {
            ItemId = (int)reader.ReadPackedUInt32();
            Count = (int)reader.ReadPackedUInt32();
            // Timings travel as whole hundredths. For example, a cooldown of 1.5 is written as 150
            // and read back as 1.5.
            Cooldown = (int)reader.ReadPackedUInt32()/100f;
            Time = (int)reader.ReadPackedUInt32()/100f;
            // The byte holds the type in its low six bits, AutoUsing in bit 6 and IsActive in bit
            // 7. For example, type 5 with auto use and active gives 5 | 64 | 128 = 197.
            byte packed = reader.ReadByte();
            Type = (ConsumableType)(packed & 0x3f);
            AutoUsing = (packed & (1 << 6)) != 0;
            IsActive = (packed & (1 << 7)) != 0;
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.WritePackedUInt32((uint)ItemId);
            writer.WritePackedUInt32((uint)Count);
            // Multiplying by 100 and casting to uint truncates the value, so 1.257 is sent as 125
            // and read back as 1.25.
            writer.WritePackedUInt32((uint)(Cooldown * 100));
            writer.WritePackedUInt32((uint)(Time * 100));
            // Type is written unmasked, so it must stay within 0 to 63 or it would set the flag
            // bits.
            byte packed = (byte)Type;
            if (AutoUsing)
                packed |= (1 << 6);
            if (IsActive)
                packed |= (1 << 7);
            writer.Write(packed);
        }

        public override string EventName
        {
            get
            {
                return "Connector.consumableChanged";
            }
        }
    }
}
