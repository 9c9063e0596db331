/*
 * Drives the loading splash screen. Awake loads tips and caches the CanvasGroup, InitWithContext
 * resets the screen from the context it is opened with, and OnEnable/OnDisable hold event
 * subscriptions while it is active. A mecanim event from its own animator runs the supplied load
 * command. A blend-out event fades the CanvasGroup and then asks the UI manager to close the
 * screen.
 */
using UI.Screens.BaseMission;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using JetBrains.Annotations;
using Yarx;
using ServerData;

namespace UI.Screens.SplashScreen
{
    [UiScreen(Type = ScreenType.SplashScreen)]
    public class SplashScreen : MonoBehaviour, IInitWithContext
    {
        public class OnLoadCommand
        {
            public OnLoadCommand([NotNull] Action command)
            {
                Command = command;
            }

            [NotNull]
            public Action Command { get; private set; }
        }

        #region Constants
        public const string EVENT_BLEND_OUT = "SplashScreen.blendOut";
        public const string EVENT_SET_BLACK_BACKGROUND = "SplashScreen.EventSetBlackBackground";
        #endregion

        #region Inspector variables
        [SerializeField] private float _fadeOutTime = 1.0f;

        [SerializeField] private GameObject _progressRoot;
        [SerializeField] private RectTransform _progressBar;
        [SerializeField] private Text _tipLabel;
        [SerializeField] private ProgressModelView _downloadingProgress;
        [SerializeField] private GameObject _background;
        #endregion

        #region Private variables
        private List<string> _tips = new List<string>();
        private CompositeDisposable _subscriptions;
        private OnLoadCommand _onAnimationFinished;
        private bool _isLoaded;
        [CanBeNull]
        private CanvasGroup _canvasGroup;
        #endregion

        #region MonoBehaviour
        private void Awake()
        {
            LoadTips();
            _canvasGroup = GetComponent<CanvasGroup>();
        }

        public void InitWithContext(object context)
        {
            // Restores full opacity, which an earlier blend-out left near zero.
            _canvasGroup.alpha = 1;
            _onAnimationFinished = context.GetFromContext<OnLoadCommand>();

            _isLoaded = false;
            context.GetFromContext(ref _isLoaded);
            SetLoadStatus(_isLoaded);

            _progressRoot.SetActive(false);
            _downloadingProgress.gameObject.SetActive(false);
            // A random tip is shown only when the tips template supplied at least one entry;
            // otherwise the label is hidden.
            bool isTipVisible = _tips.Count > 0;
            _tipLabel.gameObject.SetActive(isTipVisible);
            if (isTipVisible)
            {
                _tipLabel.text = _tips.GetRandom();
            }
            int toTipsCount = 0;
            context.GetFromContext(ref toTipsCount);
        }

        private void OnEnable()
        {
            // Applied here as well as in InitWithContext, so the Animator gets the current flag
            // whichever of the two runs last.
            SetLoadStatus(_isLoaded);
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<string, GameObject>("MecanimEventBroadcaster.MecanimEvent", OnMecanimEvent),
                CommandsStreams.Main.Subscribe<ScreenType>("UIManager.screenOpened", OnScreenOpened),
                CommandsStreams.Main.Subscribe(EVENT_BLEND_OUT, OnBlendOut),
                CommandsStreams.Main.Subscribe<bool>(EVENT_SET_BLACK_BACKGROUND, OnEventSetBlackBackground)
            };
            // The black background starts hidden on each enable and is shown only through
            // EVENT_SET_BLACK_BACKGROUND.
            _background.SetActive(false);
        }

        private void OnEventSetBlackBackground(bool value)
        {
            _background.SetActive(value);
        }

        private void OnScreenOpened(ScreenType screen)
        {
            Debug.LogWarning("<color=yellow><b>Try to remove this hack on unity 2017+.</b></color>");
            // Runs for every screen-opened event, whichever screen it was.
            GetComponent<Canvas>().enabled = false;
            GetComponent<Canvas>().enabled = true;
        }

        private void OnDisable()
        {
            _subscriptions.Dispose();
        }
        #endregion

        private void LoadTips()
        {
            // Each template entry must be a dictionary whose "text" value becomes one tip. A null
            // template leaves the list empty.
            var textsDictionary = BuiltinStorage.LoadTemplate("tips");
            if (textsDictionary == null)
            {
                return;
            }
            foreach (KeyValuePair<string, object> kvpText in textsDictionary)
            {
                var textsJson = JsonUtils.JsonGetDict(kvpText.Value);
                string text = JsonUtils.JsonGetString("text", textsJson);

                _tips.Add(text);
            }
        }

        private void OnMecanimEvent(string mecanimEvent, GameObject sender)
        {
            // The broadcaster passes events from any animator, so only this object's own events
            // count.
            if (sender != gameObject)
            {
                return;
            }
            if (mecanimEvent == "SplashScreenReady")
            {
                if (_onAnimationFinished != null)
                {
                    _onAnimationFinished.Command();
                }
                SetLoadStatus(false);
            }
        }

        private void OnBlendOut()
        {
            StartCoroutine(BlendOut());
        }

        private IEnumerator BlendOut()
        {
            // Alpha falls from 1 toward 0 over _fadeOutTime seconds of unscaled time, so the fade
            // runs even when timeScale is 0. With 1 s and 0.25 s frames it is set to 1, 0.75, 0.5
            // and 0.25, then the screen closes. A _fadeOutTime of 0 skips the loop and closes at
            // once.
            float timer = _fadeOutTime;
            while (timer > 0)
            {
                yield return null;
                _canvasGroup.alpha = timer / _fadeOutTime;
                timer -= Time.unscaledDeltaTime;

            }
            CommandsStreams.Main.OnNext("UIManager.closeScreen", ScreenType.SplashScreen);
        }

        private void SetLoadStatus(bool value)
        {
            // The Animator is optional; without one the load status is not applied.
            var animator = GetComponent<Animator>();
            if (animator!=null)
                animator.SetBool("NoAnimation", value);
        }
    }
}
