/*
 * One toggle row for a push notification type in the settings list. Initialize binds it to the
 * user's enabled-state value for that type and drives the animator's isOn flag from that value. A
 * click posts a ShowPushNotificationCommand with the opposite state to
 * AuthServerBehaviour.sendCommand. The row changes only when the state value itself changes.
 */
namespace UI.LocalNotifications
{
    using System;

    using Assets.Scripts.Common;

    using JetBrains.Annotations;

    using ServerSide;
    using ServerSide.Commands;

    using static UI.Screens.OkWindowPopup;

    using UnityEngine;
    using UnityEngine.UI;

    using Yarx;
    using Yarx.Subjects;

    public class NotificationItem : MonoBehaviour
    {
        public const string IS_ON_ANIMATOR_BOOL = "isOn";

        /* Variables */
        [SerializeField]
        private Text _notificationTitle;

        [SerializeField]
        private Animator _animator;

        private IDisposable _stateUpdateSubscription;
        private ServerData.PushNotifications _pushNotifications;

        private UnityBehavior<bool> _state;

        public void Initialize(ServerData.PushNotifications notification)
        {
            this._pushNotifications = notification;

            this._notificationTitle.text = notification.SettingsText;

            // Rebinding disposes the previous subscription, so a pooled row can be initialized
            // again for another notification.
            Utils.DisposeAndSetNull(ref this._stateUpdateSubscription);

            UserInfo userInfo = UserInfo.GetUserInfo();
            this._state = userInfo.UserNotificationSettings.IsPushNotificationEnabled(notification.Type);
            this._stateUpdateSubscription = this._state.Subscribe(this.UpdateAnimator);
        }

        private void OnDestroy()
        {
            Utils.DisposeAndSetNull(ref this._stateUpdateSubscription);
        }

        private void OnEnable()
        {
            if (this._state != null)
            {
                // Reapplies the current value so the animator matches the state once the object is
                // enabled again. Before Initialize there is no state to show.
                this.UpdateAnimator(this._state.CurrentValue);
            }
        }

        private void UpdateAnimator(bool state)
        {
            this._animator.SetBool(IS_ON_ANIMATOR_BOOL, state);
        }

        private static void SetPushNotificationState(ServerData.PushNotifications pushNotification, bool state)
        {
            // The notification type is sent as its enum name. Success needs no handling here, and
            // errors are logged.
            ShowPushNotificationCommand command = new ShowPushNotificationCommand(
                pushNotification.Type.ToString(),
                state)
            {
                OnSuccess = data =>
                {
                }, 
                OnError = Debug.LogError
            };

            CommandsStreams.Main.OnNext<GameCommandBase>("AuthServerBehaviour.sendCommand", command);
        }

        /* Unity API */
        [UsedImplicitly]
        public void OnClick()
        {
            SetPushNotificationState(this._pushNotifications, !this._state.CurrentValue);
        }
    }
}
