/*
 * A disposable drone screen part, set up with the controller, user, globe point, storage and
 * upgrade mode.
 */
using System;
using ServerData;
using ServerSide;


namespace UI.Screens.Mine.Drones
{
    public interface IDroneScreenComponent : IDisposable
    {
        void Initialize(DroneController droneController, UserInfo userInfo, GlobePoints globePoint, Storage storage, bool isUpgradeMode);
    }
}
