/*
 * Opens the helicopters screen in the hangar: it first sends the UI to the base screen, then asks
 * for the hangar scene with a callback that opens Helicopters.
 */
using ServerData;
using UI.Screens;
using UnityEngine;

namespace UI
{
    public class OpenScreenHelper : MonoBehaviour
    {
        public void OpenHangar()
        {
            CommandsStreams.Main.OnNext<ScreenType>("UIManager.EventGoToScreenWithType", ScreenType.Base);
            CommandsStreams.Main.OnNext("BottomConroller.LoadSceneWithCallback", BottomConroller.BaseSceneType.Hangar,
                new System.Action(() =>
                {
                    // Runs only when the scene loader invokes the callback, after the scene
                    // request.
                    UIManager.OpenScreen(ScreenType.Helicopters, new object(), false);
                }));
        }
    }
}
