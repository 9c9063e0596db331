/*
 * On init, clears the background to transparent and asks the blur renderer to render the main
 * camera with the given layer culled, blur the result and show it in that image.
 */
using Assets.Scripts.Common;
using UI.Screens.GameOver;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.FightReconnect
{
    [UiScreen(Type = ScreenType.FightReconnectScreen)]
    public class FightReconnectScreen : MonoBehaviour, IInitWithContext
    {
        [SerializeField]
        private RawImage _background;

        private int _drawingLayer = 16777215;

        public void InitWithContext(object context)
        {
            _background.color = Color.clear;
            CommandsStreams.Main.OnNext(BlurRender.EVENT_COPY_SETTINGS_FROM_CAMERA_AND_BLUR, Camera.main, _drawingLayer, _background);
        }
    }
}
