/*
 * Reward tile that overrides OnClick to open the resource info popup for its money type and reward
 * count.
 */
using UnityEngine;

namespace UI.Screens.MissionRewards {

	public class Terror4RewardItem : RewardItemBase
	{
        public override void OnClick()
        {
            ShowInfoPopup(Reward.moneyType, Reward.RewardCount);
        }

        private static void ShowInfoPopup(ServerData.MoneyType moneyType, int amount) {
            UIManager.OpenScreen(ScreenType.ResourceInfoPopup,
                Assets.Scripts.Common.Utils.WrapToContext(moneyType,amount));
        }

    }
}
