/*
 * Wraps another popup item shower, reports its item type and runs its Show first. It then adds the
 * premium label, which reflects whether the current user has premium.
 */
using static ServerData.PremiumSettings;
using ServerSide;
using UnityEngine;

namespace UI.Screens.Chests
{
    public class PremiumItemDecorator : PopupItemShower
    {
        private Type _itemType;
        private readonly PopupItemShower _item;
        public PremiumItemDecorator(PopupItemShower item)
        {
            _item = item;
        }

        public override Type ItemType => _item.ItemType;
        public override PopupItemView.PopupItemViewBuilder Show(PopupItemView.PopupItemViewBuilder viewBuilder)
        {
            return _item.Show(viewBuilder).ShowPremiumLabel();
        }
    }
}
