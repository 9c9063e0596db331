/*
 * Packs a type and a message id into one int, with the type in the upper 16 bits, and splits it
 * back apart. For example, type 2 with message 7 gives 131079, from which GetType returns 2 and
 * GetMessageId returns 7.
 */
namespace LocalNotifications.NotificationProviders
{
    public static class NotificationUtils
    {
        public static int GetId(ushort typeId, ushort messageId)
        {
            var result = (int) typeId;
            result = (result << 16) | messageId;
            return result;
        }

        public static int GetType(int id)
        {
            return id >> 16;
        }

        public static int GetMessageId(int id)
        {
            id <<= 16;
            id >>= 16;
            return id;
        }
    }
}
