/*
 * Builds a "terrorSelectBonus" command that sends a reward id, an object id and a fight index. One
 * constructor reads these from received AMF data, defaulting each to 0 and leaving MoneyCount
 * null. The other takes them directly and also builds MoneyCount from the reward code and count.
 * MoneyCount has no AmfProperty attribute, unlike the three named fields.
 */
using Assets.Scripts.Common;
using AmfData;
using Network;
using ServerSide;

namespace ServerSide.Commands
{
    public class TerrorSelectBonusCommand : GameCommandBase
    {
        public const string EVENT = "terrorSelectBonus";

        public TerrorSelectBonusCommand(CMixArray amf) :             
            base("terrorSelectBonus")
        {
            MoneyCode = JsonUtils.JsonGetIntAlways("rewardId", amf.Dynamic, 0);
            ObjectId = JsonUtils.JsonGetIntAlways("objectId", amf.Dynamic, 0);
            FightIndex = JsonUtils.JsonGetIntAlways("fightIndex", amf.Dynamic, 0);
        }

        public TerrorSelectBonusCommand(int objectId, int fightIndex, int moneyCode, int moneyCount) :
            base("terrorSelectBonus")
        {
            MoneyCode = moneyCode;
            // The reward code also serves as the money code string; for example, code 3 with count
            // 50 gives a MoneyCount for "3" holding 50, with the false argument passed through as
            // given.
            MoneyCount = new UserInfo.MoneyCount(false, moneyCode.ToString(), moneyCount);
            ObjectId = objectId;
            FightIndex = fightIndex;
        }

        public override string CommandEvent
        {
            get
            {
                return EVENT;
            }
        }

        [AmfProperty("rewardId")]
        public int MoneyCode { get; private set; }

        [AmfProperty("objectId")]
        public int ObjectId { get; private set; }

        [AmfProperty("fightIndex")]
        public int FightIndex { get; private set; }

        public UserInfo.MoneyCount MoneyCount { get; private set; }
    }
}
