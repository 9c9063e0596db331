/*
 * Forwards a single drone slot id to DroneController.CollectResources; other command types return
 * false, and neither path invokes a command callback.
 */
using System.Collections.Generic;
using ServerSide.Commands;
using UI.Screens.Mine.Drones;

namespace ServerSide.Handlers
{
  public class DroneCollectHandler : BaseHandler
  {
    public override bool Handle(CommandBase command, HashSet<string> updateKeys = null)
    {
      var droneCollectCommand = command as DroneCollectCommand;
      if (droneCollectCommand == null)
      {
        return false;
      }

      DroneController.CollectResources(droneCollectCommand.DroneSlotId);
      return true;
    }
  }
}
