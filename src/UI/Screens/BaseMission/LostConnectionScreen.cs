/*
 * Shows a lost-connection screen whose reconnect button stays locked during a countdown. While the
 * screen is enabled, it listens on the main command stream for
 * "ConnectionScreensController.ConnectionLost". Each such command, like a direct InitWithContext
 * call, resets the animator and restarts the timer. Update counts the timer down with game time,
 * writes the remaining seconds into the label, and unlocks the button when time runs out.
 * OnConnect locks the button again and starts a reconnect.
 */
using Assets.Scripts.Common;
using JetBrains.Annotations;
using ServerSide;
using ServerSide.Time;
using UnityEngine;
using UnityEngine.UI;
using Yarx;

namespace UI.Screens.BaseMission {
    [UiScreen(Type = ScreenType.LostConnection)]
    public class LostConnectionScreen : MonoBehaviour, IInitWithContext {
        [SerializeField]
        private Text _timerPhraseLabel;
        [SerializeField]
        private float _delay;

        private Animator _animator;
        private string _timerPhrase;
        private float _timer;
        
        private Animator Animator {
            get { return _animator ?? (_animator = GetComponent<Animator>()); }
        }
        
        private CompositeDisposable _subscriptions;

        public void OnEnable() {
            _subscriptions = new CompositeDisposable {
                CommandsStreams.Main.Subscribe("ConnectionScreensController.ConnectionLost", OnLostConnection)
            };
        }

        private void OnLostConnection() {
            InitWithContext(new object());
        }

        private void OnDisable() {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        private void Awake() {
            // Keeps the label's designer text as a format template, because Update overwrites the
            // label on each counting frame.
            _timerPhrase = _timerPhraseLabel.text;
            Animator.SetTrigger("NotLoaded");
        }

        public void InitWithContext(object context) {
            Animator.SetTrigger("NotLoaded");
            StartTimer();
        }

        private void Update() {
            if (_timer > 0f) {
                _timer -= GameTime.DeltaTime;
                if (_timer > 0f) {
                    // Rounds up so the label never shows zero while time remains: 2.3 s left shows
                    // 3, and 0.4 s shows 1.
                    var timeLeft = (int) _timer + 1;
                    _timerPhraseLabel.text = _timerPhrase.F(timeLeft);
                } else {
                    // After this, _timer is zero or below, so later frames skip the whole block
                    // until StartTimer sets it again.
                    EnableButton(true);
                }
            }
        }

        private void StartTimer() {
            _timer = _delay;
            EnableButton(false);
        }

        private void EnableButton(bool enable) {
            Animator.SetBool("isLocked", !enable);
        }

        [UsedImplicitly]
        public void OnConnect() {
            EnableButton(false);

            var authServerBehaviour = AuthServer.Get();
            if (authServerBehaviour != null) {
                authServerBehaviour.ReconnectWithSplashScreen();
            } else {
                CommandsStreams.Main.OnNext("AuthServerBehaviour.retryInit");
            }
        }
        
        [UsedImplicitly]
        public void OnExit() {
            Application.Quit();
        }
    }
}
