/*
 * Schedules one notification InactiveDuration seconds from now, where the duration comes from this
 * type's settings.
 */
using System.Collections.Generic;
using MRGS;
using ServerData;
using ServerSide;

namespace LocalNotifications.NotificationProviders
{
    public class ReturnNotificationProvider : NotificationProvider
    {
        public ReturnNotificationProvider(PushNotifications.TypeE type) : base(type)
        {
        }

        protected override void CreateAllNotifications(List<MRGSNotificationManager.MRGSLocalNotification> notifications)
        {
            // The settings are non-null here, because the base returns early when they are
            // missing.
            var inactiveTime = ServerSide.UserInfoComponents.TimeManager.Get().Now.AddSeconds(_pushNotificationSettings.InactiveDuration);
            notifications.Add(CreateNewNotification(inactiveTime));
        }
    }
}
