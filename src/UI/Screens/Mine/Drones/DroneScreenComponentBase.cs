/*
 * Base for drone screen panels. Initialize stores the shared controller, user data, globe point
 * and mode, and subscribes to EVENT_DRONE_SELECTED. Each selection moves a single state
 * subscription to the newly selected drone. Derived panels react by overriding OnSelectedDrone or
 * OnSelectedDroneStateChanged. Dispose drops both subscriptions.
 */
using System;
using Assets.Scripts.Common;
using UnityEngine;
using Yarx;
using Yarx.Subjects;

namespace UI.Screens.Mine.Drones
{
    public abstract class DroneScreenComponentBase : MonoBehaviour, IDroneScreenComponent
    {
        protected CompositeDisposable _subscriptions;

        protected DroneController     _droneController;
        protected ServerSide.UserInfo _userInfo;
        protected ServerData.Storage  _storage;
        protected ServerData.GlobePoints   _globePoint;
        protected int                 _selectedDroneId;
        protected bool                _isUpgradeMode;
        private   IDisposable         _droneStateSubscription;

        public virtual void Initialize(DroneController droneController, ServerSide.UserInfo userInfo, ServerData.GlobePoints globePoint, ServerData.Storage storage, bool isUpgradeMode)
        {
            _globePoint         = globePoint;
            _userInfo           = userInfo;
            _storage            = storage;
            _droneController    = droneController;
            _isUpgradeMode      = isUpgradeMode;
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<int>(DroneScreenEvents.EVENT_DRONE_SELECTED, OnSelectedDrone)
            };
        }

        protected virtual void OnSelectedDrone(int droneId)
        {
            // Only one drone's state is followed at a time; the previous subscription is dropped
            // before switching.
            _droneStateSubscription?.Dispose();
            _selectedDroneId = droneId;
            UnityBehavior<DroneState> droneState = _droneController.GetDroneState(droneId);
            // If the controller has no state for this id, nothing is subscribed, and state
            // callbacks stop until another drone is selected.
            if (droneState != null)
            {
                _droneStateSubscription = droneState.Subscribe(OnSelectedDroneStateChanged);
            }
        }

        protected virtual void OnSelectedDroneStateChanged(DroneState droneState)
        { }

        public void Dispose()
        {
            Utils.DisposeAndSetNull(ref _droneStateSubscription);
            Utils.DisposeAndSetNull(ref _subscriptions);
        }
    }
}
