/*
 * Skill upgrade that also sends a step value and reports itself as a multi-upgrade.
 */
using UI;

namespace ServerSide.Commands
{
  public class ItemSkillMultiUpgradeCommand : ItemSkillUpgradeCommand
  {
    public ItemSkillMultiUpgradeCommand(IUpgradableItem upgradableItem, string skillId, int step)
        : base(upgradableItem, skillId)
    {
      Step = step;
    }

    [AmfProperty("step")]
    public int Step { get; private set; }

    /// <summary>
    /// Lets callers tell this command apart from a single-level upgrade.
    /// </summary>
    public override bool IsMultiUpgrade()
    {
      return true;
    }
  }
}
