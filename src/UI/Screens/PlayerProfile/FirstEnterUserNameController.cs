/*
 * Opens the set-username popup once per device. The first call stores a PlayerPrefs key, and every
 * later call finds the key and returns.
 */
using Assets.Scripts.Common;
using UnityEngine;

namespace UI.Screens.PlayerProfile
{
    public class FirstEnterUserNameController
    {
        private const string PLAYER_PREFS_KEY = "NeedEnterUserName";

        private System.IDisposable _onCloseUsernamePopup;

        public void ShowPopupIfNeed()
        {
            if (PlayerPrefs.HasKey(PLAYER_PREFS_KEY)) return;

            // Only the presence of the key is checked later. The stored value 0 is never read.
            PlayerPrefs.SetInt(PLAYER_PREFS_KEY, 0);

            UIManager.OpenScreen(ScreenType.PopupSetUsername);
        }
    }
}
