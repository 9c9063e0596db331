/*
 * Builds the "buyoutMine" request for one mine id, serialized under the "mineId" key along with
 * the inherited fields.
 */
namespace ServerSide.Commands
{
    public class BuyoutMineCommand : GameCommandBase
    {
        public const string EVENT = "buyoutMine";
        
        public BuyoutMineCommand(int mineId) : base(EVENT)
        {
            MineId = mineId;
        }

        public override string CommandEvent => EVENT;

        [AmfProperty("mineId")]
        public int MineId { get; private set; }
    }
}
