/*
 * Animator control for a stash reward-point screen. It adds two states: one for no drone sent and
 * one for a drone on its way. It also drives a "NoUse" flag from helicopter distance.
 * Selected-drone state changes are passed on to the base class only while no drone is flying to
 * this point, so the sent state shown is not overwritten.
 */
using ServerData;
using ServerSide;
using Yarx;
using Object = UnityEngine.Object;

namespace UI.Screens.Mine.Drones
{
    public class StashScreenAnimatorController : DroneScreenAnimatorController
    {
        private const int DEFAULT_STASH_STATE = 7;
        private const int HAS_SENDED_DRONE_STATE = 8;

        private IRewardDronePoint _rewardPoint;

        public override void Initialize(DroneController droneController, UserInfo userInfo, GlobePoints globePoint,
            Storage storage, bool isUpgradeMode)
        {
            // The override OnSelectedDroneStateChanged reads _rewardPoint, so it is set before the
            // base initialization runs.
            _rewardPoint = DroneRewardPointScreen.GetRewardPoint(userInfo, globePoint.Id);
            base.Initialize(droneController, userInfo, globePoint, storage, isUpgradeMode);
            _subscriptions.Add(CommandsStreams.Main.Subscribe("DroneScreenEvents.DroneSended", OnDroneSended));
            // Each helicopter distance change re-evaluates the NoUse flag.
            _subscriptions.Add(userInfo.HelicopterDistance.Subscribe(OnDistanceChanged));
            // The initial state shows whether a drone was already sent to this point before the
            // screen opened.
            var animatorState = droneController.HasntSendedDronesToPoint(_rewardPoint)
                ? DEFAULT_STASH_STATE
                : HAS_SENDED_DRONE_STATE;
            _animator.SetInteger(SCREEN_STATE_INT, animatorState);
        }

        protected override void OnSelectedDroneStateChanged(DroneState droneState)
        {
            var isDroneFlightToPoint = !_droneController.HasntSendedDronesToPoint(_rewardPoint);
            // While a drone is flying here, selection changes leave the animator in
            // HAS_SENDED_DRONE_STATE.
            if (!isDroneFlightToPoint)
            {
                base.OnSelectedDroneStateChanged(droneState);
            }
        }

        private void OnDistanceChanged(int distance)
        {
            var isTooFarPlace = MineStateController.IsEnoughDistance(_userInfo, _globePoint);
            // NoUse is set to the negation of IsEnoughDistance for this globe point.
            _animator.SetBool("NoUse", !isTooFarPlace);
        }

        /// <summary>
        /// Switches to the sent state as soon as a send is announced, without waiting for server
        /// data.
        /// </summary>
        private void OnDroneSended()
        {
            _animator.SetInteger(SCREEN_STATE_INT, HAS_SENDED_DRONE_STATE);
        }
    }
}
