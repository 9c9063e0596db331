/*
 * Replaces the user's mission progress with the command's Missions, clearing the list and adding
 * one MissionProgress per key and value pair. A null Missions leaves the list untouched, while an
 * empty dictionary clears it. False is returned only for the wrong command type.
 */
using System.Collections.Generic;
using Assets.Scripts.ServerSide.Commands;
using ServerSide.Commands;
using UnityEngine;

namespace ServerSide.Handlers
{
    public class SetUserInfoHandler : BaseHandler
    {
        public override bool Handle(CommandBase command, HashSet<string> updateKeys = null)
        {

            if (!(command is SetUserInfoCommand setUserInfoCommand))
            {
                Debug.LogError("Wrong command type");
                return false;
            }

            if (setUserInfoCommand.Missions != null)
            {
                var userInfo = UserInfo.GetUserInfo();
                userInfo.Missions.Clear();
                foreach (var pair in setUserInfoCommand.Missions)
                {
                    userInfo.Missions.Add(new UserInfo.MissionProgress(pair.Key, pair.Value));
                }
            }

            return true;
        }
    }
}
