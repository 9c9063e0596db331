/*
 * Removes the production slot whose id matches the command, reports success, then swaps in a no-op
 * success and a logging error callback. No update key gates the removal.
 */
using System.Collections.Generic;
using ServerSide.Commands;

namespace ServerSide.Handlers
{
    public class ProductionCancelHandler : BaseHandler
    {
        public override bool Handle(CommandBase command, HashSet<string> updateKeys)
        {
            if (command is ProductionCancelCommand productionCancelCommand)
            {
                var userInfo = UserInfo.GetUserInfo();
                var userInfoSlots = userInfo.ProductionInfo.Slots;
                var product = userInfoSlots.Find(slot => slot.Id == productionCancelCommand.SlotId);

                userInfo.ProductionInfo.Remove(product);

                productionCancelCommand.OnSuccess(new Dictionary<string, object>());
                productionCancelCommand.OnSuccess = data => { };
                productionCancelCommand.OnError = UnityEngine.Debug.LogError;
            }
            else
            {
                UnityEngine.Debug.Log("Miss much command type");
            }

            // True is returned even when the command type did not match.
            return true;
        }
    }
}
