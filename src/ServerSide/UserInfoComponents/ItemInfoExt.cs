/*
 * Tracks the viewed state of an item entry; for a recipe it uses the first item key of the recipe,
 * and otherwise it uses the item itself.
 */
using System.Linq;
using UI.Screens.PlayerProfile;
using ServerData;
using Assets.Scripts.Common;

namespace ServerSide.UserInfoComponents
{
    public static class ItemInfoExt
    {
        public static bool IsViewed(this IItemInfo info)
        {
            // Recipe.Items must hold at least one entry, since First throws on an empty sequence.
            return info.Recipe != null ? info.Recipe.Items.First().Key.IsViewed() : info.Item.IsViewed();          
        }
        
        public static void MarkAsViewed(this IItemInfo info)
        {
            if (info.Recipe != null)
            {
                info.Recipe.Items.First().Key.MarkAsVieved();                
            }
            else
            {
                info.Item.MarkAsVieved();
            }
        }
    }
}
