/*
 * Sends the parameterless giveAllBaseUnits event; only the event name and the inherited uniqid go
 * out.
 */
namespace ServerSide.Commands
{
    public class GiveAllBaseUnitsCommand : GameCommandBase
    {
        public const string EVENT = "giveAllBaseUnits";

        public GiveAllBaseUnitsCommand() : base(EVENT)
        {}

        public override string CommandEvent 
        {
            get { return EVENT; }
        }
    }
}
