/*
 * Runs the mine info screen for one globe point. It looks up the player's mine at that point and
 * builds one drone controller that the buy, delivery and collect panels share. It also builds a
 * state controller whose state stream feeds both the information panel and the animator. Over the
 * main command stream it answers the has-sent-drone query and reacts to the fight command with
 * notifications. Controllers and subscriptions are created in InitWithContext and released in
 * OnDisable, so the screen has to be initialized again after it is re-enabled.
 */
using System;
using ServerData;
using ServerSide;
using UI.Screens.Mine;
using UI.Screens.Mine.Drones;
using Common.Scheduler;
using UnityEngine;
using Yarx;
using Yarx.Subjects;
using System.Linq;
using ServerSide.UserInfoComponents;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;

namespace UI.Screens.Mine
{
	[UiScreen(Type = ScreenType.MineInfo)]
	public class MineScreen : MonoBehaviour, IInitWithContext
	{
		[SerializeField] private Animator _animator;
		[SerializeField] private MineInformation _mineInformation;
		[SerializeField] private DroneSelection _droneSelection;
		[SerializeField] private Drones.BuyDroneComponent _buyDrone;
		[SerializeField] private Drones.DroneDeliveryInformation _droneDeliveryInformation;
		[SerializeField] private Drones.SendDroneCollectMinedResources _sendDroneCollectMinedResources;

		private MineStateController _mineStateController;
		private CompositeDisposable _subscriptions;
		private DroneController _droneController;
		private MineInfo _mineInfo;
		/// <summary>
		/// Command name under which an open screen instance answers the static HasSendedDrone
		/// query.
		/// </summary>
		private static string EVENT_HAS_SENDED_DRONE = "MineScreen.HasSendedDrone";

		public void InitWithContext(object context)
		{
			var point = context.GetFromContext<GlobePoints>();
			var userInfo = AuthServer.Get().UserInfo.CurrentValue;
			var storage = Storage.GetStorage();
			// The globe point must already have an entry in the user's mines for this lookup.
			_mineInfo = userInfo.Mines.UserPointByGlobePointId[point.Id];
			// The drone controller has to exist before the state controller, which receives it in
			// its constructor.
			InitializeDroneRelatedComponents(userInfo, storage, _mineInfo, point);
			_mineStateController = new MineStateController(userInfo, point, _droneController);
			_mineInformation.Intialize(storage, userInfo, point, _mineStateController.CurrentState);
			_subscriptions = new CompositeDisposable
			{
				_mineStateController.CurrentState.Subscribe(OnMineStateChanged),
				CommandsStreams.Main.Subscribe<GlobePoints>("GlobePoint.fight", OnFight),
				CommandsStreams.Main.Subscribe<Action<bool>>(EVENT_HAS_SENDED_DRONE, HasSendedDrone),
			};
			// The subscriptions are made before this first check, so the first computed state
			// reaches OnMineStateChanged and the information panel.
			_mineStateController.CheckStateUpdate();
			_droneSelection.Initialize(_droneController);

			// The interface refresh is sent now and sent again on the next frame through the
			// scheduler.
			CommandsStreams.Main.OnNext("StoryController.EventRefreshInterfaceMap");
			var actionToNextFrame = ScheduledActionFactory.CreateNextFrameAction(() =>
			{
				CommandsStreams.Main.OnNext("StoryController.EventRefreshInterfaceMap");
			});
			CommandsStreams.Main.OnNext("SchedulerBehaviour.ScheduleAction", actionToNextFrame);
		}

		private void HasSendedDrone(Action<bool> setResultCallback)
		{
			var userInfo = UserInfo.GetUserInfo();
			// True when any drone is in flight with a Mine target whose point id equals this
			// screen's mine id.
			var result = userInfo.Drones.DroneInfos.Any(drone =>
			{
				return
					drone.IsInFlight &&
					drone.Target == DronePointType.Mine &&
					drone.TargetPointId == _mineInfo.Id;
			});
			setResultCallback(result);
		}

		/// <summary>
		/// Publishes a callback on the command stream and returns the value written into it. If no
		/// subscriber sets the value before OnNext returns, the result stays false.
		/// </summary>
		public static bool HasSendedDrone()
		{
			bool result = false;
			CommandsStreams.Main.OnNext<Action<bool>>(EVENT_HAS_SENDED_DRONE, (bool value) => { result = value; });
			return result;
		}

		/// <summary>
		/// With mined resources, this only notifies when no free drone is found (id -1). With
		/// nothing mined, it notifies that there are no resources. Nothing happens before the drone
		/// controller exists.
		/// </summary>
		private void OnFight(GlobePoints point)
		{
			if (_droneController != null)
			{
				if (_mineInfo.MinedCount.CurrentValue > 0)
				{
					var droneId = _droneController.GetFirstDroneIdNotBusyWithBestLevel();
					if (droneId == -1)
					{
						var msg = GeneratorUtils.GetPhrase(Storage.GetStorage(), "NoDronesText");
						UIManager.OpenScreen(ScreenType.Notification, Utils.WrapToContext(msg));
					}
				}
				else
				{
					var msg = GeneratorUtils.GetPhrase(Storage.GetStorage(), "NotifyNoRes");
					UIManager.OpenScreen(ScreenType.Notification, Utils.WrapToContext(msg));
				}
			}
		}

		private void InitializeDroneRelatedComponents(UserInfo userInfo, Storage storage, MineInfo mineInfo,
			GlobePoints globePoints)
		{
			// This single controller instance is handed to all three drone panels.
			_droneController = new DroneController(
				storage, userInfo, mineInfo, false, null);

			_buyDrone.Initialize(_droneController, userInfo, globePoints, storage, false);
			_droneDeliveryInformation.Initialize(_droneController, userInfo, globePoints, storage, false);
			_sendDroneCollectMinedResources.Initialize(_droneController, userInfo, globePoints, storage, false);
		}

		private void OnMineStateChanged(MineScreenState mineState)
		{
			// When the helicopter distance is too short, the animator gets NoUse and drone state
			// 0. Every other state is sent as its integer enum value.
			if (mineState == MineScreenState.NotEnoughtHelicopterDistance)
			{
				_animator.SetBool("NoUse", true);
				_animator.SetInteger("DroneState", 0);
				return;
			}

			_animator.SetBool("NoUse", false);
			_animator.SetInteger("DroneState", (int) mineState);
		}

		/// <summary>
		/// Disposes the screen-owned controllers and subscriptions and nulls their fields, then
		/// disposes the three drone panels directly.
		/// </summary>
		void OnDisable()
		{
			Utils.DisposeAndSetNull(ref _subscriptions);
			Utils.DisposeAndSetNull(ref _mineStateController);
			Utils.DisposeAndSetNull(ref _droneController);
			_droneDeliveryInformation.Dispose();
			_sendDroneCollectMinedResources.Dispose();
			_buyDrone.Dispose();
		}
	}
}
