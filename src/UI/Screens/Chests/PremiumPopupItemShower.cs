/*
 * Shows a premium-time reward. The duration, in premium-days form, goes to both the duration label
 * and every count label. A tap opens the premium popup with no context.
 */
using System;
using Assets.Scripts.Common;
using JetBrains.Annotations;
using static ServerData.PremiumSettings;
using ServerSide;

namespace UI.Screens.Chests
{
    public class PremiumPopupItemShower : PopupItemShower
    {
        private readonly TimeSpan _duration;
        public PremiumPopupItemShower(TimeSpan duration)
        {
            _duration = duration;
        }

        public override Type ItemType => Type.Premium;
        public override PopupItemView.PopupItemViewBuilder Show(PopupItemView.PopupItemViewBuilder viewBuilder)
        {
            return viewBuilder.SetItemState(ItemType).SetDuration(_duration, true).SetCurrentCount(_duration.ToPremiumDaysString()).SetInformationScreen(ScreenType.PremiumPopup, null);
        }
    }
}
