/*
 * Builds the parameterless "coopStart" request, which carries only the inherited "rc" and "sq"
 * keys.
 */
namespace ServerSide.Commands
{
    public class CoopStartCommand : GameCommandBase
    {
        public const string EVENT = "coopStart";

        public CoopStartCommand() : base(EVENT)
        {
            
        }

        public override string CommandEvent => EVENT;
    }
}
