/*
 * Schedules one local notification per drone that is currently flying, timed for the end of that
 * drone's flight.
 */
using System.Collections.Generic;
using MRGS;
using ServerData;
using ServerSide;
using ServerSide.UserInfoComponents;

namespace LocalNotifications.NotificationProviders
{
    public class DroneReturnNotificationProvider : NotificationProvider
    {
        public DroneReturnNotificationProvider()
            : base(PushNotifications.TypeE.droneReturn)
        {
        }

        protected override void CreateAllNotifications(List<MRGSNotificationManager.MRGSLocalNotification> notifications)
        {
            UserInfo userInfo = UserInfo.GetUserInfo();
            foreach (DroneInfo drone in userInfo.Drones.DroneInfos)
            {
                // Drones not in flight are skipped, so an idle or empty fleet adds nothing to the
                // list.
                if (drone.IsInFlight)
                {
                    // FlightEndTime is a server-time moment, which the base turns into a delay
                    // from now.
                    MRGSNotificationManager.MRGSLocalNotification replacement = CreateNewNotification(drone.FlightEndTime);
                    notifications.Add(replacement);
                }
            }
        }
    }
}
