/*
 * Shows the user's last PvP challenge reward once the screen's animation ends. The container is
 * emptied on init, and the animation callback fills it from LastReward. It then clears LastReward,
 * so each reward is displayed only once.
 */
using Assets.Scripts.Common;
using JetBrains.Annotations;
using ServerData;
using ServerSide;
using UI.Screens.Campaign;
using UnityEngine;

namespace UI.Screens.PvpChallenge
{
    [UiScreen(Type = ScreenType.PvpChallengeReward)]
    public class PvpChallengeReward : MonoBehaviour, IInitWithContext
    {
        private ContainerManager _containerManager;

        public void InitWithContext(object context)
        {
            _containerManager = GetComponent<ContainerManager>();
            _containerManager.Clear();
        }

        [UsedImplicitly]
        public void OnAnimationFinished()
        {
            var userInfo = UserInfo.GetUserInfo();
            // Cleared again so that repeated animation callbacks do not stack items.
            _containerManager.Clear();
            _containerManager.FillWithItems(userInfo.PvpChallenge.LastReward, (money, go) =>
            {
                var item = go.GetComponent<PvpDailyRewardView>();
                item.Initialize(money.MoneyType, money.Money);
            });
            userInfo.PvpChallenge.LastReward = null;
        }
    }
}
