/*
 * Builds the parameterless request whose event string is "fightFind", sending only "rc" and "sq".
 */
namespace ServerSide.Commands
{
    public class FightCreateCommand : GameCommandBase
    {
        public const string EVENT = "fightFind";
        
        public FightCreateCommand() : base(EVENT)
        {
        }
        public override string CommandEvent => EVENT;
    }
}
