/*
 * Maps a notification type to its group id. The four return-letter types share group 6, and every
 * other type uses its own enum value as its group.
 */
using ServerData;

namespace LocalNotifications.NotificationProviders
{
    public static class NotificationType
    {
        public static int GetGroupId(this PushNotifications.TypeE type)
        {
            switch (type)
            {
                case PushNotifications.TypeE.returnLetter:
                case PushNotifications.TypeE.returnLetter3:
                case PushNotifications.TypeE.returnLetter7:
                case PushNotifications.TypeE.returnLetter28:
                    return 6;
                default:
                    return (int) type;
            }
        }
    }
}
