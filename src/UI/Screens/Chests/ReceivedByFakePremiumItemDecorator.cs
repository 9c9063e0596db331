/*
 * Wraps another shower and, after its Show, flags the view as received by fake premium. This flag
 * only changes the PremiumContext passed when the item's information popup opens.
 */
using static ServerData.PremiumSettings;
using ServerSide;
using UnityEngine;

namespace UI.Screens.Chests
{
    public class ReceivedByFakePremiumItemDecorator : PopupItemShower
    {
        private Type _itemType;
        private readonly PopupItemShower _item;
        public ReceivedByFakePremiumItemDecorator(PopupItemShower item)
        {
            _item = item;
        }

        public override Type ItemType => _item.ItemType;
        public override PopupItemView.PopupItemViewBuilder Show(PopupItemView.PopupItemViewBuilder viewBuilder)
        {
            return _item.Show(viewBuilder).ShowReceivedByFakePremiumLabel();
        }
    }
}
