/*
 * Passes the command's slots to DroneController.CollectResources and returns true; a command of
 * another type just returns false, without logging or calling callbacks.
 */
using ServerSide.Commands;
using System.Collections.Generic;
using UI.Screens.Mine.Drones;

namespace ServerSide.Handlers
{
  public class DroneCollectAllHandler : BaseHandler
  {
    public override bool Handle(CommandBase command, HashSet<string> updateKeys = null)
    {
      var droneCollectAllCommand = command as DroneCollectAllCommand;
      if (droneCollectAllCommand == null)
      {
        return false;
      }

      DroneController.CollectResources(droneCollectAllCommand.Slots);
      return true;
    }
  }
}
