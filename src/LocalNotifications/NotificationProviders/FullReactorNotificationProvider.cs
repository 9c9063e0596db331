/*
 * Estimates when the reactor's storage will reach capacity and schedules a single notification for
 * that moment. Nothing is scheduled when the reactor is already full.
 */
using System.Collections.Generic;
using MRGS;
using ServerData;
using ServerSide;
using ServerSide.UserInfoComponents;
using UnityEngine;

namespace LocalNotifications.NotificationProviders
{
    public class FullReactorNotificationProvider : NotificationProvider
    {
        public FullReactorNotificationProvider()
            : base(PushNotifications.TypeE.reactorFull)
        {
        }

        protected override void CreateAllNotifications(List<MRGSNotificationManager.MRGSLocalNotification> notifications)
        {
            UserInfo userInfo = UserInfo.GetUserInfo();
            ReactorController reactor = userInfo.Buildings.ReactorController;
            Building.Reactor reactorSettings = reactor.Reactor.ReactorSettings;

            int collected = reactor.Reactor.Collected.CurrentValue;

            var startCollectTime = reactor.Reactor.StartCollectTime.CurrentValue;

            // Production since the collect start is the hourly income times the elapsed hours,
            // rounded down. At 10 per hour over 3.5 hours this gives 35.
            var hours = (TimeManager.Get().Now - startCollectTime).TotalHours;
            int produce = Mathf.FloorToInt((float) (reactorSettings.IncomeResourcePerHour * hours));
            // The total is clamped to capacity: with capacity 100, 20 collected and 35 produced,
            // the result is 55.
            var currentIncome = Mathf.Min(produce + collected, reactorSettings.Capacity);

            int free = reactorSettings.Capacity - currentIncome;

            // A full reactor leaves free at zero, so no notification is added.
            if (free > 0)
            {
                // This is the remaining space divided by the hourly rate: 45 free at 10 per hour
                // fires 4.5 hours from now.
                float hoursTillFull = free / (float) reactorSettings.IncomeResourcePerHour;
                MRGSNotificationManager.MRGSLocalNotification notification =
                    CreateNewNotification(TimeManager.Get().Now.AddHours(hoursTillFull));
                notifications.Add(notification);
            }
        }
    }
}
