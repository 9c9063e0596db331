/*
 * Asks clients to show a unit's psi ray with a given duration and radius. The packed net id is
 * followed by two floats, read back in the same order, and the message type equals
 * UnitCommands.ShowPsiRay.
 */
using UnityEngine.Networking;

namespace Network
{
    /// <summary>
    /// Shows the psi ray of the unit with the given net id for a time and with a radius.
    /// </summary>
    public class UnitShowPsiRayData : BaseData
    {
        public const short MsgType = 2010;

        public uint NetId { get; private set; }
        public float Duration { get; private set; }
        public float Radius { get; private set; }

        public static UnitShowPsiRayData Create(uint netId, float duration, float radius)
        {
            var data = DataFactory.Create<UnitShowPsiRayData>();
            data.NetId = netId;
            data.Duration = duration;
            data.Radius = radius;
            return data;
        }

        public override void Deserialize(NetworkReader reader)
        {
            NetId = reader.ReadPackedUInt32();
            // Duration comes before radius on the wire; both are floats, so a swapped order would
            // still read but give wrong values.
            Duration = reader.ReadSingle();
            Radius = reader.ReadSingle();
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.WritePackedUInt32(NetId);
            writer.Write(Duration);
            writer.Write(Radius);
        }

        public override string EventName
        {
            get { return "UnitShowPsiRayData.ShowRay"; }
        }
    }
}
