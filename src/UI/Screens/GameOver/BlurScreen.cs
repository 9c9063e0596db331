/*
 * When initialized, takes a drawing layer from the context if one is given. It then asks the blur
 * renderer to fill the background with a blurred view of the main camera, excluding that layer.
 */
using Assets.Scripts.Common;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.GameOver
{
    [UiScreen(Type = ScreenType.BlurScreen)]
    public class BlurScreen : MonoBehaviour, IInitWithContext
    {
        [UsedImplicitly(ImplicitUseKindFlags.Assign)]
        [SerializeField]
        private RawImage _background;
        
        private int _drawingLayer = 16777215;

        public void InitWithContext(object context)
        {
            context.GetFromContext(ref _drawingLayer);

            OnActive();
        }

        private void OnActive()
        {
            _background.color = Color.clear;
            CommandsStreams.Main.OnNext(BlurRender.EVENT_COPY_SETTINGS_FROM_CAMERA_AND_BLUR, Camera.main, _drawingLayer, _background);
        }

    }
}
