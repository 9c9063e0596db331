/*
 * Wraps a popup item so its view also shows a drop chance and an item name, in preview state with
 * no reward state. The wrapped item is first passed through
 * PopupItemShowerDecorator.AsExclusiveItem with the exclusive flag, and both ItemType and Show
 * delegate to that result.
 */
using System;

namespace UI.Screens.Chests
{
    /// <summary>
    /// Decorator for popup item with chest state chance
    /// </summary>
    public class ChestItemDecorator : PopupItemShower
    {
        private readonly PopupItemShower _item;
        private readonly float _chance;
        private readonly string _itemName;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="item">Popup item</param>
        /// <param name="chance">Drop chance</param>
        /// <param name="isExclusive">Exclusive item</param>
        /// <param name="itemName">Item name</param>
        public ChestItemDecorator(PopupItemShower item, float chance, bool isExclusive, string itemName)
        {
            _chance = chance;
            // The exclusive wrapping happens once here, so both Show and ItemType see it.
            _item = PopupItemShowerDecorator.AsExclusiveItem(item, isExclusive);
            _itemName = itemName;
        }

        public override Type ItemType
        {
            get
            {
                return _item.ItemType;
            }
        }

        public override PopupItemView.PopupItemViewBuilder Show(PopupItemView.PopupItemViewBuilder viewBuilder)
        {
            // The wrapped item fills the builder first, and the chance, name, preview and reward
            // settings are then applied to the builder it returns.
            return _item.Show(viewBuilder)
                .ShowDropChance(_chance)
                .SetForceCalculation()
                .SetItemName(_itemName)
                .SetIsPreviewState(true)
                .SetRewardState(PopupItemView.RewardState.None, false);
        }
    }
}
