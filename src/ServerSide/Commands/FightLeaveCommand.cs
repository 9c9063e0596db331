/*
 * Builds the parameterless "fightLeave" request, sending only the inherited "rc" and "sq" keys.
 */
namespace ServerSide.Commands
{
    public class FightLeaveCommand : GameCommandBase
    {
        public const string EVENT = "fightLeave";
        
        public FightLeaveCommand() : base(EVENT)
        {
        }

        public override string CommandEvent => EVENT;
    }
}
