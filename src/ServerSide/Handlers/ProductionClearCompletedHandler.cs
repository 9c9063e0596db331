/*
 * Empties the user's list of produced items when the "productionCompleted" key allows it, then
 * reports success and installs a no-op success and a logging error callback.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using ServerData;
using ServerSide.Commands;
using ServerSide.UserInfoComponents;
using Yarx.Subjects;

namespace ServerSide.Handlers
{
    public class ProductionClearCompletedHandler : BaseHandler
    {
        public override bool Handle(CommandBase command, HashSet<string> updateKeys)
        {
            if (command is ProductionClearCompletedCommand productionClearCompletedCommand)
            {
                var userInfo = UserInfo.GetUserInfo();

                // When the key is filtered out, nothing is cleared, but success is still reported.
                if (ShouldUpdate("productionCompleted", updateKeys))
                {
                    userInfo.ProductionInfo.ProducedItems.Clear();
                }

                productionClearCompletedCommand.OnSuccess(new Dictionary<string, object>());
                productionClearCompletedCommand.OnSuccess = data => { };
                productionClearCompletedCommand.OnError = UnityEngine.Debug.LogError;
            }
            else
            {
                UnityEngine.Debug.Log("Missmatch command type");
            }

            // True is returned for a mismatched command type as well.
            return true;
        }
    }
}
