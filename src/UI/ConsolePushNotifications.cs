/*
 * Schedules every stored push notification in sequence, one after another, so each can be viewed.
 * The object survives scene loads, and once the base has loaded it caches storage and the
 * notification manager, so ShowAllPushNotifications depends on that event having fired. During the
 * run, the regular local notifications controller is disabled and then re-enabled later through
 * the scheduler.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using Common.Scheduler;
using JetBrains.Annotations;
using LocalNotifications;
using LocalNotifications.NotificationProviders;
using MRGS;
using ServerData;
using UnityEngine;
using Yarx;
using Utils = Assets.Scripts.Common.Utils;

namespace UI
{
    public class ConsolePushNotifications : MonoBehaviour
    {
        private MRGSNotificationManager _mrgsNotificationManager;
        private Storage _storage;
        private CompositeDisposable _subscription = new CompositeDisposable();

        private void Start()
        {
            DontDestroyOnLoad(gameObject);

            // This replaces the collection created by the field initializer. OnDestroy disposes
            // it, which ends the subscription.
            _subscription = new CompositeDisposable
                {CommandsStreams.Main.Subscribe<bool>("ConnectionScreensController.BaseLoaded", OnBaseLoaded)};
        }

        private void OnDestroy()
        {
            Utils.DisposeAndSetNull(ref _subscription);
        }

        private void OnBaseLoaded(bool isFirstLoading)
        {
            _storage = Storage.GetStorage();
            _mrgsNotificationManager = MRGSNotificationManager.getInstance();
        }

        [UsedImplicitly]
        public void ShowAllPushNotifications()
        {
            float delay = 15f;
            var localController = FindObjectOfType<LocalNotificationsController>();
            if (localController != null)
            {
                localController.enabled = false;
                // This is twice the starting delay: the controller is re-enabled after 30 seconds.
                var timeout = delay * 2;
                Action unlockAction = () => { localController.enabled = true; };
                IScheduledAction action = ScheduledActionFactory.CreateDelayedAction(unlockAction, timeout);
                CommandsStreams.Main.OnNext("SchedulerBehaviour.ScheduleAction", action);
            }

            foreach (KeyValuePair<int, PushNotifications> back in _storage.PushNotifications)
            {
                PushNotifications notification = back.Value;

                MRGSNotificationManager.MRGSLocalNotification replacement =
                    NotificationProvider.CreateNotification(notification, delay);
                // Notifications are spaced ten seconds apart: at 15, 25, 35 seconds and so on.
                delay += 10;
                Debug.LogFormat("<color=red>Send notification : {0}, {1}, {2}</color>", replacement.Title,
                                replacement.GroupId, Utils.CreateFromUnixTime(replacement.UnixTime));
                _mrgsNotificationManager.addLocalNotification(replacement);
            }
        }
    }
}
