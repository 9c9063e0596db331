/*
 * Plays an intro movie, then shows titles, then hands control back through callbacks taken from
 * the context. InitWithContext must run first: it resets the animator, subscribes to the
 * splash-close and skip events, and prepares the player stopped and hidden. The player is shown
 * paused at its first frame, and PlayVideo starts it. The movie ending, a finished touch-and-hold
 * animation or a skip event all lead to ShowTitles, which runs once. That starts a realtime titles
 * timer and a volume fade. When the timer ends, the finish callback runs, and
 * OnIntroReadyForRemoving later sends the watch-time statistics.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Common;
using JetBrains.Annotations;
using Yarx;
using ServerSide.Commands;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UI.Screens
{
    [UiScreen(Type = ScreenType.IntroMovie)]
    [UiScreen(Type = ScreenType.HQMovie)]
    public class IntroMovieScreen : MonoBehaviour, IInitWithContext, IPointerDownHandler, IPointerUpHandler
    {
        /// <summary>
        /// The three callbacks share one signature but have separate delegate types, so
        /// GetFromContext&lt;T&gt; can pull each one out by its own type.
        /// </summary>
        public delegate void OnFinishCallback();

        public delegate void OnReadyCallback();

        public delegate void OnReadyForCloseCallback();

        public const string EVENT_SKIP = "IntroMovieScreen.skip";

        [SerializeField] private float _titlesDuration;
        [SerializeField] private float _soundFadeOutDuration = 1.7f;

        [Header("Animation trigger names")] [SerializeField]
        private string _onTouchStart = "StartAnimation";

        [SerializeField] private string _onMovieFinished = "ShowText";
        [SerializeField] private string _onTouchFinished = "ResetSkip";
        [SerializeField] private string _onTitlesFinished = "Go2Scene";

        private Animator _animator;
        private MediaPlayerCtrl _player;
        private CompositeDisposable _subscriptions;

        private bool _titlesStarted;
        private OnFinishCallback _onFinish;
        private OnReadyForCloseCallback _onReadyForClose;
        private OnReadyCallback _onReady;
        private string _code;
        private bool _skipped;
        private float _time;
        private readonly List<int> _pointers = new List<int>();

        /// <summary>
        /// Disposing on destroy ends the command-stream subscriptions so they don't call into a
        /// destroyed component.
        /// </summary>
        private void OnDestroy()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        private void OnDisable()
        {
            // Clearing OnEnd before stopping keeps a disabled screen from reacting to the movie
            // ending.
            if (_player == null) return;
            _player.OnEnd = null;
            _player.Stop();
        }

        public void InitWithContext(object context)
        {
            _animator = _animator ?? GetComponent<Animator>();
            _animator.Rebind();

            _subscriptions = new CompositeDisposable();
            _subscriptions.Add(CommandsStreams.Main.Subscribe<ScreenType>("UIManager.closeScreen",
                OnCloseScreen));
            _subscriptions.Add(CommandsStreams.Main.Subscribe(EVENT_SKIP, OnSkip));

            _onFinish = Utils.GetFromContext<OnFinishCallback>(context);
            _onReadyForClose = Utils.GetFromContext<OnReadyForCloseCallback>(context);
            _onReady = Utils.GetFromContext<OnReadyCallback>(context);
            // The string in the context is the movie code that OnIntroReadyForRemoving sends along
            // with the statistics.
            _code = Utils.GetFromContext<string>(context);

            _player = _player ?? GetComponentInChildren<MediaPlayerCtrl>(true);
            _player.Stop();
            _player.OnEnd = OnMovieFinished;
            _player.OnVideoFirstFrameReady = OnVideoFirstFrameReady;

            // The player stays hidden until OnVideoFirstFrameReady, so nothing shows before a real
            // frame is available.
            _player.gameObject.SetVisible(false);

            if (_onReady != null)
            {
                _onReady();
            }

            // These reset per run because the same component is reused for every screen that opens
            // it.
            _titlesStarted = false;

            _time = 0;

            _skipped = false;
            _pointers.Clear();
        }

        private void OnVideoFirstFrameReady()
        {
            Debug.Log($"OnVideoFirstFrameReady");
            _player.Pause();
            _player.gameObject.SetVisible(true);
        }

        private void OnCloseScreen(ScreenType screenType)
        {
            if (screenType == ScreenType.SplashScreen)
            {
                Debug.Log($"OnCloseScreen");
                // After the splash screen closes, the subscriptions are disposed, so later skip
                // and close events are ignored until the next InitWithContext.
                Utils.DisposeAndSetNull(ref _subscriptions);
                _animator.SetTrigger("ShowTitles");
                _player.Pause();
            }
        }

        private void OnSkip()
        {
            Debug.Log($"OnSkip");
            // Once titles have started, a skip changes nothing. Otherwise it goes straight to
            // titles and is recorded as skipped through OnTouchAnimationFinished.
            if (_titlesStarted) return;
            _animator.SetTrigger("ShowTitles");
            _player.Pause();
            OnTouchAnimationFinished();
        }

        [UsedImplicitly]
        public void PlayVideo()
        {
            Debug.Log("PlayVideo");
            _player.SafePlay();
        }

        private void OnPointerDown()
        {
            if (_titlesStarted) return;
            _animator.ResetTrigger(_onTouchFinished);
            _animator.SetTrigger(_onTouchStart);
        }

        private void OnPointerUp()
        {
            if (_titlesStarted) return;
            _animator.ResetTrigger(_onTouchStart);
            _animator.SetTrigger(_onTouchFinished);
        }

        private void Update()
        {
            // This uses scaled frame time accumulated since InitWithContext reset it, and it is
            // reported as the watch time.
            _time += Time.deltaTime;
        }

        private void OnMovieFinished()
        {
            Debug.Log("OnMovieFinished");
            _animator.SetTrigger(_onMovieFinished);
            ShowTitles();
        }

        [UsedImplicitly]
        public void OnTouchAnimationFinished()
        {
            Debug.Log("OnTouchAnimationFinished");
            _skipped = true;
            ShowTitles();
        }

        private void ShowTitles()
        {
            // This guard makes ShowTitles run only once per init, even when the movie end, a touch
            // and a skip all arrive.
            if (_titlesStarted) return;
            _titlesStarted = true;

            StartCoroutine(StartTitlesTimer());
            StartCoroutine(StartSoundFadeOut());
        }

        private IEnumerator StartSoundFadeOut()
        {
            var duration = _soundFadeOutDuration;

            // Volume is the remaining time over the total. With 1.7 s it starts at 1.0 and is 0.5
            // after 0.85 s. The Epsilon floor avoids dividing by zero: a zero duration sets volume
            // 0 once and stops.
            while (duration >= 0)
            {
                _player.SetVolume(duration / Mathf.Max(_soundFadeOutDuration, Mathf.Epsilon));
                duration -= Time.deltaTime;
                yield return null;
            }
        }

        private IEnumerator StartTitlesTimer()
        {
            // Realtime seconds are used, so the titles timer ignores Time.timeScale.
            yield return new WaitForSecondsRealtime(_titlesDuration);
            HideTitlesAndStartFight();
        }

        private void HideTitlesAndStartFight()
        {
            if (_onFinish != null)
            {
                _onFinish();
            }

            _animator.SetTrigger(_onTitlesFinished);
        }

        [UsedImplicitly]
        public void OnIntroReadyForRemoving()
        {
            if (_onReadyForClose != null)
            {
                _onReadyForClose();
            }

            CommandsStreams.Main.OnNext<GameCommandBase>("AuthServerBehaviour.sendCommand",
                MovieStatCommand.CreateEnd(_code, _time, _skipped));
        }
        
        public void OnPointerDown(PointerEventData eventData)
        {
            // Pointer ids are tracked so the touch animation resets only when the last finger
            // lifts. For example, with two fingers down, lifting one leaves it running.
            if (!_pointers.Contains(eventData.pointerId))
                _pointers.Add(eventData.pointerId);
            OnPointerDown();
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            _pointers.Remove(eventData.pointerId);
            if (_pointers.Count > 0) return;
            OnPointerUp();
        }
    }
}
