/*
 * Records the step of a tutorial under its identifier in the user's Tutorials through
 * SetValueAlways. No update key or callback is involved, and false is returned only for a
 * mismatched command type.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using ServerSide.Commands;

namespace ServerSide.Handlers
{
    public class SetTutorialHandler : BaseHandler
    {
        public override bool Handle(CommandBase command, HashSet<string> updateKeys = null)
        {
            bool handled = false;
            if (command is SetTutorialCommand setTutorialCommand)
            {
                UserInfo userInfo = UserInfo.GetUserInfo();
                userInfo.Tutorials.SetValueAlways(setTutorialCommand.Identifier, setTutorialCommand.Step);
            
                handled = true;
            }
            else
            {
                UnityEngine.Debug.Log("Missmatch command type");
            }
            
            return handled;
        }
    }
}
