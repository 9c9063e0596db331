/*
 * Builds a "showPushNotification" command that sends a notification type string as "type" and a
 * boolean as "state".
 */
using Network;
using ServerSide.Commands;

namespace ServerSide.Commands
{
    public class ShowPushNotificationCommand : GameCommandBase
    {
        public const string EVENT = "showPushNotification";
        
        /// <summary>
        /// The constructor takes type before state; it assigns them in the other order, which
        /// changes nothing.
        /// </summary>
        public ShowPushNotificationCommand(string type, bool state) :
            base("showPushNotification")
        {
            State = state;
            NotificationType = type;
        }

        public override string CommandEvent
        {
            get
            {
                return EVENT;
            }
        }
        
        [AmfProperty("type")]
        public string NotificationType { get; private set; }

        [AmfProperty("state")]
        public bool State { get; private set; }
    }
}
