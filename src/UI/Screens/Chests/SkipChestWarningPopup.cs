/*
 * Popup that shows a chest's slot sprite and, on click, runs a callback and closes itself.
 * InitWithContext must run first, because it takes both the chest and the Action out of the
 * context object.
 */
using System;
using Assets.Scripts.Common;
using JetBrains.Annotations;
using ServerSide;
using Tools;
using UI.Screens.Common;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.Chests
{
    [UiScreen(Type = ScreenType.SkipChestWarningPopup)]
    public class SkipChestWarningPopup : MonoBehaviour, IInitWithContext
    {
        [SerializeField] private Image _chestImage;

        private ServerData.Chests _chest;
        private Action _callback;

        public void InitWithContext(object context)
        {
            _chest = context.GetFromContext<ServerData.Chests>();
            _callback = context.GetFromContext<Action>();
            _chestImage.sprite = AtlasManager.Load(_chest.SlotSprite);
        }
        
        [UsedImplicitly]
        public void OnClick()
        {
            // The callback runs before the screen is closed.
            _callback.SafeInvoke();
            UIManager.CloseScreen(ScreenType.SkipChestWarningPopup);
        }
    }
}
