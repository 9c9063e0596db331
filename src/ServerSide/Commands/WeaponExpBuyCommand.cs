/*
 * Builds a "weaponExpBuy" command that sends an item id and an experience amount; the amount is
 * serialized under "value", not under its property name.
 */
using Network;
using ServerSide.Commands;

namespace ServerSide.Commands
{
    public class WeaponExpBuyCommand : GameCommandBase
    {
        public const string EVENT = "weaponExpBuy";

        public WeaponExpBuyCommand(int itemId, int experience) : 
            base("weaponExpBuy")
        {
            ItemId = itemId;
            Experience = experience;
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

        [AmfProperty("value")]
        public int Experience { get; private set; }
    }
}
