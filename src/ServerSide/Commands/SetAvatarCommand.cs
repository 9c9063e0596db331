/*
 * Builds a "setAvatar" command that sends the chosen avatar id under "avatarId".
 */
using Network;
using ServerSide.Commands;

namespace ServerSide.Commands
{
    public class SetAvatarCommand : GameCommandBase
    {
        public const string EVENT = "setAvatar";

        public SetAvatarCommand(int avatarId) :
            base("setAvatar")
        {
            AvatarId = avatarId;
        }

        [AmfProperty("avatarId")]
        public int AvatarId { get; private set; }

        public override string CommandEvent
        {
            get
            {
                return EVENT;
            }
        }
    }
}
