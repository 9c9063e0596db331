/*
 * An item with an id that reports the level of a named skill.
 */
using UI.Screens.PlayerProfile;

namespace UI
{
    public interface IUpgradableItem : IHasItem
	{
        int Id { get; }
        int GetSkillLevel(string skillId);
    }
}
