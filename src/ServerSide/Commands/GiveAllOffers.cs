/*
 * Sends the parameterless debugGiveAllOffers event, carrying only the event name and inherited
 * uniqid.
 */
namespace ServerSide.Commands
{
    public class GiveAllOffers : GameCommandBase
    {
        public const string EVENT = "debugGiveAllOffers";

        public GiveAllOffers() : base(EVENT) {}

        public override string CommandEvent
        {
            get { return EVENT; }
        }
    }
}
