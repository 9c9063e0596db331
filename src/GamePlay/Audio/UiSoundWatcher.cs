/*
 * Switches a set of AudioSources off while a listed screen type is shown, and back on for any
 * other screen. It learns of screen changes from the UI manager's events on the main command
 * stream. Subscriptions last from Awake to OnDestroy, so they still react while the component is
 * disabled.
 */
namespace GamePlay.Audio
{
    using System.Collections.Generic;
    using Assets.Scripts.Common;
    using UnityEngine;
    using Yarx;

    public class UiSoundWatcher : MonoBehaviour
    {
        [SerializeField]
        private List<AudioSource> _audioSources;

        [SerializeField]
        private List<ScreenType> _screenTypes;
        private CompositeDisposable _subscriptions;

        private void Awake()
        {
            _subscriptions = new CompositeDisposable();
            _subscriptions.Add(CommandsStreams.Main.Subscribe<ScreenType, bool>("UIManager.openScreen", OnOpenScreen));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<ScreenType, bool, object>("UIManager.openScreenWithContext", OnScreenWithContext));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<ScreenType>("UIManager.EventGoToScreenWithType", OnReturnToScreen));
            _subscriptions.Add(CommandsStreams.Main.Subscribe("UIManager.back", OnBack));
        }

        private void OnBack()
        {
            // Going back has no screen argument, so it checks the screen UIManager reports as on
            // top.
            SetEnabled(!_screenTypes.Contains(UIManager.GetTopScreen()));
        }

        private void OnReturnToScreen(ScreenType screenType)
        {
            SetEnabled(!_screenTypes.Contains(screenType));
        }

        private void OnScreenWithContext(ScreenType screenType, bool shouldHidePrevScreen, object context)
        {
            SetEnabled(!_screenTypes.Contains(screenType));
        }

        private void OnOpenScreen(ScreenType screenType, bool shouldHidePrevScreen)
        {
            SetEnabled(!_screenTypes.Contains(screenType));
        }

        /// <summary>
        /// A disabled AudioSource stops, and PlayRestricted skips it, so listed sounds stay silent
        /// until re-enabled.
        /// </summary>
        private void SetEnabled(bool value)
        {
            foreach (var audioSource in _audioSources)
            {
                audioSource.enabled = value;
            }
        }

        private void OnDestroy()
        {
            Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _subscriptions);
        }
    }
}
