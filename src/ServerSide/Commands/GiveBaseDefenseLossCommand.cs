/*
 * Sends the parameterless giveBaseDefenseLoss event; apart from the event name, only the inherited
 * uniqid is sent.
 */
namespace ServerSide.Commands
{
    public class GiveBaseDefenseLossCommand : GameCommandBase
    {
        public const string EVENT = "giveBaseDefenseLoss";

        public GiveBaseDefenseLossCommand() : base(EVENT)
        {}

        public override string CommandEvent 
        {
            get { return EVENT; }
        }
    }
}
