/*
 * Applies a completed technology on the client after checking the command type and whether the
 * "technology" key is to be updated. It finds the user's technology by id, requires it to be
 * ReadyForReceive, and marks it Learned and its storage record Received. It then reports success
 * and broadcasts the learned event with the id.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using ServerSide.Commands;
using ServerSide.UserInfoComponents;
using UnityEngine;

namespace ServerSide.Handlers
{
    public class TechCompleteHandler : BaseHandler
    {
        public override bool Handle(CommandBase command, HashSet<String> updateKeys)
        {
            TechCompleteCommand techCompleteCommand = command as TechCompleteCommand;
            if (techCompleteCommand == null)
            {
                Debug.LogError("Wrong command type");
                return false;
            }
            // When the keys exclude technology, nothing changes and the command still counts as
            // handled.
            if (!ShouldUpdate("technology", updateKeys))
            {
                return true;
            }
            UserInfo.Technology tech = UserInfo.GetUserInfo().Technologies.Find(
                (UserInfo.Technology technology) => technology.Id == techCompleteCommand.TechnologyId);
            if (tech == null)
            {
                techCompleteCommand.OnError("ERROR_WRONG_TECH_ID");
                RemoveCommandCallbacks(command);
                return false;
            }
            if (tech.State.CurrentValue != UserInfo.Technology.StateE.ReadyForReceive)
            {
                techCompleteCommand.OnError("ERROR_WRONG_TECH_STATE");
                RemoveCommandCallbacks(command);
                return false;
            }
            
            tech.State.OnNext(UserInfo.Technology.StateE.Learned);
            tech.StorageTech.LearningState.OnNext(ServerData.Technology.LearningStateE.Received);
            techCompleteCommand.OnSuccess(new Dictionary<String, object>());
            CommandsStreams.Main.OnNext("UserInfo.EventTechnologyLearned", tech.Id);
            RemoveCommandCallbacks(command);
            return true;
        }

        /// <summary>
        /// Swaps both callbacks for empty ones after the result is reported, so any later
        /// invocation of this command does nothing.
        /// </summary>
        private void RemoveCommandCallbacks(CommandBase command)
        {
            command.OnSuccess = data => { };
            command.OnError = message => { };
        }
    }
}
