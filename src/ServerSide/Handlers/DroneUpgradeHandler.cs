/*
 * Buys a drone for an empty slot or raises an existing drone by one level. It validates the slot
 * range, finds the storage drone for the next level and prices the purchase; if the user has
 * enough money, it spends it and sets the slot's level, each step behind its own update key. Every
 * exit after the type check raises OnSuccess or OnError once and then clears both callbacks.
 */
using System.Collections.Generic;
using System.Linq;
using ServerData;
using ServerSide.Commands;
using ServerSide.UserInfoComponents;
using UI.Screens.Mine.Drones;
using UnityEngine;

namespace ServerSide.Handlers
{
  public class DroneUpgradeHandler : BaseHandler
  {
    public override bool Handle(CommandBase command, HashSet<string> updateKeys)
    {
      var droneUpgradeCommand = command as DroneUpgradeCommand;
      if (droneUpgradeCommand == null)
      {
        Debug.LogError("Wrong command type");
        return false;
      }

      var storage = Storage.GetStorage();
      var userInfo = AuthServer.Get().UserInfo.CurrentValue;
      var droneInfo = userInfo.Drones.DroneInfos.FirstOrDefault(drone => drone.Id == droneUpgradeCommand.DroneSlotId);

      // Valid slots run from 1 to MinesSettings.DronesSlots inclusive: with 3 slots, ids 1, 2 and
      // 3 pass, while 0 and 4 fail.
      if (droneUpgradeCommand.DroneSlotId < 1 || droneUpgradeCommand.DroneSlotId > storage.MinesSettings.DronesSlots)
      {
        command.OnError("ERROR_BAD_SLOT");
        RemoveCommandCallbacks(command);
        return false;
      }

      // An empty slot means a first purchase, which targets level 1; otherwise the target is the
      // current level plus one, so level 2 becomes 3.
      var isSlotActive = droneInfo == null;
      var nextDroneLevel = isSlotActive ? 1 : droneInfo.Level + 1;
      var nextDrone = storage.Drones.Values.FirstOrDefault(drone => drone.Level == nextDroneLevel);
      if (nextDrone == null)
      {
        command.OnError("ERROR_DRONE_CONTENT_NOT_FOUND");
        RemoveCommandCallbacks(command);
        return false;
      }

      // A first purchase uses the calculated buying price as a single money count; an upgrade uses
      // the next level's storage price list.
      var neededMoneys = isSlotActive
        ? new List<UserInfo.MoneyCount> {DroneBuyingPriceCalculator.GetBuyingPriceAsMoneyCount(userInfo, storage)}
        : UserInfo.MoneyCount.CreateFromServerMoneyCounts(nextDrone.Price);

      var missingMoneys = userInfo.GetMissingMoney(neededMoneys);
      if (missingMoneys.Count == 0)
      {
        if (ShouldUpdate("money", updateKeys))
        {
          userInfo.SpendMoney(neededMoneys);
        }

        if (ShouldUpdate("drones", updateKeys))
        {
          userInfo.Drones.ForceDroneUpdateLevel(droneUpgradeCommand.DroneSlotId, nextDroneLevel);
        }

        // OnSuccess is raised on success, then the callbacks are cleared.
        command.OnSuccess(null);
        RemoveCommandCallbacks(command);
        return true;
      }

      command.OnError("ERROR_MINE_BUILD_NOT_ENOUGH_MONEY");
      RemoveCommandCallbacks(command);
      return false;
    }

    private void RemoveCommandCallbacks(CommandBase command)
    {
      command.OnSuccess = data => { };
      command.OnError = data => { };
    }
  }
}
