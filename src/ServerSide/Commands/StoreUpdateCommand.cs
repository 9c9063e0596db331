/*
 * Builds a "storeUpdate" command whose only payload is the store id, sent under "storeId".
 */
using Network;
using ServerSide.Commands;

namespace ServerSide.Commands
{
    public class StoreUpdateCommand : GameCommandBase
    {
        public const string EVENT = "storeUpdate";

        public StoreUpdateCommand(int storeId) : 
            base("storeUpdate")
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
