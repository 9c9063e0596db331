/*
 * Sends the parameterless helicopterUpgrade event, with only the event name and the inherited
 * uniqid.
 */
namespace ServerSide.Commands
{
    public class HelicopterUpgrade : GameCommandBase
    {
        public const string EVENT = "helicopterUpgrade";

        public HelicopterUpgrade() : base(EVENT)
        {}

        public override string CommandEvent 
        {
            get { return EVENT; }
        }
    }
}
