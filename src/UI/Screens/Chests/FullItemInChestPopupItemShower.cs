/*
 * Chooses the information screen for gear found in a chest, reusing the plain item display from
 * the base class. The factory uses it for armor, weapons and companions on the chest screen. It
 * finds the first recipe whose outcome is this item. An owned item opens the item info popup with
 * that recipe. A missing item opens the armor offer screen with a fresh item info bound to the
 * recipe.
 */
using System.Linq;
using Assets.Scripts.Common;
using ServerData;
using ServerSide;

namespace UI.Screens.Chests
{
    public class FullItemInChestPopupItemShower : ItemPopupItemShower
    {
        private readonly ServerSide.UserInfoComponents.ItemInfo _itemInfo;

        public FullItemInChestPopupItemShower(ServerSide.UserInfoComponents.ItemInfo itemInfo) : base(itemInfo)
        {
            _itemInfo = itemInfo;
        }

        public override Type ItemType
        {
            get { return Type.FullItemInChest; }
        }

        public override PopupItemView.PopupItemViewBuilder Show(PopupItemView.PopupItemViewBuilder viewBuilder)
        {
            UserInfo userInfo = UserInfo.GetUserInfo();

            Storage storage = Storage.GetStorage();
            var recipes = storage.ItemRecipes.Values;
            var recipe =
                recipes.FirstOrDefault(someRecipe => someRecipe.OutcomeItem == _itemInfo.Item);

            // Ownership is checked in any location, so an item held anywhere counts as owned.
            bool hasOutcomeItem = userInfo.HasItemAnywhere(_itemInfo.Item);
            if (hasOutcomeItem)
            {
                return base.Show(viewBuilder).SetInformationScreen(ScreenType.ItemInfoPopup, recipe);
            }

            var itemInfo = recipe.OutcomeItem.CreateItemInfo();
            itemInfo.Recipe = recipe;
            var context = Utils.WrapToContext(itemInfo, recipe.OutcomeItem);
            return base.Show(viewBuilder).SetInformationScreen(ScreenType.ArmorOfferScreen, context);
        }
    }
}
