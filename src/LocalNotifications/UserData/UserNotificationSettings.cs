/*
 * Holds the user's push preferences: an on/off observable per notification type, a global disable
 * flag and a quiet-hours range. The constructor indexes every enum value by name, takes the
 * default quiet hours from storage and enables all types. Update later overwrites these values
 * from server data. The setters for the global values store the value locally and send a server
 * command, while Update only reads, so loading data does not echo back to the server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using Assets.Scripts.ServerSide.Commands;
using MRGS;
using ServerData;
using ServerSide.Commands;
using UnityEngine;
using Yarx.Subjects;

namespace LocalNotifications.UserData
{
    public class UserNotificationSettings
    {
        private const string PUSH_NOTIFICATIONS_SETTINGS_KEY = "pushDisableSettings";
        private const string IS_PUSH_ACTIVE = "newMessagePushDisabled";
        private const string DISABLE_FROM = "newMessagePushDisabledFrom";
        private const string DISABLE_TO = "newMessagePushDisabledTo";

        /// <summary>
        /// There is one observable per type, kept for the object's whole lifetime so that
        /// subscribers stay attached when values change.
        /// </summary>
        public Dictionary<PushNotifications.TypeE, UnityBehavior<bool>> NotificationsStates = new Dictionary
            <PushNotifications.TypeE, UnityBehavior<bool>>();

        /// <summary>
        /// Maps each enum name to its value, because server data keys the types by their names.
        /// </summary>
        private readonly Dictionary<string, PushNotifications.TypeE> _notificationTypes =
            new Dictionary<string, PushNotifications.TypeE>();

        private bool _isNotificationDisabled;
        private int _disableFromHour;
        private int _disableToHour;
        
        public UserNotificationSettings()
        {
            Type type = typeof(PushNotifications.TypeE);
            IEnumerable<PushNotifications.TypeE> variables = Enum.GetValues(type).Cast<PushNotifications.TypeE>();
            Storage storage = Storage.GetStorage();
            _disableFromHour = storage.UserSettings.DisablePushFrom;
            _disableToHour = storage.UserSettings.DisablePushTo;

            foreach (PushNotifications.TypeE variable in variables)
            {
                _notificationTypes[variable.ToString()] = variable;
            }
            SetDefaultSettings();
        }

        public bool IsNotiticationsDisabled
        {
            get
            {
                // When the operating system blocks notifications, this reports disabled regardless
                // of the stored flag.
                bool osDisableNotifications = !Common.AndroidUtils.AreNotificationsEnabled();
                if (osDisableNotifications)
                {
                    return true;
                }

                return _isNotificationDisabled;
            }

            set
            {
                // The setter stores only the user's own choice and sends it as 1 for disabled and
                // 0 for enabled.
                _isNotificationDisabled = value;
                SendValue(IS_PUSH_ACTIVE, value ? 1 : 0);
            }
        }

        public int DisableFromHour
        {
            get { return _disableFromHour; }

            set
            {
                _disableFromHour = value;
                SendValue(DISABLE_FROM, value);
            }
        }

        public int DisableToHour
        {
            get { return _disableToHour; }

            set
            {
                _disableToHour = value;
                SendValue(DISABLE_TO, value);
            }
        }

        public void Update(Dictionary<string, object> data)
        {
            // Missing or null settings leave all current values untouched.
            if (!data.ContainsKey(PUSH_NOTIFICATIONS_SETTINGS_KEY) || data[PUSH_NOTIFICATIONS_SETTINGS_KEY] == null)
            {
                return;
            }

            Dictionary<string, object> result =
                JsonUtils.JsonGetHashtable(PUSH_NOTIFICATIONS_SETTINGS_KEY, data);

            foreach (KeyValuePair<string, PushNotifications.TypeE> notification in _notificationTypes)
            {
                // A type that is absent from the data counts as enabled.
                bool isEnabled = JsonUtils.JsonTryGet(notification.Key, result, true);
                if (NotificationsStates.ContainsKey(notification.Value))
                {
                    // Existing observables receive the new value instead of being replaced, so
                    // their subscribers see the change.
                    NotificationsStates[notification.Value].OnNext(isEnabled);
                }
                else
                {
                    NotificationsStates[notification.Value] = new UnityBehavior<bool>(isEnabled);
                }
            }

            Storage storage = Storage.GetStorage();
            // A missing flag reads as 0, which means enabled. Missing hours fall back to the
            // defaults in storage.
            _isNotificationDisabled = JsonUtils.JsonTryGet(IS_PUSH_ACTIVE, result, 0) != 0;
            _disableFromHour = JsonUtils.JsonTryGet(DISABLE_FROM, result, storage.UserSettings.DisablePushFrom);
            _disableToHour = JsonUtils.JsonTryGet(DISABLE_TO, result, storage.UserSettings.DisablePushTo);
        }
        
        private void SetDefaultSettings()
        {
            foreach (KeyValuePair<string, PushNotifications.TypeE> notification in _notificationTypes)
            {
                // This runs from the constructor while the map is still empty, so every enum value
                // starts out enabled.
                if (!NotificationsStates.ContainsKey(notification.Value))
                {
                    NotificationsStates[notification.Value] = new UnityBehavior<bool>(true);
                }
            }
        }

        public UnityBehavior<bool> IsPushNotificationEnabled(PushNotifications.TypeE pushNotificationType)
        {
            if (NotificationsStates.ContainsKey(pushNotificationType))
            {
                return NotificationsStates[pushNotificationType];
            }
            // An unknown type is added as enabled, and the same instance is returned on later
            // calls so callers can observe it.
            var result = new UnityBehavior<bool>(true);
            NotificationsStates[pushNotificationType] = result;
            return result;
        }

        public bool IsTimeAvailableToSend(MRGSNotificationManager.MRGSLocalNotification notification)
        {
            // UnixTime is converted to the device's local time zone before its hour is compared
            // with the quiet range.
            DateTime notificationTime = Utils.CreateFromUnixTime(notification.UnixTime);
            DateTime localTime = notificationTime.ToLocalTime();
            // The range may wrap midnight: from 22 to 8 blocks 22:00 to 07:59; if from is below
            // to, only the hours between them are blocked.
            bool inQuietHours = DisableFromHour < DisableToHour
                ? localTime.Hour >= DisableFromHour && localTime.Hour < DisableToHour
                : localTime.Hour >= DisableFromHour || localTime.Hour < DisableToHour;
            if (inQuietHours)
            {
                Debug.LogFormat("Cant send in : {0}, Disabled in range - ({1}, {2}). Notification - {3}",
                                localTime.Hour, DisableFromHour, DisableToHour, notification.Title);
                return false;
            }
            return true;
        }

        private void SendValue(string key, int value)
        {
            var command = new SetPushDisableSettingsCommand(key, value.ToString());
            // The command is cached before it is sent and removed from the cache only on success.
            // After an error it stays cached, and the error is only logged.
            string encoded = LocalCommandCache.Cache(command, false);
            command.OnSuccess = (data) => { LocalCommandCache.RemoveCachedCommand(command.CommandEvent, encoded); };
            command.OnError = (str) => { Debug.LogError(str); };
            CommandsStreams.Main.OnNext<GameCommandBase>("AuthServerBehaviour.sendCommand", command);
        }
    }
}
