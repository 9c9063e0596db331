/*
 * Claims the premium daily bonus through the parameterless premiumDailyBonusGet event, sending
 * only the event name and uniqid.
 */
namespace ServerSide.Commands
{
    public class PremiumDailyBonusGetCommand : GameCommandBase
    {
        public const string EVENT = "premiumDailyBonusGet";

        public PremiumDailyBonusGetCommand() : base(EVENT)
        {}

        public override string CommandEvent 
        {
            get { return EVENT; }
        }
    }
}
