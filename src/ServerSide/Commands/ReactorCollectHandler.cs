/*
 * Handles a reactor collect command against the locally held user info. It credits the reactor's
 * collected amount to the user, forces the reactor's resources to be collected, reports success,
 * then clears the command's callbacks.
 */
using System.Collections.Generic;
using ServerSide;
using ServerSide.Handlers;
using ServerSide.UserInfoComponents;
using UnityEngine;

namespace ServerSide.Commands
{
    public class ReactorCollectHandler : BaseHandler
    {
        public override bool Handle(CommandBase command, HashSet<string> updateKeys)
        {
            // Any other command type is rejected with a log and false, without calling its
            // callbacks.
            if (!(command is ReactorCollectCommand))
            {
                Debug.LogError("Wrong command type");
                return false;
            }

            UserInfo userInfo = AuthServer.Get().UserInfo.CurrentValue;
            ReactorController reactorController = userInfo.Buildings.ReactorController;
            ReactorInfo reactor = reactorController.Reactor;

            if (reactor == null || reactor.ReactorSettings == null)
            {
                command.OnError("ERROR_REACTOR_NOT_FOUND");
                RemoveCommandCallbacks(command);
                return false;
            }

            int collectedCount = reactor.GetCollectedCount();
            string moneyId = 1.ToString();
            // SpendMoney gets a negative amount, so the collected count is added rather than
            // taken; the count is read before ForceCollectReactorResources runs.
            userInfo.SpendMoney(new List<UserInfo.MoneyCount> { new UserInfo.MoneyCount(false,  moneyId, -collectedCount) });
            
            reactorController.ForceCollectReactorResources();

            command.OnSuccess(new Dictionary<string, object>());
            RemoveCommandCallbacks(command);
            return true;
        }

        /// <summary>
        /// Swaps in callbacks that do nothing on success and only log on error, so calling them
        /// again has no further effect.
        /// </summary>
        private void RemoveCommandCallbacks(CommandBase command)
        {
            command.OnSuccess = data => { };
            command.OnError = Debug.LogError;
        }
    }
}
