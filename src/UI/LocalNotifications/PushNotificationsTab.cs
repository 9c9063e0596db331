// ReSharper disable InconsistentNaming

namespace UI.LocalNotifications
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Assets.Scripts.Common;

    using global::LocalNotifications.UserData;

    using JetBrains.Annotations;

    using UI.Screens;
    using UI.Screens.Common;
    using static UI.Screens.OkWindowPopup;

    using UnityEngine;
    using UnityEngine.UI;

    using Yarx;
    using Yarx.Subjects;

    /// <summary>
    /// Settings tab that lists per-type push toggles, shows the sending time window and holds a
    /// switch for all notifications.
    /// </summary>
    public class PushNotificationsTab : MonoBehaviour
    {
        [SerializeField]
        private Text _pushSendingTime;

        [SerializeField]
        private Transform _notificationsParent;

        [SerializeField]
        private NotificationItem _notificationItemPrefab;

        [SerializeField]
        private Animator _notificationsStateAnimator;

        /// <summary>
        /// Row pool; Awake takes one row per displayed notification and never releases them.
        /// </summary>
        private MonoBehaviourPool<NotificationItem> _notificationsPool;

        private ServerData.Storage _storage;
        /// <summary>
        /// The user's notification settings object, which this tab both reads and writes.
        /// </summary>
        private UserNotificationSettings _notificationSettings;

        private CompositeDisposable _subscriptions;

        /* Unity API */
        private void Awake()
        {
            this._storage = ServerData.Storage.GetStorage();

            this._notificationsPool = new MonoBehaviourPool<NotificationItem>(this._notificationItemPrefab, this._notificationsParent, 4);

            // Notification types are listed by their Order value, and those marked
            // DontDisplayInSettings get no row.
            List<ServerData.PushNotifications> pushList = this._storage.PushNotifications.Values.OrderBy(push => push.Order).ToList();

            foreach (ServerData.PushNotifications notification in pushList.Where(notification => !notification.DontDisplayInSettings))
            {
                NotificationItem notificationItem = this._notificationsPool.Take();
                notificationItem.Initialize(notification);
            }

            ServerSide.UserInfo userInfo = ServerSide.UserInfo.GetUserInfo();
            this._notificationSettings = userInfo.UserNotificationSettings;

            this.UpdateNotificationsTimeSettings();
            this.UpdateNotificationsStateAnimator();

            // Time settings are edited on another screen, so the label is refreshed when that
            // screen closes.
            this._subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<ScreenType>("UIManager.screenClosed", this.OnClosedScreen)
            };
        }

        private void OnEnable()
        {
            // Both views are refreshed each time the tab is shown, since the settings can change
            // while it is hidden.
            this.UpdateNotificationsTimeSettings();
            this.UpdateNotificationsStateAnimator();
        }

        private void OnDestroy()
        {
            Utils.DisposeAndSetNull(ref this._subscriptions);
        }

        private void UpdateNotificationsTimeSettings()
        {
            // The sending window runs from DisableToHour to DisableFromHour. Example:
            // DisableToHour 9 and DisableFromHour 21 give "09:00 - 21:00".
            int pushNotificationFrom = this._notificationSettings.DisableToHour;
            int pushNotificationTo = this._notificationSettings.DisableFromHour;
            this._pushSendingTime.text = $"{pushNotificationFrom:D2}:00 - {pushNotificationTo:D2}:00";
        }

        private void OnClosedScreen(ScreenType screenType)
        {
            if (screenType == ScreenType.NotificationTimeSettings)
            {
                this.UpdateNotificationsTimeSettings();
            }
        }

        private void OnApplicationPause(bool isPaused)
        {
            // Re-reads the disabled flag when the app returns from pause.
            if (!isPaused)
            {
                this.UpdateNotificationsStateAnimator();
            }
        }

        private void UpdateNotificationsStateAnimator()
        {
            bool isDisabled = this._notificationSettings.IsNotiticationsDisabled;
            this._notificationsStateAnimator.SetBool("isOff", isDisabled);
        }

        [UsedImplicitly]
        public void EnableOrDisableAllNotifications()
        {
            // When Android reports notifications as off, the setting stays unchanged and an alert
            // is shown instead.
            if (!Common.AndroidUtils.AreNotificationsEnabled())
            {
                this.ShowAlertAboutDisabledAndroidNotificatoins();
                return;
            }

            bool wasDisabled = this._notificationSettings.IsNotiticationsDisabled;
            // Flips the user's flag for all notifications, then updates the animator to match.
            this._notificationSettings.IsNotiticationsDisabled = !wasDisabled;
            this.UpdateNotificationsStateAnimator();
        }

        private void ShowAlertAboutDisabledAndroidNotificatoins()
        {
            ServerData.Storage storage = ServerData.Storage.GetStorage();
            // The header and body come from phrases looked up by key in the server storage.
            Content screenConent = new Content { Header = Assets.Scripts.ServerData.GeneratorUtils.GetPhrase(storage, "MailText_Attention"), Body = Assets.Scripts.ServerData.GeneratorUtils.GetPhrase(storage, "Notification_Alert") };
            UIManager.OpenScreen(ScreenType.OkWindowPopup, Utils.WrapToContext(screenConent));
        }

        [UsedImplicitly]
        public void OpenNotificationTimeSettings()
        {
            // OnClosedScreen refreshes the label when this screen closes.
            UIManager.OpenScreen(ScreenType.NotificationTimeSettings);
        }
    }    
}
