/*
 * Stores or deletes one entry of the user's key/value data: an empty Value removes the Key, and
 * any other Value is written with SetValueAlways.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using Assets.Scripts.ServerSide.Commands;
using ServerSide.Commands;

namespace ServerSide.Handlers
{
    public class SetValueHandler : BaseHandler
    {
        public override bool Handle(CommandBase command, HashSet<string> updateKeys = null)
        {
            // This is a direct cast, so a different command type throws InvalidCastException
            // instead of returning false.
            SetValueCommand setValueCommand = (SetValueCommand)command;
            
            UserInfo userInfo = UserInfo.GetUserInfo();
            
            // A null Value is not equal to string.Empty, so it goes to SetValueAlways rather than
            // removal.
            if(setValueCommand.Value == string.Empty)
                userInfo.KeyValue.Remove(setValueCommand.Key);
            else
                userInfo.KeyValue.SetValueAlways(setValueCommand.Key, setValueCommand.Value);
            
            return true;
        }
    }
}
