/*
 * Sends a drone to collect from a built mine. After checking that the mine exists, is built and
 * has capacity, and that the slot's drone exists and is idle, it takes as much mined resource as
 * the drone can carry and starts the drone's flight with that load. Each failed check raises
 * OnError; success raises no callback, and every path then clears both callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ServerData;
using ServerSide.Commands;
using ServerSide.UserInfoComponents;
using UI.Screens.BaseMission;
using UnityEngine;

namespace ServerSide.Handlers
{
  public class MinesCollectHandler : BaseHandler
  {
    public override bool Handle(CommandBase command, HashSet<string> updateKeys)
    {
      var mineCommand = command as MinesCollectCommand;

      if (mineCommand == null)
      {
        Debug.LogError("Wrong command type");
        return false;
      }

      var result = false;
      var storage = Storage.GetStorage();
      var userInfo = AuthServer.Get().UserInfo.CurrentValue;
      var mine = userInfo.Mines.Points.FirstOrDefault(m => m.Id == mineCommand.MineId);
      if (mine != null)
      {
        if (mine.IsMineBuilded.CurrentValue)
        {
          if (mine.Capacity == 0)
          {
            command.OnError("ERROR_MINE_EMPTY");
          }
          else
          {
            var drone = userInfo.Drones.DroneInfos.FirstOrDefault(d => d.Id == mineCommand.DroneSlotId);
            if (drone == null)
            {
              command.OnError("ERROR_DRONE_NOT_FOUND");
            }
            else if (drone.IsInFlight)
            {
              command.OnError("ERROR_DRONE_ALREADY_BUSY");
            }
            else
            {
              // The storage drone is matched by the user drone's level.
              var storageDrone = storage.Drones.FirstOrDefault(d => d.Value.Level == drone.Level);
              // The load is the smaller of the mined amount and the drone's capacity, so 30 mined
              // with a capacity of 20 sends 20.
              var count = Mathf.Min(mine.MinedCount.CurrentValue, storageDrone.Value.GetModifiedCapacity());
              userInfo.Mines.ForceCollectMined(mineCommand.MineId, count);
              var flightDuration = Mathf.RoundToInt(storageDrone.Value.GetFlySpeed());
              GlobePoint point = null;
              // The selected globe point is read right after this call, so the code relies on a
              // subscriber assigning it during OnNext; its distance feeds the flight.
              CommandsStreams.Main.OnNext("GlobeUIController.getSelectGlobePoint",
                  (Action<GlobePoint>) ((GlobePoint p) => { point = p; }));
              userInfo.Drones.ForceCollectMinedResource(mineCommand.DroneSlotId, mineCommand.MineId, count,
                  mine.MoneyCode, flightDuration, Mathf.RoundToInt(point.Data.Distance));
              result = true;
            }
          }
        }
        else
        {
          command.OnError("ERROR_MINE_NOT_BOUGHT");
        }
      }
      else
      {
        command.OnError("ERROR_MINE_NOT_FOUND");
      }

      mineCommand.OnSuccess = data => { };
      mineCommand.OnError = Debug.LogError;
      return result;
    }
  }
}
