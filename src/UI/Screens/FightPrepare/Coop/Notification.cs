/*
 * Displays a text notification for two registered screen types and closes itself when its
 * animation raises "HideNotification". Show opens it with the given text, and subscriptions to
 * animation events live only while the screen is enabled.
 */
using System;
using Assets.Scripts.Common;
using JetBrains.Annotations;
using UI.Screens;
using UI.Screens.BaseMission;
using UI.Screens.FightPrepare.Coop;
using UnityEngine;
using UnityEngine.UI;
using Yarx;

namespace UI.Screens.FightPrepare.Coop
{
    [UiScreen(Type = ScreenType.Notification)]
    [UiScreen(Type = ScreenType.BaseDefenceNotification)]
    public class Notification : MonoBehaviour, IInitWithContext
    {
        public enum NotificationScreenType
        {
            /// <summary>
            /// Show casts these values straight to ScreenType, so each one must equal the numeric
            /// value of the matching ScreenType member.
            /// </summary>
            Notification = 57,

            [UsedImplicitly]
            BaseDefenceNotification = 170
        }

        [SerializeField]
        private Animator _animator;

        [SerializeField]
        private Text _text;

        private CompositeDisposable _subscriptions;

        public static void Show(string text, NotificationScreenType notificationScreenType = NotificationScreenType.Notification)
        {
            UIManager.OpenScreen((ScreenType) notificationScreenType, Utils.WrapToContext(text), false);
        }

        private void OnEnable()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);

            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<string, GameObject>("MecanimEventBroadcaster.MecanimEvent", OnAnimationEvent)
            };
        }

        private void OnAnimationEvent(string eventName, GameObject fromGameObject)
        {
            // Other event names are ignored, and the source GameObject is not checked.
            if (eventName == "HideNotification")
            {
                CommandsStreams.Main.OnNext("UIManager.back");
            }
        }

        private void OnDisable()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        public void InitWithContext(object context)
        {
            // The show animation is triggered on every init. A null or empty text leaves the
            // previous text in place.
            GetComponent<Animator>().SetTrigger("ShowNotification");

            string ctx = context.GetFromContext<string>();
            if (!string.IsNullOrEmpty(ctx))
            {
                _text.text = ctx;
            }
        }
    }
}
