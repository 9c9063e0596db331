/*
 * Schedules local notifications for the duel event from the duel schedule in storage.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using MRGS;
using ServerData;

namespace LocalNotifications.NotificationProviders
{
    public class DuelEventNotificationProvider : EventNotificationProvider
    {
        public DuelEventNotificationProvider() : base(ServerData.PushNotifications.TypeE.duelEvent)
        {
        }

        protected override void CreateAllNotifications(List<MRGSNotificationManager.MRGSLocalNotification> notifications)
        {
            var schedule = Storage.DuelSchedule.EventId.Schedules;
            // A fixed literal is passed as the title rather than a value read from settings.
            var title = "addition";

            CreateEventNotifications(notifications, schedule, title);
        }
    }
}
