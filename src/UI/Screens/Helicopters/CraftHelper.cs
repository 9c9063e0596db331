/*
 * Picks, from the items the user owns, the helicopter mod with the highest class Order that has a
 * common skill whose code equals the given name. Returns null if there is none.
 */
using System.Linq;
using ServerData;
using ServerSide;

namespace UI.Screens.Helicopters
{
    public static class CraftHelper
    {
        private static bool HasCommonSkill(Item item, string skillName)
        {
            return item.CommonSkills.Any(skill => skill.Key.Code == skillName);
        }

        public static Item GetBestCraftedItem(string skillName)
        {
            var orderedItems = UserInfo.GetUserInfo().Items
                .Select(itemInfo => itemInfo.Item)
                .Where(item => item.TypeIsHelicopterMod() && HasCommonSkill(item, skillName))
                .OrderBy(item => item.Class().Order);

            // The ordering is ascending, so the last item has the highest class. Among equal top
            // classes, the stable sort returns the one that comes last in the user's list.
            return orderedItems.LastOrDefault();
        }
    }
}
