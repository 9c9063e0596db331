/*
 * Drives the drone screen's Animator by turning the selected drone's state into the DroneState
 * integer parameter each time that state changes. Sent drones are split further by target type,
 * and idle states use a separate value in upgrade mode. GetAnimatorState is virtual, so subclasses
 * can remap states.
 */
using System;
using UnityEngine;

namespace UI.Screens.Mine.Drones
{
    public class DroneScreenAnimatorController : DroneScreenComponentBase
    {
        protected const string SCREEN_STATE_INT = "DroneState";
        [SerializeField]
        protected Animator _animator;

        protected override void OnSelectedDroneStateChanged(DroneState droneState)
        {
            base.OnSelectedDroneStateChanged(droneState);
            int animatorState = GetAnimatorState(droneState);
            _animator.SetInteger(SCREEN_STATE_INT, animatorState);
        }

        protected virtual int GetAnimatorState(DroneState droneState)
        {
            switch (droneState)
            {
                case DroneState.Unknown:
                case DroneState.Default:
                case DroneState.AvailableToSend:
                {
                    // Idle states share one layout: 6 in upgrade mode, 0 when a globe point is
                    // set.
                    return _isUpgradeMode ? 6 : 0;
                }

                case DroneState.Sended:
                {
                    ServerSide.UserInfoComponents.DroneInfo droneInfo = _droneController.GetDroneInfo(_selectedDroneId);
                    if (droneInfo == null)
                    {
                        Debug.LogError($"Cant find drone with id {_selectedDroneId}");
                        // A missing drone falls back to 3, the same value a mine target gets.
                        return 3;
                    }

                    return droneInfo.Target == ServerSide.UserInfoComponents.DronePointType.Stash ? 1 :
                           droneInfo.Target == ServerSide.UserInfoComponents.DronePointType.FailedTerror ? 9 : 3;
                }

                case DroneState.AvailableToBuy:
                case DroneState.NotAvailableToBuy:
                    return 2;
                
                case DroneState.NeedUnloadingMine:
                    return 4;
                
                case DroneState.NeedUnloadingStash:
                    return 5;
                case DroneState.NeedUnloadingFailedTerror:
                    return 10;
                default:
                    // Any DroneState not listed here throws, so a new enum value needs its own
                    // case.
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
