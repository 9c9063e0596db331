/*
 * Names a game command after the "airDefenseSkillsUpgrade" event, handing that name to the base
 * constructor and returning it from CommandEvent.
 */
namespace ServerSide.Commands
{
    public class AirDefenceSkillsUpgradeCommand : GameCommandBase
    {
        public const string EVENT = "airDefenseSkillsUpgrade";
        public AirDefenceSkillsUpgradeCommand() : base(EVENT)
        {
        }

        public override string CommandEvent => EVENT;
    }
}
