/*
 * Receives the observable state of a newly selected drone.
 */
using Yarx.Subjects;

namespace UI.Screens.Mine.Drones
{
    public interface IDroneStateObserver
    {
        void OnSelectedNewDrone(UnityBehavior<DroneState> droneState);
    }
}
