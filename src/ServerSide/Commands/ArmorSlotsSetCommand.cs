/*
 * Builds the "armorSlotsSet" request from an item id and a slot id, which CommandBase serializes
 * as the integer keys "itemId" and "slotId".
 */
namespace ServerSide.Commands
{
    public class ArmorSlotsSetCommand : GameCommandBase
    {
        public const string EVENT = "armorSlotsSet";

        public ArmorSlotsSetCommand(int itemId, int slotId) : base(EVENT)
        {
            ItemId = itemId;
            SlotId = slotId;
        }

        public override string CommandEvent => EVENT;

        [AmfProperty("itemId")]
        public int ItemId { get; private set; }

        [AmfProperty("slotId")]
        public int SlotId { get; private set; }
    }
}
