/*
 * Starts a fade-in or fade-out on every SoundFader in _soundFaders when EVENT_FADE_IN_ALL or
 * EVENT_FADE_OUT_ALL is published on the main command stream. The subscriptions exist only while
 * the component is enabled.
 */
namespace GamePlay.Audio
{
    using Assets.Scripts.Common;
    using UnityEngine;

    public class SoundFadersController : MonoBehaviour
    {
        public const string EVENT_FADE_IN_ALL = "SoundFadersController.FadeInAll";
        public const string EVENT_FADE_OUT_ALL = "SoundFadersController.FadeOutAll";

        [SerializeField]
        private SoundFader[] _soundFaders;
        private Yarx.CompositeDisposable _subscriptions;

        private void OnEnable()
        {
            // Without a faders array no subscription is made, so both events are ignored.
            if (_soundFaders == null)
            {
                return;
            }

            _subscriptions = new Yarx.CompositeDisposable
            {
                CommandsStreams.Main.Subscribe(EVENT_FADE_IN_ALL, OnFadeInAll),
                CommandsStreams.Main.Subscribe(EVENT_FADE_OUT_ALL, OnFadeOutAll)
            };
        }

        private void OnDisable()
        {
            Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _subscriptions);
        }

        /// <summary>
        /// Faders start in array order, and each restarts its own curve.
        /// </summary>
        private void OnFadeInAll()
        {
            for (int i = 0, lenI = _soundFaders.Length; i < lenI; i++)
            {
                var soundFader = _soundFaders[i];
                soundFader.StartFadeIn();
            }
        }

        private void OnFadeOutAll()
        {
            for (int i = 0, lenI = _soundFaders.Length; i < lenI; i++)
            {
                var soundFader = _soundFaders[i];
                soundFader.StartFadeOut();
            }
        }
    }
}
