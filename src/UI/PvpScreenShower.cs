/*
 * Opens the mission-prepare screen for PVP. If the enemies-information or drones-info screen is
 * open, it first sends a single back command. It then wraps the user info, the storage and a
 * matching helper built from the optional invite into a context. Finally it turns the transition
 * window on and opens the screen, hiding the previous one.
 */
using UI.Screens.BaseMission;

namespace UI
{
    using System.Collections.Generic;
    using System.Linq;
    using Assets.Scripts.Common;
    using ServerData;
    using ServerSide;

    public static class PvpScreenShower
    {
        public static void Show(IInviteInfo inviteInfo = null)
        {
            var screensToClose = new List<ScreenType>
            {
                ScreenType.EnemiesInformation,
                ScreenType.DronesInfo
            };

            var openedScreens = UIManager.GetOpenedScreens();
            var needClosePopups = screensToClose.Any(screen => openedScreens.Contains(screen));

            if (needClosePopups)
            {
                CommandsStreams.Main.OnNext("UIManager.back");
            }

            var userInfo = UserInfo.GetUserInfo();
            var storage = Storage.GetStorage();
            var pvpMatchingHelper = new PvpMatchingHelper(inviteInfo);
            var context = Utils.WrapToContext(userInfo, storage, pvpMatchingHelper);
            CommandsStreams.Main.OnNext("TransitionWindowsSwitcher.SetState", true);
            UIManager.OpenScreen(ScreenType.MissionPrepare, context, shouldHidePrevScreen: true);
        }
    }
}
