/*
 * Event keys for CommandsStreams.Main on the drone screen. DroneSelection publishes
 * EVENT_DRONE_SELECTED and EVENT_SEND_DRONE with a drone id, and listens for EVENT_SELECT_DRONE.
 */
namespace UI.Screens.Mine.Drones
{
    public class DroneScreenEvents
    {
        public const string EVENT_SELECT_DRONE                  = "DroneScreenEvents.SelectDrone";
        public const string EVENT_DRONE_SELECTED                = "DroneScreenEvents.SelectedDrone";
        public const string EVENT_SEND_DRONE                    = "DroneScreenEvents.SendDrone";
        public const string EVENT_SEND_SELECTED_OR_FIRST_AVAILABLE = "DroneScreenEvents.SendSelectedOrFirstAvailable";
        public const string EVENT_DRONE_SENDED                  = "DroneScreenEvents.DroneSended";
    }
}
