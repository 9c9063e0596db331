/*
 * Records in PlayerPrefs that the coop tutorial was shown, writing again on every enable. WasShown
 * only checks that the key exists, so the stored 1 is never read. Close sends the UI manager's
 * back command.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace UI.Screens.Story
{
    [UiScreen(Type = ScreenType.CoopTutorial)]
    public class CoopTutorialScreen : MonoBehaviour
    {
        public static bool WasShown()
        {
            return PlayerPrefs.HasKey(COOP_TUTORIAL_PREFS);
        }

        private static void MarkAsShown()
        {
            PlayerPrefs.SetInt(COOP_TUTORIAL_PREFS, 1);
        }

        private void OnEnable()
        {
            MarkAsShown();
        }

        [UsedImplicitly]
        public void Close()
        {
            CommandsStreams.Main.OnNext("UIManager.back");
        }

        public const string COOP_TUTORIAL_PREFS = "CoopTutorialScreen.wasShown";
    }
}
