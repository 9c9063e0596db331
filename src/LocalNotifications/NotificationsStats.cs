/*
 * Records which local notifications were planned and later reports the ones that have fired.
 * SavePlannedNotifications appends each notification's fire time and type, then writes this whole
 * object as JSON to PlayerPrefs. SendShownNotifications reads that JSON back over this instance
 * and sends, in one command on the main stream, the ids of entries whose time is not later than
 * the current UTC Unix time. It then deletes the saved key and clears the in-memory list.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using Assets.Scripts.ServerSide.Commands;
using LocalNotifications.NotificationProviders;
using static MRGS.MRGSNotificationManager;
using ServerData;
using UnityEngine;

namespace LocalNotifications
{
    [Serializable]
    public class NotificationsStats
    {
        private static string PREFS_KEY = "NotificationsStats";
        
        [SerializeField]
        List<PlannedNotification> _plannedNotifications = new List<PlannedNotification>();

        [Serializable]
        public class PlannedNotification
        {
            [SerializeField]
            PushNotifications.TypeE _type;
            [SerializeField]
            float _time;

            public PlannedNotification(float time, PushNotifications.TypeE type)
            {
                _time = time;
                _type = type;
            }

            public float Time { get { return _time; } }
            public PushNotifications.TypeE Type { get { return _type; } }
        }

        public NotificationsStats()
        {
        }

        public void SavePlannedNotifications(List<MRGSLocalNotification> allPlannedNotifications)
        {
            foreach (var plannedNotification in allPlannedNotifications)
            {
                // The notification type is recovered from the notification id through
                // NotificationUtils.
                var notificationType = (PushNotifications.TypeE)NotificationUtils.GetType(plannedNotification.Id);
                // Entries are appended to whatever the list already holds. Nothing is cleared
                // before saving, so the JSON also carries earlier entries still in memory.
                _plannedNotifications.Add(new PlannedNotification(plannedNotification.UnixTime,notificationType));
            }
            
            PlayerPrefs.SetString(PREFS_KEY, JsonUtility.ToJson(this));
        }

        public void SendShownNotifications()
        {
            JsonUtility.FromJsonOverwrite(PlayerPrefs.GetString(PREFS_KEY),this);

            var shownNotificationIds = new List<int>();
            var timeStamp = Assets.Scripts.Common.Utils.GetUnixTimeStampUtc(DateTime.UtcNow);

            foreach (var plannedNotification in _plannedNotifications)
            {
                // An entry counts as shown when its planned Unix time is at or before now.
                var hasShown = plannedNotification.Time <= timeStamp;

                if (!hasShown) 
                    continue;

                // A type with no matching entry in the storage's push notification list adds -1.
                shownNotificationIds.Add(GetNotificationIdFromType(plannedNotification.Type));
            }

            var eventNotificationCommand = new Assets.Scripts.ServerSide.Commands.ClientUserEventCommand(shownNotificationIds);
            CommandsStreams.Main.OnNext<ServerSide.Commands.GameCommandBase>("AuthServerBehaviour.sendCommand", eventNotificationCommand);
            // Both the saved key and the list are dropped after sending, including entries whose
            // time has not yet come.
            PlayerPrefs.DeleteKey(PREFS_KEY);
            _plannedNotifications.Clear();
        }

        int GetNotificationIdFromType(PushNotifications.TypeE type)
        {
            var notification = Assets.Scripts.Common.Utils.FindValue(ServerData.Storage.GetStorage().PushNotifications,
                notification1 => notification1.Type == type);
            
            return notification != null ? notification.Id : -1;
        }
    }
}
