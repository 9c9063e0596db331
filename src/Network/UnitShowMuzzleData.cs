/*
 * Asks clients to show the muzzle flash of one unit. The whole body is the net id, written and
 * read back packed, and the message raises its own named event.
 */
using UnityEngine.Networking;

namespace Network
{
    /// <summary>
    /// Shows the muzzle flash of the unit with the given net id.
    /// </summary>
    public class UnitShowMuzzleData : BaseData
    {
        public const short MsgType = 2007;

        public uint NetId { get; private set; }

        public static UnitShowMuzzleData Create(uint netId)
        {
            var data = DataFactory.Create<UnitShowMuzzleData>();
            data.NetId = netId;
            return data;
        }

        public override void Deserialize(NetworkReader reader)
        {
            // Small ids take fewer bytes in the packed form.
            NetId = reader.ReadPackedUInt32();
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.WritePackedUInt32(NetId);
        }

        public override string EventName
        {
            get { return "UnitShowMuzzleData.ShowMuzzle"; }
        }
    }
}
