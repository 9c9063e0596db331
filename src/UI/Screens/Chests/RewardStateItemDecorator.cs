/*
 * Wraps another shower and, after its Show, sets the view's reward state and whether the premium
 * extra label appears. When that label is shown, the builder fills it from the first chest bonus
 * count in premium settings.
 */
using static ServerData.PremiumSettings;
using ServerSide;
using UnityEngine;

namespace UI.Screens.Chests
{
    public class RewardStateItemDecorator : PopupItemShower
    {
        private PopupItemView.RewardState _rewardState;
        private bool _hasText;
        private readonly PopupItemShower _item;
        public RewardStateItemDecorator(PopupItemShower item, PopupItemView.RewardState rewardState, bool hasText)
        {
            _item = item;
            _rewardState = rewardState;
            _hasText = hasText;
        }

        public override Type ItemType => _item.ItemType;
        public override PopupItemView.PopupItemViewBuilder Show(PopupItemView.PopupItemViewBuilder viewBuilder)
        {
            return _item.Show(viewBuilder).SetRewardState(_rewardState, _hasText);
        }
    }
}
