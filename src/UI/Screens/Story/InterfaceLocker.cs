/*
 * Shows or hides a piece of interface depending on whether the user has unlocked its item, whether
 * tutorial skipping is on, or whether Show forced it visible. Visibility goes through an Animator
 * or LegacyAnimator bool when _animatorProperty is set, and otherwise through activating the
 * GameObject. Each locker answers a command-stream query from Awake until it is destroyed, which
 * lets GetAllInterfaceLockers collect the live instances. Unlock state is read from the user info
 * in Awake and again on each UpdateView, including one scheduled one game-time delta after each
 * enable.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using Common;
using Common.LegacyAnimator;
using Common.Scheduler;
using ServerSide;
using Tools;
using UnityEngine;

namespace UI.Screens.Story
{
    public class InterfaceLocker : MonoBehaviour
    {
        public const string EVENT_GET_INTERFACE_LOCKER = "InterfaceLocker.EventGetInterfaceLocker";
        public const string EVENT_TRY_TO_CHANGE_LOCKER_STATE = "InterfaceLocker.EventTryToChangeLockerState";
        public const string PREFFIX = "unlock_";
        /// <summary>
        /// Legacy string name, used only when _unlockableItem is None. Enum.Parse throws if the
        /// string names no member.
        /// </summary>
        [SerializeField, Obsolete, ReadOnly]
        private string _identifier;
        [SerializeField]
        private InterfaceLockersState.UnlockableItems _unlockableItem;
        private Animator _animator;
        private LegacyAnimator _legacyAnimator;

        [SerializeField]
        private string _animatorProperty = "isUnlocked";
        [SerializeField]
        private bool _canToggleVisibility = true;

        private bool _isUnlocked;
        private Yarx.CompositeDisposable _subscriptions;
        /// <summary>
        /// Set by Show and cleared by Hide; it keeps a locked item visible.
        /// </summary>
        private bool _forceVisible;
        private IScheduledAction _scheduledAction;

        public InterfaceLockersState.UnlockableItems Item {
            get { return _unlockableItem; }
        }

        public bool IsUnlocked
        {
            // Tutorial skipping counts every item as unlocked, whatever the stored state.
            get { return _isUnlocked || ConsoleManager.IsTutorialSkiped; }
        }

        public bool IsVisible
        {
            get { return IsUnlocked || _forceVisible; }
        }

        private void Awake()
        {
            // This must run before the unlock state is read, because that read uses Item.
            InitializeItemId();

            _subscriptions = new Yarx.CompositeDisposable();
            _subscriptions.Add(CommandsStreams.Main.Subscribe<Action<InterfaceLocker>>(EVENT_GET_INTERFACE_LOCKER, OnGetInterfaceLocker));

            _isUnlocked = UserInfo.GetUserInfo().InteraceLockerState.IsItemUnlocked(Item);
        }

        private void InitializeItemId()
        {
            if (_unlockableItem == InterfaceLockersState.UnlockableItems.None)
            {
                _unlockableItem = (InterfaceLockersState.UnlockableItems)Enum.Parse(typeof(InterfaceLockersState.UnlockableItems), _identifier);
            }
        }

        private void OnGetInterfaceLocker(Action<InterfaceLocker> callback)
        {
            callback(this);
        }

        /// <summary>
        /// Broadcasts a callback and returns the lockers that answered it by the time OnNext
        /// returned. Disabled lockers answer too, since the subscription is not tied to enable.
        /// </summary>
        public static List<InterfaceLocker> GetAllInterfaceLockers()
        {
            var result = new List<InterfaceLocker>();

            CommandsStreams.Main.OnNext<Action<InterfaceLocker>>(EVENT_GET_INTERFACE_LOCKER, (locker) =>
            {
                result.Add(locker);
            });

            return result;
        }

        private void OnDestroy()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
            Utils.DisposeAndSetNull(ref _scheduledAction);
        }

        private void Start()
        {
            if (_animatorProperty.IsNonEmpty())
            {
                // Starts in the hidden animator state; UpdateView then sets the real state, so an
                // unlocked item animates from hidden to shown.
                SetAnimatorProperty(false);
            }

            UpdateView();
        }

        private void OnEnable()
        {
            if (_animatorProperty.IsNonEmpty())
            {
                SetAnimatorProperty(false);
                CommandsStreams.Main.OnNext("FeaturesNotificationsController.EventStateUpdate");
            }

            // The refresh runs through the scheduler after a delay of one game-time delta, not
            // inside OnEnable.
            _scheduledAction = ScheduledActionFactory.CreateDelayedAction(UpdateView, ServerSide.Time.GameTime.DeltaTime);
            CommandsStreams.Main.OnNext("SchedulerBehaviour.ScheduleAction", _scheduledAction);
        }

        public void Show()
        {
            _forceVisible = true;
            // Show sets visibility directly without rereading the unlock state. Hide rereads it
            // through UpdateView, so a locked item hides but an unlocked one stays visible.
            SetVisible(_forceVisible);
        }

        public void Hide()
        {
            _forceVisible = false;
            UpdateView();
        }

        public void UpdateView()
        {
            _isUnlocked = UserInfo.GetUserInfo().InteraceLockerState.IsItemUnlocked(Item);
            SetVisible(IsUnlocked || _forceVisible);
        }

        public void SetVisible(bool visible)
        {
            if (_animatorProperty.IsNonEmpty())
            {
                SetAnimatorProperty(visible);
            }
            else
            {
                // On this path, showing false deactivates the whole GameObject.
                gameObject.SetActive(visible);
                if (_canToggleVisibility)
                {
                    gameObject.SetVisible(visible, true);
                }
            }
        }

        private Animator GetAnimator()
        {
            return _animator ?? (_animator = GetComponent<Animator>());
        }

        private LegacyAnimator GetLegacyAnimator()
        {
            return _legacyAnimator ?? (_legacyAnimator = GetComponent<LegacyAnimator>());
        }

        /// <summary>
        /// The Animator is preferred, with LegacyAnimator as a fallback. If neither exists, nothing
        /// changes.
        /// </summary>
        private void SetAnimatorProperty(bool value)
        {
            var animator = GetAnimator();

            if (animator != null)
            {
                animator.SetBool(_animatorProperty, value);
            }
            else
            {
                var legacyAnimator = GetLegacyAnimator();
                if (legacyAnimator != null)
                {
                    legacyAnimator.SetBool(_animatorProperty, value);
                }
            }
        }
    }
}
