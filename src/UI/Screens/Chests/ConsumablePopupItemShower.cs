/*
 * Shows a consumable item in a popup by comparing the count being received with the count the
 * player already holds. Show finds the stored item with the same Id, then passes the icon, both
 * counts and an info-screen context to the builder.
 */
using ServerData;
using ServerSide;
using ServerSide.UserInfoComponents;
using UnityEngine;

namespace UI.Screens.Chests
{
    /// <summary>
    /// Adaptor for consumable items to be able to view them via PopupItemView
    /// </summary>
    public class ConsumablePopupItemShower : PopupItemShower
    {
        private readonly ItemInfo _item;

        public ConsumablePopupItemShower(ItemInfo item)
        {
            _item = item;
        }

        /// <summary>
        /// Consumables reuse the Money item state for their view.
        /// </summary>
        public override Type ItemType
        {
            get { return Type.Money; }
        }

        public override PopupItemView.PopupItemViewBuilder Show(PopupItemView.PopupItemViewBuilder viewBuilder)
        {
            var storageItem = UserInfo.GetUserInfo().Items.Find(item => item.Id == _item.Id);
            var newCount = _item.Count.CurrentValue;
            // With no stored item the old count is 0; e.g. receiving 5 of an item not yet owned
            // shows current 5 and total 0.
            var oldCount = storageItem?.Count.CurrentValue ?? 0;
            var infoContext = Assets.Scripts.Common.Utils.WrapToContext(_item.Item, oldCount);
            return viewBuilder.SetItemState(ItemType).SetIcon(_item.Item.LoadSprite())
                .SetCurrentCount(newCount.ToString()).SetTotalLabel(oldCount.ToString())
                .SetInformationScreen(_item.Item.GetInfoScreenType(), infoContext);
        }
    }
}
