using UnityEngine;
using UnityEngine.Networking;

namespace Network
{
    /// <summary>
    /// Spawn data of a unit: its rotation and the bot description it is built from.
    /// </summary>
    public class SpawnUnitData : BaseData
    {
        public Quaternion Rotation { get; private set; }
        public int BotId { get; private set; }

        public static SpawnUnitData Create(Unit unit)
        {
            var data = DataFactory.Create<SpawnUnitData>();
            data.Rotation = unit.transform.rotation;
            data.BotId = unit.State.BotId;
            return data;
        }

        public override void Deserialize(NetworkReader reader)
        {
            Rotation = reader.ReadQuaternion();
            BotId = reader.ReadInt32();
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(Rotation);
            writer.Write(BotId);
        }
    }
}
