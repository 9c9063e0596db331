/*
 * Schedules device local notifications while the app is in the background and cancels them when it
 * comes back. When the "ConnectionScreensController.BaseLoaded" command arrives, OnBaseLoaded
 * creates the provider and click handler, takes the MRGS manager and clears any pending
 * notifications. After that, a pause sends the provider's notifications filtered by the user's
 * settings, a resume removes them, and quitting sends as well. _wasSent is cleared by every
 * removal and set after every send, so a second pause, or a quit after a pause, does not schedule
 * the same set twice.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using LocalNotifications.NotificationProviders;
using MRGS;
using UnityEngine;
using Yarx;
using ServerSide;

namespace LocalNotifications
{
    public class LocalNotificationsController : MonoBehaviour
    {
        private MRGSNotificationManager _mrgsNotificationManager;
        private LocalNotificationsProvider _notificatoinsProvider;
        private OpenBaseOnClickNotification _openBaseOnClick;
        private bool _wasSent;
        private CompositeDisposable _subscription = new CompositeDisposable();
        
        void Start()
        {
            // Keeps this controller and its subscription alive across scene loads, so pause and
            // quit callbacks still reach it.
            DontDestroyOnLoad(gameObject);
            this._subscription = new CompositeDisposable
            {
                CommandsStreams.Main
                    .Subscribe<bool>("ConnectionScreensController.BaseLoaded", OnBaseLoaded)
            };
        }

        void OnDestroy()
        {
            Utils.DisposeAndSetNull(ref this._subscription);
        }

        /// <summary>
        /// Runs on each BaseLoaded command. Every call replaces the provider and click handler and
        /// reassigns the manager's delegate before clearing pending notifications.
        /// </summary>
        void OnBaseLoaded(bool firstLoad)
        {
            this._notificatoinsProvider = new LocalNotificationsProvider();
            this._openBaseOnClick = new OpenBaseOnClickNotification();
            this._mrgsNotificationManager = MRGSNotificationManager.getInstance();
            this._mrgsNotificationManager.Delegate = this._openBaseOnClick;
            
            RemovePlannedNotifications();
        }

        private void OnApplicationPause(bool pauseStatus)
        {
            // The manager is null until OnBaseLoaded runs, so pauses before the base loads are
            // ignored. A disabled component skips both branches.
            if (_mrgsNotificationManager == null || this.enabled == false)
            {
                return;
            }
            if (pauseStatus)
            {
               SendPushNotifications();
            }
            else
            {
                RemovePlannedNotifications();
            }
        }

        private void OnApplicationQuit()
        {
            // Unlike the pause handler this skips the manager check; SendPushNotifications instead
            // returns early while the provider is still null.
            if (this.enabled)
            {
                this.SendPushNotifications();
            }
        }

        private void SendPushNotifications()
        {
            Debug.Log("Try Send Push Notifications.");
            UserInfo userInfo = UserInfo.GetUserInfo();
            // The checks run in this order: the user's global opt-out, then whether this
            // background period already sent, then whether the base has loaded.
            if (userInfo.UserNotificationSettings.IsNotiticationsDisabled)
            {
                return;
            }
            if (_wasSent)
            {
                return;
            }
            if (_notificatoinsProvider == null)
            {
                return;
            }
            // Clearing first makes the schedule exactly the provider's current list. Because
            // clearing resets _wasSent, the flag is set only after the loop.
            RemovePlannedNotifications();
            List<MRGSNotificationManager.MRGSLocalNotification> localNotifications = _notificatoinsProvider.GetNotifications();
            foreach (var notification in localNotifications)
            {
                // Each notification is checked on its own against the user's allowed sending
                // times. A rejected one is dropped, not moved to another time.
                if (userInfo.UserNotificationSettings.IsTimeAvailableToSend(notification))
                {
                    int id = notification.Id;
                    // The id is split by NotificationUtils into a message id and a type, which are
                    // only used for the log line.
                    int messageId = NotificationUtils.GetMessageId(id);
                    int notificationType = NotificationUtils.GetType(id);
                    Debug.LogFormat("<color=red>Sent notification : {0}, {1}, {2}, {3}</color>\n{4}", notification.Title, messageId, notificationType, 
                        Utils.CreateFromUnixTime(notification.UnixTime), notification.Text);
                    _mrgsNotificationManager.addLocalNotification(notification);
                }
            }
            _wasSent = true;
        }

        private void RemovePlannedNotifications()
        {
            _wasSent = false;
            Debug.Log("RemovePlannedNotifications");
            // Every notification the manager currently lists is removed by its id. Each caller
            // reaches this only after the manager has been assigned in OnBaseLoaded.
            List<MRGSNotificationManager.MRGSLocalNotification> localNotifications = _mrgsNotificationManager.getLocalNotifications();
            foreach (var localNotification in localNotifications)
            {
                Debug.LogFormat("<color=green>Removed notification = {0}</color>", localNotification.Id);
                _mrgsNotificationManager.removeLocalNotification(localNotification.Id);
            }
        }
    }
}
