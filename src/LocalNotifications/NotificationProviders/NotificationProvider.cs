/*
 * Base class for the notification sources. Each subclass is bound to one notification type, whose
 * configured settings are looked up once in storage at construction. GetNotifications clears a
 * reused list and lets the subclass fill it through CreateAllNotifications, which calls
 * CreateNewNotification to turn a server-time end moment into a delay. The static
 * CreateNotification builds the platform notification from the settings and packs the type and a
 * running counter into its id.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using MRGS;
using ServerData;
using ServerSide;
using ServerSide.UserInfoComponents;
using Utils = Assets.Scripts.Common.Utils;

namespace LocalNotifications.NotificationProviders
{
    public abstract class NotificationProvider : INotificationsProvider
    {
        /// <summary>
        /// This counter is shared by all providers, so the low half of each id counts the
        /// notifications created across all types, not per type.
        /// </summary>
        private static ushort _lastId;
        protected readonly PushNotifications _pushNotificationSettings;

        public PushNotifications.TypeE Type { get; private set; }

        /// <summary>
        /// The list is reused on each call, so callers must copy its contents before they call
        /// GetNotifications again.
        /// </summary>
        private readonly List<MRGSNotificationManager.MRGSLocalNotification> _result =
            new List<MRGSNotificationManager.MRGSLocalNotification>();

        protected NotificationProvider(PushNotifications.TypeE type)
        {
            Type = type;
            Storage storage = Storage.GetStorage();
            _pushNotificationSettings =
                storage.PushNotifications.FindValue(settings => settings.Type == type);
        }

        public virtual List<MRGSNotificationManager.MRGSLocalNotification> GetNotifications()
        {
            _result.Clear();
            // A type with no settings entry in storage yields an empty list, and its subclass is
            // never asked to build anything. Subclasses can therefore assume the settings are
            // present.
            if (_pushNotificationSettings == null)
            {
                return _result;
            }

            CreateAllNotifications(_result);
            return _result;
        }

        protected abstract void CreateAllNotifications(List<MRGSNotificationManager.MRGSLocalNotification> notifications);

        protected MRGSNotificationManager.MRGSLocalNotification CreateNewNotification(DateTime endServerTime,
                                                                                      string textAddition = "")
        {
            // The span is measured against server time, and CreateNotification then adds it to the
            // device's UTC clock, so any offset between the two clocks cancels out. An end five
            // minutes after server now fires five minutes after device now.
            var seconds = endServerTime.Subtract(TimeManager.Get().Now);
            return CreateNotification(_pushNotificationSettings, (float) seconds.TotalSeconds, textAddition);
        }

        public static MRGSNotificationManager.MRGSLocalNotification CreateNotification(PushNotifications notificationSettings,
                                                                                        float delay,
                                                                                        string textAddition = "")
        {
            DateTime time = DateTime.UtcNow.AddSeconds(delay);
            long unixTimeUtc = Utils.GetUnixTimeStampUtc(time);
            var typeId = (ushort) notificationSettings.Type;
            // The counter is pre-incremented, so the first notification gets message id 1. With
            // type 3, the id is 3 * 65536 + 1 = 196609.
            int id = NotificationUtils.GetId(typeId, ++_lastId);

            var replacement = new MRGSNotificationManager.MRGSLocalNotification
                {
                    Id = id,
                    GroupId = NotificationType.GetGroupId(notificationSettings.Type),
                    GroupTitel = notificationSettings.Title,
                    UnixTime = unixTimeUtc,
                    Icon = notificationSettings.SmallIcon,
                    LargeIcon = notificationSettings.AndroidLargeIcon,
                    Title = notificationSettings.Title,
                    Text = GetText(notificationSettings.NotificationText, textAddition),
                    Sound = notificationSettings.Sound
                };

            // When an extra background image is configured, the notification uses the custom
            // layout, and its icons, title and text are copied into that layout.
            if (Utils.IsNonEmpty(notificationSettings.AndroidLargeIconB7))
            {
                replacement.CustomView = "custom_notification";
                replacement.setCustomViewImage("background", notificationSettings.AndroidLargeIconB7);
                replacement.setCustomViewImage("big_icon", notificationSettings.AndroidLargeIcon);
                replacement.setCustomViewImage("small_icon", notificationSettings.SmallIcon);
                replacement.setCustomViewText("content_title", replacement.Title);
                replacement.setCustomViewText("text", replacement.Text);
                replacement.setCustomViewGroupCounter("notification_counter");
            }

            return replacement;
        }

        private static string GetText(string text, string addition)
        {
            // The addition fills the {0} slot of the configured text. Without an addition, the
            // text is returned as is and never passed through string.Format.
            return Utils.IsNonEmpty(addition) ? string.Format(text, addition) : text;
        }
    }
}
