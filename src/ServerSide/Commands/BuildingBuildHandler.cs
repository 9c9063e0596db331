/*
 * Applies a building-build command to local user state. It finds the building definition by type
 * and level, then rejects the build if the content is missing, the user level is too low, a
 * technology is unlearned, or money is short. If all checks pass, it spends the price and forces
 * the matching building controller to the new definition. Each rejection reports an error code
 * through OnError and then swaps the command's callbacks for a no-op success and a logging error
 * handler. Money and building changes are each applied only when ShouldUpdate allows the "money"
 * or "buildings" key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ServerData;
using ServerSide;
using ServerSide.Commands;
using ServerSide.Handlers;
using UnityEngine;

namespace ServerSide.Commands
{
    public class BuildingBuildHandler : BaseHandler
    {
        /// <summary>
        /// Maps building types to the user-info controller to update. Collider has no entry, so
        /// building it logs an error in Handle and skips the controller update, but Handle still
        /// returns true.
        /// </summary>
        private Dictionary<Building.BuildingTypeE, Func<UserInfo, global::ServerSide.UserInfoComponents.IBuildingController>> 
            buildingControllerGetters = new Dictionary<Building.BuildingTypeE, Func<UserInfo, global::ServerSide.UserInfoComponents.IBuildingController>>()
        {
            {Building.BuildingTypeE.Storage, (userInfo) => userInfo.Buildings.WarehouseController},
            {Building.BuildingTypeE.Reactor, (userInfo) => userInfo.Buildings.ReactorController},
        };    
        
        public override bool Handle(CommandBase command, HashSet<string> updateKeys)
        {
            var buildingCommand = command as BuildingBuildCommand;
            // A command of any other type is rejected here without touching its callbacks.
            if (buildingCommand == null)
            {
                Debug.LogError("Wrong command type");
                return false;
            }

            var userInfo = AuthServer.Get().UserInfo.CurrentValue;
            var storage = ServerData.Storage.GetStorage();

            var constantsData = storage.Buildings.Values;
            // Takes the first definition whose type and level both match; for example, a Reactor
            // at level 3 needs a definition with Reactor and Level 3, or the build fails with
            // content not found.
            var buildingContent = constantsData.FirstOrDefault(building => 
                building.BuildingTypeType == buildingCommand.MetaType && building.Level == buildingCommand.Level);
            
            if (buildingContent == null)
            {
                // OnError is invoked before RemoveCommandCallbacks; in the other order, the
                // caller's error callback would already be replaced by the logging stub.
                command.OnError.Invoke("ERROR_BUILDING_CONTENT_NOT_FOUND");
                RemoveCommandCallbacks(buildingCommand);
                return false;
            }

            // Rejects only when the required user level is above the user's current level, so
            // equal levels pass.
            if (buildingContent.UserLevel > userInfo.Level.CurrentValue)
            {
                command.OnError.Invoke("ERROR_BUILDING_SMALL_USER_LEVEL");
                RemoveCommandCallbacks(buildingCommand);
                return false;
            }

            // A null TechnologyId means the definition needs no technology.
            if (buildingContent.TechnologyId != null && !userInfo.IsTechnologyLearned(buildingContent.TechnologyId.Id))
            {
                command.OnError.Invoke("ERROR_BUILDING_NO_TECHNOLOGY");
                RemoveCommandCallbacks(buildingCommand);
                return false;
            }
            
            var price = buildingContent.Price;    
            // Converts the definition's price into the money counts that are both checked against
            // the balance and later spent.
            var spentMoneys = UserInfo.MoneyCount.CreateFromServerMoneyCounts(price, 0f);
            var missingMoneys = userInfo.GetMissingMoney(spentMoneys);
            // Any entry in the missing-money collection rejects the build.
            if (missingMoneys.Count > 0)
            {
                command.OnError.Invoke("ERROR_BUILDING_NOT_ENOUGH_MONEY");
                RemoveCommandCallbacks(buildingCommand);
                return false;
            }

            if (ShouldUpdate("money", updateKeys))
            {
                userInfo.SpendMoney(spentMoneys);
            }

            if (ShouldUpdate("buildings", updateKeys))
            {
                if (buildingControllerGetters.ContainsKey(buildingCommand.MetaType))
                {
                    var getter = buildingControllerGetters[buildingCommand.MetaType];
                    getter.Invoke(userInfo).ForceUpdate(buildingContent.Id);
                }
                else
                {
                    Debug.LogError($"Cant find building controller -> {buildingCommand.MetaType}, add it in dictionary");
                }
            }

            // The success path never invokes OnSuccess; it replaces it with a no-op, so any later
            // call to the command's callbacks does nothing on success and only logs errors.
            RemoveCommandCallbacks(buildingCommand);
            return true;
        }

        private void RemoveCommandCallbacks(CommandBase command)
        {
            command.OnSuccess = _ => { };
            command.OnError = Debug.LogError;
        }
    }
}
