/*
 * A play/pause button for a letter's audio clip, driven by a three-state value that is mirrored
 * into an animator integer. Initialize records the clip URL and then does one of three things. It
 * starts loading, or it defers loading to OnEnable when the object is inactive, or, if the source
 * is already playing, it only picks the button state. Loading runs in a coroutine through a single
 * WWW loader. The loader's URL tells whether the loaded clip still matches the current URL, and
 * Play and Update reload when it does not.
 */
using System.Collections;
using Assets.Scripts.Common;
using JetBrains.Annotations;
using UI.Screens.Mine.Drones;
using UnityEngine;
using UnityEngine.Networking;

namespace UI.Screens.Mail {
    public class AudioButton : MonoBehaviour {
        private enum State {
            Loading = 0,
            PlayButton = 1,
            PauseButton = 2,
        }

        private const string ANIMATOR_STATE_INT = "AudioState";

        [SerializeField]
        private Animator _animator;
        [SerializeField]
        private AudioSource _audioSource;

        private bool _isLoaded;
        private State _state;
        private WWW _audioLoader;
        private bool _startLoadOnEnable;
        private string _audioClipUrl;

        public void Initialize(string messageId, string audioClipUrl) {
            // An audio source on another object is unparented, so it no longer follows this
            // hierarchy's transform or active state.
            if (_audioSource.gameObject != gameObject) {
                _audioSource.transform.parent = null;
            }
            var statistic = _audioSource.GetComponent<AudioMessageStatistic>();
            // The statistic component is added and initialized only the first time; a later call
            // with another message id leaves the existing component unchanged.
            if (statistic == null) {
                statistic = _audioSource.gameObject.AddComponent<AudioMessageStatistic>();
                statistic.Initialize(messageId);
            }
            
            _audioClipUrl = audioClipUrl;
            if (_audioSource.isPlaying) {
                // A playing clip loaded from a different URL belongs to an earlier letter, so the
                // button offers Play; a clip from the same URL offers Pause.
                SetState(IsAnotherUrl() ? State.PlayButton : State.PauseButton);
            } else if (isActiveAndEnabled) {
                StartCoroutine(StartOrContinueLoadAudio(audioClipUrl));
            } else {
                _startLoadOnEnable = true;
            }
        }

        private void OnEnable() {
            // A load cut short by deactivation is started again as well.
            if (_startLoadOnEnable || (_state == State.Loading && _audioLoader != null)) {
                StartCoroutine(StartOrContinueLoadAudio(_audioClipUrl));
                _startLoadOnEnable = false;
            }
        }

        private void OnDestroy() {
            Utils.DisposeAndSetNull(ref _audioLoader);
        }

        private void SetState(State newState) {
            _state = newState;
            _animator.SetInteger(ANIMATOR_STATE_INT, (int) newState);
        }

        [UsedImplicitly]
        public void Play() {
            if (_state == State.Loading) {
                return;
            }

            if (_state == State.PlayButton) {
                // If the URL changed since the last load, a new load starts with autoplay and
                // replaces the old clip instead of playing it.
                if (TryReload(true)) {
                    return;
                }
                _audioSource.Play();
                SetState(State.PauseButton);
            } else {
                _audioSource.Pause();
                SetState(State.PlayButton);
                TryReload();
            }
        }

        private void Update() {
            // Playback ended on its own, so the clip is rewound and the button returns to the Play
            // state.
            if (_state == State.PauseButton && !_audioSource.isPlaying) {
                _audioSource.time = 0;
                SetState(State.PlayButton);
                TryReload();
            }
        }

        private bool TryReload(bool autoplay = false) {
            if (IsAnotherUrl()) {
                StartCoroutine(StartOrContinueLoadAudio(_audioClipUrl, autoplay));
                return true;
            }
            return false;
        }

        private bool IsAnotherUrl() {
            return _audioLoader != null && _audioLoader.url != _audioClipUrl;
        }

        private IEnumerator StartOrContinueLoadAudio(string audioClipUrl, bool autoplay = false) {
            SetState(State.Loading);
            var audioLoader = GetLoader(audioClipUrl);
            if (!audioLoader.isDone) {
                yield return audioLoader;    
            }
            // Decodes the finished download as a non-3D, non-streamed WAV clip.
            _audioSource.clip = audioLoader.GetAudioClip(false, false, AudioType.WAV);

            if (autoplay) {
                _audioSource.Play();
                SetState(State.PauseButton);
            } else {
                SetState(State.PlayButton);
            }
        }

        private WWW GetLoader(string url) {
            // Only one loader exists at a time; the previous one is disposed, and the new loader's
            // URL is what IsAnotherUrl compares against.
            Utils.DisposeAndSetNull(ref _audioLoader);
            return _audioLoader = new WWW(url);
        }
    }
}
