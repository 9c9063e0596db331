/*
 * Schedules a single notification for the moment the user's terror info resets.
 */
using System.Collections.Generic;
using MRGS;
using ServerData;
using ServerSide;

namespace LocalNotifications.NotificationProviders
{
    public class TerrorsUpdateNotificationProvider : NotificationProvider
    {
        public TerrorsUpdateNotificationProvider() : base(PushNotifications.TypeE.operateInfoUpdate)
        {
        }

        protected override void CreateAllNotifications(List<MRGSNotificationManager.MRGSLocalNotification> notifications)
        {
            UserInfo userInfo = UserInfo.GetUserInfo();
            // Both the info and its reset value must exist; if either is missing, the list stays
            // empty.
            if (userInfo.TerrorInfo != null && userInfo.TerrorInfo.ResetTime != null)
            {
                // This takes the current value of the reset moment, a server time that the base
                // turns into a delay.
                MRGSNotificationManager.MRGSLocalNotification replacement =
                    CreateNewNotification(userInfo.TerrorInfo.ResetTime.CurrentValue);
                notifications.Add(replacement);
            }
        }
    }
}
