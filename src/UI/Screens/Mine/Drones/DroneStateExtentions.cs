/*
 * Marks the three unloading states; DroneSelection uses this to turn a tap on such a drone into a
 * collect command.
 */
namespace UI.Screens.Mine.Drones
{
    public static class DroneStateExtentions
    {
        public static bool IsUnloadingState(this DroneState droneState)
        {
            switch (droneState)
            {
                case DroneState.NeedUnloadingMine:
                case DroneState.NeedUnloadingStash:
                case DroneState.NeedUnloadingFailedTerror:
                    return true;
                    
                default:
                    return false;
            }
        }
    }
}
