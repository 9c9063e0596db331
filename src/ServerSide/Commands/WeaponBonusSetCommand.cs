/*
 * Builds a "weaponBonusSet" command that sends an item id and a bonus index as "itemId" and
 * "bonusIndex", both stored without range checks.
 */
using Network;
using ServerSide.Commands;

namespace ServerSide.Commands
{
    public class WeaponBonusSetCommand : GameCommandBase
    {
        public const string EVENT = "weaponBonusSet";

        public WeaponBonusSetCommand(int itemId, int bonusIndex) :
            base("weaponBonusSet")
        {
            ItemId = itemId;
            BonusIndex = bonusIndex;
        }

        public override string CommandEvent
        {
            get
            {
                return EVENT;
            }
        }

        [AmfProperty("itemId")]
        public int ItemId { get; private set; }

        [AmfProperty("bonusIndex")]
        public int BonusIndex { get; private set; }
    }
}
