/*
 * Asks clients to show the stasis activation effect of one unit. The body is just the unit's net
 * id in packed form, and the message raises its own named event.
 */
using UnityEngine.Networking;

namespace Network
{
    /// <summary>
    /// Shows the stasis activation effect of the unit with the given net id.
    /// </summary>
    public class UnitShowStasisEffectData : BaseData
    {
        public const short MsgType = 2008;

        public uint NetId { get; private set; }

        public static UnitShowStasisEffectData Create(uint netId)
        {
            var data = DataFactory.Create<UnitShowStasisEffectData>();
            data.NetId = netId;
            return data;
        }

        public override void Deserialize(NetworkReader reader)
        {
            // Must stay packed to match Serialize.
            NetId = reader.ReadPackedUInt32();
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.WritePackedUInt32(NetId);
        }

        public override string EventName
        {
            get { return "UnitShowStasisEffectData.showEffect"; }
        }
    }
}
