/*
 * Close button driven through named command-stream events: other code can toggle it, query its
 * active state, swap its click action or trigger a click. Visibility depends on both an external
 * active flag and the current top screen, and is recomputed when either changes. The click action
 * defaults to navigating back. That default is restored whenever a null callback is set or the
 * object is deserialized.
 */
using System;
using System.Collections.Generic;
using CompositeDisposable = Yarx.CompositeDisposable;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;

namespace UI
{
    public class CloseButton : MonoBehaviour, ISerializationCallbackReceiver
    {
        public const string EVENT_GET_ACTIVE_STATE = "CloseButton.EventGetActiveState";
        public const string EVENT_SET_ACTIVE = "CloseButton.EventSetActive";
        public const string EVENT_SET_CLOSE_CALLBACK = "CloseButton.SetCloseCallback";
        public const string EVENT_CLOSE = "CloseButton.EventClose";

        [SerializeField] private List<ScreenType> _hideOnScreens;

        private CompositeDisposable _subscriptions;
        private IDisposable _fadeSubscription;

        [SerializeField] private UnityEvent _closeCallback;
        
        public void OnBeforeSerialize()
        {
        }

        /// <summary>
        /// Runs after each deserialization and drops runtime listeners, so the default back action
        /// is the only listener added by code.
        /// </summary>
        public void OnAfterDeserialize()
        {
            if (_closeCallback == null)
                _closeCallback = new UnityEvent();

            _closeCallback.RemoveAllListeners();
            _closeCallback.AddListener(OnDefaultBackClick);
        }

        private bool _isActive = true;

        private void Awake()
        {
            // These are created in Awake and disposed only in OnDestroy, so the events still
            // arrive while the object is inactive, which lets them reactivate it.
            _subscriptions = new CompositeDisposable
                {
                    CommandsStreams.Main.Subscribe<bool>(EVENT_SET_ACTIVE, OnEventSetActive),
                    CommandsStreams.Main.Subscribe<Action<bool>>(EVENT_GET_ACTIVE_STATE, OnEventGetActiveState),
                    CommandsStreams.Main.Subscribe<Action>(EVENT_SET_CLOSE_CALLBACK, SetCustomCallbackOnClick),
                    CommandsStreams.Main.Subscribe<ScreenType>("UIManager.EventTopScreenChanged", UpdateVisibility),
                    CommandsStreams.Main.Subscribe(EVENT_CLOSE, OnClick)
                };
        }

        private void OnEnable()
        {
            // Fade handling is tied to enable and disable, so a hidden button ignores fade events.
            _fadeSubscription = CommandsStreams.Main.Subscribe<bool>("TransitionView.FadeInterfaces", OnFadeInterface);
        }

        private void OnFadeInterface(bool fade)
        {
            var animator = GetComponent<Animator>();
            if (animator != null)
                animator.SetBool("isHideButton", fade);
        }

        private void OnEventGetActiveState(Action<bool> returnActiveState)
        {
            returnActiveState(gameObject.activeInHierarchy);
        }

        private void SetCustomCallbackOnClick(Action callback)
        {
            _closeCallback.RemoveAllListeners();
            _closeCallback.AddListener(callback == null ? OnDefaultBackClick : new UnityAction(callback.Invoke));
        }

        private void OnEventSetActive(bool active)
        {
            _isActive = active;

            UpdateVisibility(UIManager.GetTopScreen());
        }

        private void UpdateVisibility(ScreenType topScreen)
        {
            // Example: with _isActive true and the top screen listed in _hideOnScreens, the button
            // hides; opening a screen not in the list shows it again.
            gameObject.SetActive(_isActive && !_hideOnScreens.Contains(topScreen));
        }

        private void OnDisable()
        {
            Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _fadeSubscription);
        }

        private void OnDestroy()
        {
            Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _subscriptions);
        }

        [UsedImplicitly]
        public void OnClick()
        {
            _closeCallback.Invoke();
        }

        private void OnDefaultBackClick()
        {
            CommandsStreams.Main.OnNext("UIManager.back");
        }
    }
}
