/*
 * Builds one local notification per patrol point that is still running, timed to the first terror
 * reset at or after that point's end.
 */
using System.Collections.Generic;
using static MRGS.MRGSNotificationManager;
using ServerData;
using ServerSide.UserInfoComponents;

namespace LocalNotifications.NotificationProviders
{
    public class PatrolStashNotificationProvider : NotificationProvider
    {
        public PatrolStashNotificationProvider()
            : base(PushNotifications.TypeE.patrolinfo)
        {
        }

        protected override void CreateAllNotifications(List<MRGSLocalNotification> notifications)
        {
            var userInfo = ServerSide.UserInfo.GetUserInfo();
            var storage = ServerData.Storage.GetStorage();

            var now = TimeManager.Get().Now;
            var resetPeriod = storage.TerrorsSettings.Period;

            foreach (var patrolInfo in userInfo.Patrol.Points)
            {
                // Points whose patrol has already ended get no notification.
                if (patrolInfo.EndTime <= now)
                    continue;

                var time = userInfo.TerrorInfo.ResetTime.CurrentValue;
                var currentTime = time > patrolInfo.EndTime ? time : patrolInfo.EndTime;

                // Steps forward from the current reset time in whole reset periods until the
                // patrol end is reached or passed. For example, reset at 12:00, period 4h and end
                // 17:30 give 20:00. When the reset is already later than the end, the loop does
                // not run and the reset itself is used.
                while (currentTime > time)
                    time = time.Add(resetPeriod);

                var notification = CreateNewNotification(time, "");
                notifications.Add(notification);
            }
        }
    }
}
