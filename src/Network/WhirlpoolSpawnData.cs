/*
 * Carries the spawn values of a psi whirlpool: an item id sent packed, then lifetime, radius and
 * damage per second as floats, read back in that order.
 */
using UnityEngine.Networking;

namespace Network
{
    /// <summary>
    /// Spawn data of a psi whirlpool: its item, lifetime, radius and damage per second.
    /// </summary>
    public class WhirlpoolSpawnData : BaseData
    {
        public uint ItemId { get; private set; }
        public float Duration { get; private set; }
        public float Radius { get; private set; }
        public float Dps { get; private set; }

        public static WhirlpoolSpawnData Create(int itemId, float duration, float radius, float dps)
        {
            var data = DataFactory.Create<WhirlpoolSpawnData>();
            // The int id is cast to uint so it can go out in packed form; for example, item 12 is
            // stored as 12u.
            data.ItemId = (uint)itemId;
            data.Duration = duration;
            data.Radius = radius;
            data.Dps = dps;
            return data;
        }

        public override void Deserialize(NetworkReader reader)
        {
            ItemId = reader.ReadPackedUInt32();
            Duration = reader.ReadSingle();
            Radius = reader.ReadSingle();
            Dps = reader.ReadSingle();
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.WritePackedUInt32(ItemId);
            writer.Write(Duration);
            writer.Write(Radius);
            writer.Write(Dps);
        }
    }
}
