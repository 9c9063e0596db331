/*
 * Builds a "storeBuy" command that sends a store id and a slot id as "storeId" and "slotId", both
 * stored without checks.
 */
using Network;
using ServerSide.Commands;

namespace ServerSide.Commands
{
    public class StoreBuyCommand : GameCommandBase
    {
        public const string EVENT = "storeBuy";

        public StoreBuyCommand(int storeId, int slotId) : 
            base("storeBuy")
        {
            StoreId = storeId;
            SlotId = slotId;
        }

        public override string CommandEvent
        {
            get
            {
                return EVENT;
            }
        }

        [AmfProperty("storeId")]
        public int StoreId { get; private set; }

        [AmfProperty("slotId")]
        public int SlotId { get; private set; }
    }
}
