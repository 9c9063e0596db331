/*
 * Turns off a configured set of behaviours while the splash screen is open and turns them back on
 * when it closes. It does this by listening to the UI manager's screen-opened and screen-closed
 * events.
 */
using Yarx;
using UnityEngine;

using Assets.Scripts.Common;

namespace UI.Screens.SplashScreen
{
    public class DisablerOnLoading : MonoBehaviour
    {
        [SerializeField]
        private MonoBehaviour[] _monoBehavioursToDisable;
        private CompositeDisposable _subscriptions;

        /// <summary>
        /// Subscribing in Awake and disposing only in OnDestroy keeps this component listening
        /// while it or its targets are disabled.
        /// </summary>
        private void Awake()
        {
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<ScreenType>("UIManager.screenOpened", OnScreenOpened),
                CommandsStreams.Main.Subscribe<ScreenType>("UIManager.screenClosed", OnScreenClosed)
            };
        }

        private void OnScreenClosed(ScreenType screen)
        {
            if (screen == ScreenType.SplashScreen)
            {
                SetActive(true);
            }
        }

        /// <summary>
        /// Sets enabled on each listed behaviour. Both callers ignore events for screens other than
        /// the splash screen.
        /// </summary>
        private void SetActive(bool state)
        {
            for (int i = 0; i < _monoBehavioursToDisable.Length; i++)
            {
                MonoBehaviour monoBehaviour = _monoBehavioursToDisable[i];
                monoBehaviour.enabled = state;
            }
        }

        private void OnScreenOpened(ScreenType screen)
        {
            if (screen == ScreenType.SplashScreen)
            {
                SetActive(false);
            }
        }

        private void OnDestroy()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }
    }
}
