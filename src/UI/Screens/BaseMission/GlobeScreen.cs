/*
 * Hosts the globe on a RawImage screen and links it to the globe controller over the shared
 * command stream. Enabling announces the globe as visible and subscribes to top-screen changes,
 * target-color updates, and the back and actual-button commands. Disabling turns touch off, drops
 * those subscriptions and announces the globe as hidden. InitWithContext hands the RawImage and a
 * starting point id to the controller. The back path returns to the base scene before hiding the
 * globe.
 */
using System;
using Assets.Scripts.Common;
using Common.Scheduler;
using ServerSide;
using UI;
using UI.Screens;
using UnityEngine;
using UnityEngine.UI;
using Yarx;

namespace UI.Screens.BaseMission
{
    [RequireComponent(typeof(RawImage))]
    [UiScreen(Type = ScreenType.GlobeScreen)]
    public class GlobeScreen : MonoBehaviour, IInitWithContext
    {

        public const string EVENT_CHANGE_TOUCH_STATE = "GlobeScreen.touchState";
        public const string EVENT_BACK_TO_BASE = "GlobeScreen.backToBase";
        public const string EVENT_SWITCH_ACTUAL_BUTTON = "GlobeScreen.switchActualButton";

        [SerializeField]
        private GameObject _closeButton;
        private CompositeDisposable _subscriptions;

        [SerializeField]
        private CanvasGroup _actualButtonCG;

        private Animator _animator;
        /// <summary>
        /// Holds the last GlobeState value seen; -1 is the no-value sentinel that focus changes are
        /// compared against.
        /// </summary>
        private int _prevValue = -1;

        public void OnEnable()
        {
            // Cached on the first enable. InitWithContext uses it without a check, so OnEnable
            // must have run first.
            _animator = _animator ?? (_animator = GetComponent<Animator>());

            CommandsStreams.Main.OnNext("GlobeUIController.globeVisible", true);
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<ScreenType>("UIManager.EventTopScreenChanged", UpdateCloseButton),
                CommandsStreams.Main.Subscribe<int>("GlobeUIController.EventUpdateTargetColor", OnEventUpdateTargetColor),
                CommandsStreams.Main.Subscribe(EVENT_BACK_TO_BASE, OnBack),
                CommandsStreams.Main.Subscribe<bool>(EVENT_SWITCH_ACTUAL_BUTTON, SwitchActualButton)
            };
        }

        private void OnEventUpdateTargetColor(int value)
        {
            if(_animator == null)
                return;

            // A -1 value leaves GlobeState as it was and only affects focus.
            if (value != -1)
            {
                _animator.SetInteger("GlobeState", value);
            }

            // Focus triggers fire only when the value crosses -1. Previous -1 then 2 sets
            // GlobeState to 2 and fires OnFocus; then 3 only sets GlobeState; then -1 fires
            // OffFocus. The opposite trigger is reset so that a queued one cannot play afterwards.
            if (_prevValue != -1 && value == -1)
            {
                _animator.ResetTrigger("OnFocus");
                _animator.SetTrigger("OffFocus");
            }
            else if (_prevValue == -1 && value != -1)
            {
                _animator.ResetTrigger("OffFocus");
                _animator.SetTrigger("OnFocus");
            }

            _prevValue = value;
        }

        public void OnDisable()
        {
            // Touch is reported off so listeners are not left in a touching state when the screen
            // goes away.
            OnTouch(false);
            Utils.DisposeAndSetNull(ref _subscriptions);
            CommandsStreams.Main.OnNext("GlobeUIController.globeVisible", false);
        }

        public void InitWithContext(object context)
        {
            int initialPointId = GetInitialPointId(context);
            var rawImage = GetComponent<RawImage>();
            CommandsStreams.Main.OnNext("GlobeUIController.eventSetRawImage", rawImage);
            CommandsStreams.Main.OnNext("GlobeUIController.globeShow", initialPointId);
            _animator.SetTrigger("OnFocus");
        }

        private static int GetInitialPointId(object context)
        {
            int pointId = -1;
            // The context's point id is the fallback, and it stays -1 when the context does not
            // set it.
            context.GetFromContext(ref pointId);
            GlobePoint selectedPoint = null;
            // The query passes a callback. When a handler answers before OnNext returns, the
            // controller's selected point wins over the context id.
            CommandsStreams.Main.OnNext("GlobeUIController.getSelectGlobePoint",
                new Action<GlobePoint>(point => selectedPoint = point));
            return selectedPoint != null ? selectedPoint.Data.Id : pointId;
        }

        public void OnBack()
        {
            CommandsStreams.Main.OnNext("UIManager.EventGoToScreenWithType", ScreenType.GlobeScreen);
            // The globe screen is made the target first; then the base center scene loads and
            // HideGlobe runs as its callback.
            CommandsStreams.Main.OnNext("BottomConroller.LoadSceneWithCallback", BottomConroller.BaseSceneType.Center, new Action(HideGlobe));
        }

        private void HideGlobe()
        {
            // Hiding the globe and refreshing the story map wait one frame past the load callback.
            IScheduledAction action =
                ScheduledActionFactory.CreateNextFrameAction(() =>
                {
                    CommandsStreams.Main.OnNext("GlobeUIController.globeHide");
                    CommandsStreams.Main.OnNext("StoryController.EventRefreshInterfaceMap");
                });
            CommandsStreams.Main.OnNext("SchedulerBehaviour.ScheduleAction", action);
        }

        public void OnTouch(bool value)
        {
            CommandsStreams.Main.OnNext(EVENT_CHANGE_TOUCH_STATE, value);
        }

        private void UpdateCloseButton(ScreenType screenType)
        {
            // The close button hides while any of these screens is on top, and shows for any other
            // top screen.
            bool closeButtonSupportedState =
                screenType != ScreenType.DronesInfo &&
                screenType != ScreenType.EnemiesInformation &&
                screenType != ScreenType.Loader &&
                screenType != ScreenType.PopupScreen &&
                screenType != ScreenType.LostConnection;
            _closeButton.SetActive(closeButtonSupportedState);
        }

        public void SwitchActualButton(bool enable)
        {
            // Only the alpha changes; the group's interactivity is left as it is.
            _actualButtonCG.alpha = enable ? 1 : 0;
        }
    }
}
