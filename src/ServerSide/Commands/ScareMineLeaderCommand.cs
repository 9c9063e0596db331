/*
 * Builds a "scareMineLeader" command whose only payload is the mine id, sent under "mineId"; the
 * id is stored without any check.
 */
using Network;
using ServerSide.Commands;

namespace ServerSide.Commands
{
    public class ScareMineLeaderCommand : GameCommandBase
    {
        public const string EVENT = "scareMineLeader";

        public ScareMineLeaderCommand(int mineId) : 
            base("scareMineLeader")
        {
            MineId = mineId;
        }

        public override string CommandEvent
        {
            get
            {
                return EVENT;
            }
        }

        [AmfProperty("mineId")]
        public int MineId { get; private set; }      
    }
}
