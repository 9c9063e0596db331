/*
 * Base for notification providers tied to scheduled events. It loads the server storage once at
 * construction and, given schedule ids, appends one local notification timed to the nearest
 * upcoming start of those schedules.
 */
using System;
using static MRGS.MRGSNotificationManager;
using System.Collections.Generic;
using ServerData;
using ServerSide.UserInfoComponents;

namespace LocalNotifications.NotificationProviders
{
    public abstract class EventNotificationProvider : NotificationProvider
    {
        protected readonly ServerData.Storage Storage;

        protected EventNotificationProvider(PushNotifications.TypeE type)
            : base(type)
        {
            Storage = ServerData.Storage.GetStorage();
        }

        MRGSLocalNotification CreateNotification(DateTime notificationDate,string title)
        {
            var now = TimeManager.Get().Now;
            // The delay is the signed gap from game time now to the start, so a start already in
            // the past gives a negative number of seconds.
            float secondsUntilNotificationDate = (float)notificationDate.Subtract(now).TotalSeconds;
            return CreateNotification(_pushNotificationSettings, secondsUntilNotificationDate, title);
        }

        protected void CreateEventNotifications(List<MRGSLocalNotification> notifications, List<int> schedules, string title)
        {
            DateTime startTime = SchedulesExt.GetNearestNextStartTime(schedules, Storage);

            // DateTime.MinValue marks that no next start was found, and then the list is left
            // unchanged.
            if (startTime == DateTime.MinValue)
                return;

            MRGSLocalNotification notification = CreateNotification(startTime, title);
            notifications.Add(notification);
        }
    }
}
