/*
 * Requests an upgrade of one skill on an upgradable item, sending the item id and the skill id.
 */
using UI;

namespace ServerSide.Commands
{
  public class ItemSkillUpgradeCommand : GameCommandBase
  {
    public const string EVENT = "itemSkillUpgrade";

    [AmfProperty("itemId")]
    public int ItemId { get; private set; }

    [AmfProperty("skillId")]
    public string SkillId { get; private set; }

    /// <summary>
    /// Read from the item when the command is built. Unlike the sent fields, it has no AmfProperty
    /// attribute.
    /// </summary>
    public readonly int SkillLevel;

    public ItemSkillUpgradeCommand(IUpgradableItem upgradableItem, string skillId) : base(EVENT)
    {
      ItemId = upgradableItem.Id;
      SkillId = skillId;
      SkillLevel = upgradableItem.GetSkillLevel(skillId);
    }

    public override string CommandEvent
    {
      get { return EVENT; }
    }

    public virtual bool IsMultiUpgrade()
    {
      return false;
    }
  }
}
