/*
 * Asks the UI manager to open the chosen screen once, when the component's Start runs.
 */
using ServerData;
using UnityEngine;

internal class OpenScreenOnStart : MonoBehaviour
{
    public ScreenType Screen;

    public void Start()
    {
        CommandsStreams.Main.OnNext("UIManager.openScreen", Screen, true);
    }
}
