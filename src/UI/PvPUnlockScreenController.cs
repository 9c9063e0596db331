/*
 * Runs the PvP unlock screen as one step of a screen flow: the coroutine opens the screen and
 * yields each frame until the close callback sets the flag, and the step is skipped when the shown
 * preference is already set or PvP is still locked.
 */
using System.Collections;
using ServerSide;

namespace UI
{
    /// <summary>
    /// Shows the PvP unlock announcement once, after PvP is unlocked; the screen stores the shown
    /// flag when it is closed.
    /// </summary>
    public class PvPUnlockScreenController : AbstractScreenController
    {
        private const string PVP_UNLOCK_SCREEN_SHOWN_KEY = "PvPUnlockScreenController.PvPUnlockScreenShown";

        private bool _screenClosed;

        protected override ScreenType TargetScreenType => ScreenType.PvPUnlockScreen;

        protected override IEnumerator FlowScreens(UserInfo userInfo)
        {
            // Reset before opening, so a flag left true by an earlier run does not end this wait
            // at once.
            _screenClosed = false;
            UIManager.OpenScreen(ScreenType.PvPUnlockScreen, new object());

            while (!_screenClosed)
            {
                yield return null;
            }
        }

        protected override bool ShouldSkipScreen(UserInfo userInfo)
        {
            return PlayerPrefsUtility.GetBool(PVP_UNLOCK_SCREEN_SHOWN_KEY)
                   || !userInfo.InteraceLockerState.IsItemUnlocked(InterfaceLockersState.UnlockableItems.Pvp);
        }

        protected override void OnScreenClosed()
        {
            _screenClosed = true;
        }
    }
}
