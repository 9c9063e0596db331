/*
 * Wraps another shower and, after its Show, marks the view as received by premium. This turns on
 * the animator's premium bonus flag and feeds the information popup's PremiumContext.
 */
using static ServerData.PremiumSettings;
using ServerSide;
using UnityEngine;

namespace UI.Screens.Chests
{
    public class ReceivedByPremiumItemDecorator : PopupItemShower
    {
        private Type _itemType;
        private readonly PopupItemShower _item;
        public ReceivedByPremiumItemDecorator(PopupItemShower item)
        {
            _item = item;
        }

        public override Type ItemType => _item.ItemType;
        public override PopupItemView.PopupItemViewBuilder Show(PopupItemView.PopupItemViewBuilder viewBuilder)
        {
            return _item.Show(viewBuilder).ShowReceivedByPremiumLabel();
        }
    }
}
