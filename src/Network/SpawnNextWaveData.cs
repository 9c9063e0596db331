/*
 * Announces the next wave by its index, sent as a single Int32. Create stores the index, and the
 * serialization methods read and write only that value.
 */
using UnityEngine.Networking;

namespace Network
{
    /// <summary>
    /// The next wave of enemies starts; Order is its index.
    /// </summary>
    public class SpawnNextWaveData : BaseData
    {
        public const short MsgType = 1014;

        public int Order { get; private set; }

        /// <summary>
        /// The order is stored as given; negative or out-of-range indices are not rejected here.
        /// </summary>
        public static SpawnNextWaveData Create(int order)
        {
            var data = DataFactory.Create<SpawnNextWaveData>();
            data.Order = order;
            return data;
        }

        public override void Deserialize(NetworkReader reader)
        {
            Order = reader.ReadInt32();
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(Order);
        }

        public override string EventName
        {
            get { return Connector.EVENT_SPAWN_NEXT_WAVE; }
        }
    }
}
