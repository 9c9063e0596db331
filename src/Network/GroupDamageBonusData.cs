/*
 * Sends the damage bonus of one faction: the group number as an int32, then each SortedBuffs entry
 * as player id, percent and mech flag. No entry count is written. The reader loops over the array
 * of a freshly constructed GroupDamageBonus, so both sides must create arrays of the same length
 * for the stream to line up.
 */
using GamePlay;
using UnityEngine.Networking;

namespace Network
{
    public class GroupDamageBonusData : BaseData
    {
        public new const short MsgType = 1082;

        public int GroupId { get; private set; }
        public GroupDamageBonus Bonus { get; private set; }

        public static GroupDamageBonusData Create(Groups group, GroupDamageBonus bonus)
        {
            var packetData = DataFactory.Create<GroupDamageBonusData>();
            packetData.GroupId = (int) group;
            packetData.Bonus = bonus;
            return packetData;
        }

        public override void Deserialize(NetworkReader reader)
        {
            GroupId = reader.ReadInt32();
            // The loop bound comes from this new instance, not from the stream.
            Bonus = new GroupDamageBonus();
            for (var i = 0; i < Bonus.SortedBuffs.Length; ++i)
            {
                // Each entry is filled in place through its array slot, in the same field order as
                // Serialize.
                Bonus.SortedBuffs[i].BufferPlayerId = reader.ReadString();
                Bonus.SortedBuffs[i].DamageIncrementPercent = reader.ReadSingle();
                Bonus.SortedBuffs[i].AffectMechs = reader.ReadBoolean();
            }
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(GroupId);
            // Bonus must be set before Serialize is called, because its array is read directly
            // here.
            for (var i = 0; i < Bonus.SortedBuffs.Length; ++i)
            {
                writer.Write(Bonus.SortedBuffs[i].BufferPlayerId);
                writer.Write(Bonus.SortedBuffs[i].DamageIncrementPercent);
                writer.Write(Bonus.SortedBuffs[i].AffectMechs);
            }
        }

        public override string EventName
        {
            get
            {
                return "Connector.groupDamageBonusChanged";
            }
        }
    }
}
