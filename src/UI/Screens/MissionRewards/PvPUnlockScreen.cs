/*
 * Screen that only logs when it opens; closing it saves a shown flag in player prefs under a fixed
 * key, then sends the UIManager.back command.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace UI.Screens.MissionRewards
{
    [UiScreen(Type = ScreenType.PvPUnlockScreen)]
    public class PvPUnlockScreen : MonoBehaviour, IInitWithContext
    {
        public void InitWithContext(object context)
        {
            Debug.Log("PvPUnlockScreen Opened");
        }

        [UsedImplicitly]
        public void CloseScreen()
        {
            PlayerPrefsUtility.SetBool("PvPUnlockScreenController.PvPUnlockScreenShown", true);
            CommandsStreams.Main.OnNext("UIManager.back");
        }
    }
}
