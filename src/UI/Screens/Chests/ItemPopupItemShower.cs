/*
 * Shows an ordinary item in a reward popup. It sets the item state, the item's grade and icon, and
 * an info screen type chosen by the item itself, with the item as that screen's context.
 */
using Assets.Scripts.Common;
using ServerData;
using ServerSide;

namespace UI.Screens.Chests
{
    public class ItemPopupItemShower : PopupItemShower
    {
        private readonly Item _item;

        public ItemPopupItemShower(ServerData.Item item)
        {
            _item = item;
        }

        /// <summary>
        /// Keeps only the Item and ignores the info's count.
        /// </summary>
        public ItemPopupItemShower(ServerSide.UserInfoComponents.ItemInfo itemInfo)
        {
            _item = itemInfo.Item;
        }

        public override PopupItemShower.Type ItemType
        {
            get { return Type.Item; }
        }

        public override PopupItemView.PopupItemViewBuilder Show(PopupItemView.PopupItemViewBuilder viewBuilder)
        {
            return viewBuilder.SetItemState(ItemType).SetGrade(_item.Class()).SetIcon(_item.LoadSprite())
                .SetInformationScreen(_item.GetInfoScreenType(), _item);
        }
    }
}
