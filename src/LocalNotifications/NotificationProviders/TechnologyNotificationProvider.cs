/*
 * Schedules one notification per technology that is currently being learned, at its study end
 * time, with the technology title added to the text.
 */
using System.Collections.Generic;
using MRGS;
using ServerData;
using ServerSide;

namespace LocalNotifications.NotificationProviders
{
    public class TechnologyNotificationProvider : NotificationProvider
    {
        public TechnologyNotificationProvider() : base(PushNotifications.TypeE.technologyFinish)
        {
        }

        protected override void CreateAllNotifications(List<MRGSNotificationManager.MRGSLocalNotification> notifications)
        {
            UserInfo userInfo = UserInfo.GetUserInfo();
            foreach (UserInfo.Technology technology in userInfo.Technologies)
            {
                // Technologies in any other state are skipped, so nothing is scheduled when no
                // research is running.
                if (technology.State.CurrentValue != UserInfo.Technology.StateE.Learning)
                {
                    continue;
                }

                // StudyTime is used as a server-time end moment, which the base converts into a
                // delay.
                MRGSNotificationManager.MRGSLocalNotification replacement = CreateNewNotification(technology.StudyTime,
                                                                                                  technology.StorageTech.Title);
                notifications.Add(replacement);
            }
        }
    }
}
