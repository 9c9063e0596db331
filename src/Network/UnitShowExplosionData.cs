/*
 * Asks clients to show an explosion for a unit: a packed net id followed by a world position, read
 * back in the same order, with its own event name raised on arrival.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Network
{
    /// <summary>
    /// Shows an explosion of the unit with the given net id at a point.
    /// </summary>
    public class UnitShowExplosionData : BaseData
    {
        public const short MsgType = 2005;

        public uint NetId { get; private set; }
        public Vector3 Position { get; private set; }

        public static UnitShowExplosionData Create(uint netId, Vector3 position)
        {
            var data = DataFactory.Create<UnitShowExplosionData>();
            data.NetId = netId;
            data.Position = position;
            return data;
        }

        public override void Deserialize(NetworkReader reader)
        {
            // Packed id first, then the three position floats; swapping the order would misread
            // both.
            NetId = reader.ReadPackedUInt32();
            Position = reader.ReadVector3();
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.WritePackedUInt32(NetId);
            writer.Write(Position);
        }

        public override string EventName
        {
            get { return "UnitShowExplosionData.ShowExplosion"; }
        }
    }
}
