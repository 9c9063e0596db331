/*
 * Asks to build a mine through the minesBuild event, sending only the mine id under mineId.
 */
namespace ServerSide.Commands
{
    public class MineBuildCommand : GameCommandBase
    {
        public const string EVENT = "minesBuild";

        [AmfProperty("mineId")]
        public int MineId { get; private set; }

        public MineBuildCommand(int mineId) : base(EVENT)
        {
            MineId = mineId;
        }

        public override string CommandEvent 
        {
            get { return EVENT; }
        }
    }
}
