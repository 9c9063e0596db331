/*
 * Opens the hangar's helicopter screen by way of the globe. On click it asks the globe controller
 * for its selected point; if there is one, it sets a flag, switches to the globe screen and asks
 * the globe to hide. When the globe reports that it is hidden and the flag is set, it asks for the
 * hangar scene to load with a callback that opens the helicopters screen. It then clears the flag,
 * so later globe hides do nothing.
 */
using JetBrains.Annotations;
using UnityEngine;
using UI.Screens.BaseMission;
using Yarx;
using Assets.Scripts.Common;

namespace UI
{
    public class HelicopterScreenOpener : MonoBehaviour
    {
        private GlobePoint _unreachableGlobePoint;
        private bool _shouldOpenHangarAndHelicopterScreen;
        private CompositeDisposable _subscriptions;

        private void Start()
        {
            // Disposes any earlier subscription set, so a repeated Start doesn't subscribe twice.
            Utils.DisposeAndSetNull(ref _subscriptions);
            
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe("GlobeUIController.globeHidden", OnGlobeHidden)
            };
        }

        private void OnDestroy()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        [UsedImplicitly]
        public void OnClick()
        {
            _unreachableGlobePoint = GetCurrentActiveGlobePoint();

            _shouldOpenHangarAndHelicopterScreen = _unreachableGlobePoint != null;
            if (_shouldOpenHangarAndHelicopterScreen)
            {
                HideGlobe();
            }
        }

        private void HideGlobe()
        {
            CommandsStreams.Main.OnNext("UIManager.EventGoToScreenWithType", ScreenType.GlobeScreen);
            CommandsStreams.Main.OnNext("GlobeUIController.globeHide");
        }

        /// <summary>
        /// Returns null unless a handler calls back during OnNext with a selected point.
        /// </summary>
        private GlobePoint GetCurrentActiveGlobePoint()
        {
            GlobePoint globePoint = null;
            CommandsStreams.Main.OnNext<System.Action<GlobePoint>>("GlobeUIController.getSelectGlobePoint", (GlobePoint point) => globePoint = point);
            return globePoint;
        }

        private void OnGlobeHidden()
        {
            if (_shouldOpenHangarAndHelicopterScreen)
            {
                CommandsStreams.Main.OnNext("BottomConroller.LoadSceneWithCallback", BottomConroller.BaseSceneType.Hangar, (System.Action) OnOpenHangar);
                _shouldOpenHangarAndHelicopterScreen = false;
            }
        }

        private void OnOpenHangar()
        {
            OpenHelicopterScreen();
        }

        private void OpenHelicopterScreen()
        {
            UIManager.OpenScreen(ScreenType.Helicopters);
        }
    }
}
