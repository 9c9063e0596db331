/*
 * Builds a "storeItems" command whose only payload is the store id, sent under "storeId".
 */
using Network;
using ServerSide.Commands;

namespace ServerSide.Commands
{
    public class StoreItemsCommand : GameCommandBase
    {
        public const string EVENT = "storeItems";

        public StoreItemsCommand(int storeId) :
            base("storeItems")
        {
            StoreId = storeId;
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
    }
}
