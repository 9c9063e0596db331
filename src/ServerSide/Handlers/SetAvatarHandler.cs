/*
 * Sets the user's avatar when the id exists in storage and the avatar's IsUnlocked check passes
 * for the user. The new id is published through AvatarId.OnNext. Failures report "WRONG_AVATAR_ID"
 * or "RESTRICTION_NOT_COMPLETED". The result is true only when the avatar changed, and OnSuccess
 * is not called here.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using ServerData;
using ServerSide.Commands;

namespace ServerSide.Handlers
{
    public class SetAvatarHandler : BaseHandler
    {
        public override bool Handle(CommandBase command, HashSet<string> updateKeys)
        {
            bool handled = false;
            if (command is SetAvatarCommand setAvatarCommand)
            {

                var storage = Storage.GetStorage();
                bool isAvatarValid = storage.Avatars.ContainsKey(setAvatarCommand.AvatarId);
                if (isAvatarValid)
                {
                    var avatar = storage.Avatars[setAvatarCommand.AvatarId];
                    // IsUnlocked is evaluated against the current user before anything is written.
                    if (avatar.IsUnlocked(UserInfo.GetUserInfo()))
                    {
                        UserInfo.GetUserInfo().AvatarId.OnNext(setAvatarCommand.AvatarId);
                        handled = true;
                    }
                    else
                    {
                        setAvatarCommand.OnError("RESTRICTION_NOT_COMPLETED");
                    }
                }
                else
                {
                    setAvatarCommand.OnError("WRONG_AVATAR_ID");
                }
            }
            else
            {
                UnityEngine.Debug.Log("Missmatch command type");
            }
            return handled;
        }
    }
}
