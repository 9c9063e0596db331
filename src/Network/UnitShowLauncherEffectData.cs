/*
 * Asks clients to show the launcher shot effect of one unit. The body is only the packed net id,
 * and on arrival the message raises its own named event.
 */
using UnityEngine.Networking;

namespace Network
{
    /// <summary>
    /// Shows the launcher shot effect of the unit with the given net id.
    /// </summary>
    public class UnitShowLauncherEffectData : BaseData
    {
        public const short MsgType = 2006;

        public uint NetId { get; private set; }

        public static UnitShowLauncherEffectData Create(uint netId)
        {
            var data = DataFactory.Create<UnitShowLauncherEffectData>();
            data.NetId = netId;
            return data;
        }

        public override void Deserialize(NetworkReader reader)
        {
            // Packed form, matching WritePackedUInt32 in Serialize; a plain int read here would
            // misalign.
            NetId = reader.ReadPackedUInt32();
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.WritePackedUInt32(NetId);
        }

        public override string EventName
        {
            get { return "UnitShowLauncherEffectData.ShowEffect"; }
        }
    }
}
