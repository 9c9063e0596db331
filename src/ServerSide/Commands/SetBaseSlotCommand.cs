/*
 * Builds a "setBaseSlot" command with three ints: the slot to set, the unit to place, and a slot
 * to unset, sent as "slotId", "unitId" and "unsetSlotId".
 */
using Network;
using ServerSide.Commands;

namespace ServerSide.Commands
{
    public class SetBaseSlotCommand : GameCommandBase
    {
        public const string EVENT = "setBaseSlot";

        /// <summary>
        /// Stores the three ids without checks; the constructor puts no constraint on how the slot
        /// and the unset slot relate.
        /// </summary>
        public SetBaseSlotCommand(int slotId, int unitId, int unsetSlotId) : 
            base("setBaseSlot")
        {
            SlotId = slotId;
            UnitId = unitId;
            UnsetSlotId = unsetSlotId;
        }

        public override string CommandEvent
        {
            get
            {
                return EVENT;
            }
        }

        [AmfProperty("slotId")]
        public int SlotId { get; private set; }

        [AmfProperty("unitId")]
        public int UnitId { get; private set; }

        [AmfProperty("unsetSlotId")]
        public int UnsetSlotId { get; private set; }
    }
}
