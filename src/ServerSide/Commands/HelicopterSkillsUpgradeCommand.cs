/*
 * Parameterless helicopterSkillsUpgrade command with no fields beyond its event name.
 */
namespace ServerSide.Commands
{
  public class HelicopterSkillsUpgradeCommand : GameCommandBase
  {
    public const string EVENT = "helicopterSkillsUpgrade";

    public override string CommandEvent { get => EVENT; }

    public HelicopterSkillsUpgradeCommand() : base( EVENT )
    {
    }
  }
}
