using JetBrains.Annotations;
using UnityEngine;

namespace UI.Screens.Citadel
{
    /// <summary>
    /// Tells that a new citadel slot is open; closing it records the slots as shown and opens the
    /// citadel store.
    /// </summary>
    [UiScreen(Type = ScreenType.PopupCitadelNewSlot)]
    public class PopupCitadelNewSlotScreen : MonoBehaviour, IInitWithContext
    {
        public void InitWithContext(object context)
        {
        }

        [UsedImplicitly]
        public void OnOkClick()
        {
            PopupCitadelNewSlotScreenShower.UpdateOpenSLotsCountInfo();
            CommandsStreams.Main.OnNext("UIManager.back");
            OpenCitadelScreen();
        }

        public static void OpenCitadelScreen()
        {
            UIManager.OpenScreen(ScreenType.CitadelShop, new object(), true);
        }
    }
}
