/*
 * Works out which drone stage the mine screen shows and publishes it through CurrentState, which
 * starts as Unknown. Mines or drones update commands, drone selection commands and any change of a
 * money count all re-run CheckStateUpdate. That method emits only when the computed state differs
 * from the current one. The state is chosen by checking, in order, helicopter distance, whether
 * the selected drone is bought, whether and where it flies, and whether it must unload. Dispose
 * ends all of these subscriptions.
 */
using System;
using ServerData;
using ServerSide;
using ServerSide.UserInfoComponents;
using UI.Screens.Mine.Drones;
using Yarx;
using Yarx.Subjects;
using Assets.Scripts.Common;

namespace UI.Screens.Mine
{
	public class MineStateController : IDisposable
	{
		public UnityBehavior<MineScreenState> CurrentState { get; private set; }
		private readonly UserInfo _userInfo;
		private readonly GlobePoints _globePoints;
		private readonly DroneController _droneController;
		/// <summary>
		/// The selected drone is id 0 until a selection command arrives.
		/// </summary>
		private int _selectedDroneId = 0;
		private readonly CompositeDisposable _subscriptions = new CompositeDisposable();

		public MineStateController(
			UserInfo userInfo,
			GlobePoints globePoints,
			DroneController droneController)
		{
			_droneController = droneController;
			CurrentState = new UnityBehavior<MineScreenState>(MineScreenState.Unknown);
			_globePoints = globePoints;
			_userInfo = userInfo;

			_subscriptions.Add(CommandsStreams.Main.Subscribe("MinesServerInformations.Updated", CheckStateUpdate));
			_subscriptions.Add(CommandsStreams.Main.Subscribe("DronesServerInformations.Updated", CheckStateUpdate));
			_subscriptions.Add(
				CommandsStreams.Main.Subscribe<int>("DroneScreenEvents.SelectedDrone", OnSelectDrone));
			foreach (var moneyCount in userInfo.Money)
			{
				_subscriptions.Add(
					moneyCount.Count.Subscribe((int count) => { CheckStateUpdate(); })
				);
			}
		}

		void OnSelectDrone(int selectedDroneId)
		{
			_selectedDroneId = selectedDroneId;
			CheckStateUpdate();
		}

		public void Dispose()
		{
			_subscriptions.Dispose();
		}

		public void CheckStateUpdate()
		{
			var currentState = CurrentState.CurrentValue;
			var newState = GetCurrentScreenState();
			// Emitting only on change stops repeated triggers, such as every money tick, from
			// re-notifying subscribers with the same state.
			if (newState != currentState)
			{
				CurrentState.OnNext(newState);
			}
		}

		private MineScreenState GetCurrentScreenState()
		{
			var isNotEnoughDistance = !IsEnoughDistance(_userInfo, _globePoints);

			if (isNotEnoughDistance)
			{
				return MineScreenState.NotEnoughtHelicopterDistance;
			}

			if (!_droneController.IsDroneBought(_selectedDroneId))
			{
				return MineScreenState.BuyDroneState;
			}

			var droneInfo = _droneController.GetDroneInfo(_selectedDroneId);
			if (droneInfo.IsInFlight)
			{
				// For Stash, IsFlightTo separates the outbound flight from the return to base. Any
				// target other than Mine or Stash maps to the failed-terror flight state.
				switch (droneInfo.Target)
				{
					case DronePointType.Mine:
						return MineScreenState.DroneInProgressToMine;
					case DronePointType.Stash:
						return droneInfo.IsFlightTo
							? MineScreenState.DroneInProgressToStash
							: MineScreenState.DroneInProgressFromStashToBase;
					default:
						return MineScreenState.DroneInProgressToFailedTerror;
				}
			}

			if (droneInfo.IsNeedUnload)
			{
				// Unlike the flight case, an unload target outside the three known types throws.
				switch (droneInfo.Target)
				{
					case DronePointType.Mine:
						return MineScreenState.WaitUnloadMine;
					case DronePointType.Stash:
						return MineScreenState.WaitUnloadStash;
					case DronePointType.FailedTerror:
						return MineScreenState.WaitUnloadFailedTerror;
					default:
						throw new ArgumentOutOfRangeException();
				}
			}

			return MineScreenState.DroneEmpty;
		}

		public static bool IsEnoughDistance(UserInfo userInfo, GlobePoints globePoints)
		{
			var operativeDistance = HelicopterUtils.GetHelicopterModifiedDistance();
			// Distance counts as enough only when it is strictly below the modified helicopter
			// distance. E.g. with an operative distance of 50, a point at 50 is out of range and
			// one at 49.9 is in range.
			var isNotEnoughDistance = (globePoints.Distance >= operativeDistance);
			return !isNotEnoughDistance;
		}
	}
}
