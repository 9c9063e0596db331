/*
 * Handles drone-screen commands that send a drone to collect one stash. Initialize stores the
 * controller and stash id and subscribes to three commands: remember a selection, send a given
 * drone, and send the selected or first free drone. Before DroneController.SendCollect is called
 * and DroneSended announced, a send checks that the drone exists and is empty, confirms through a
 * popup if warehouse capacity is short, and refuses if a drone is already heading to the
 * controller's reward point. Initialize must run before any command arrives.
 */
namespace UI.Screens.Mine.Drones {
	using System;

	using Assets.Scripts.Common;
	using Assets.Scripts.ServerData;
	using ServerData;

	using ServerSide;
	using ServerSide.UserInfoComponents;

	using Tools;

	using UI.Screens.Tasks;

	using UnityEngine;

	public class SendDroneCollectStash : IDisposable{
		Yarx.CompositeDisposable _subscriptions;

		DroneController _droneController;
		/// <summary>
		/// Stays 0 until a SelectedDrone command arrives, and SendDrone rejects 0.
		/// </summary>
		int _selectedDroneId;
		int _stashId;

		public void Initialize(DroneController droneController, int stashId){
			_stashId = stashId;
			_droneController = droneController;
			_subscriptions = new Yarx.CompositeDisposable{
				CommandsStreams.Main.Subscribe<int>("DroneScreenEvents.SendDrone", SendDrone),
				CommandsStreams.Main.Subscribe("DroneScreenEvents.SendSelectedOrFirstAvailable", SendSelectedOrFirstNotBusyDrone),
				CommandsStreams.Main.Subscribe<int>("DroneScreenEvents.SelectedDrone", OnSelectedDrone),
			};
		}

		void OnSelectedDrone(int droneId){
			_selectedDroneId = droneId;
		}

		void SendSelectedOrFirstNotBusyDrone(){
			DroneInfo selectedDrone = _droneController.GetDroneInfo(_selectedDroneId);
			// The selected drone is used only if it exists and is not in flight. Otherwise the
			// controller supplies its best-level free drone, and -1 means none, so nothing is sent
			// or reselected.
			bool selectedDroneIsFree = selectedDrone != null && !selectedDrone.IsInFlight;
			int droneIdToSend = selectedDroneIsFree
				? _selectedDroneId
				: _droneController.GetFirstDroneIdNotBusyWithBestLevel();
			if (droneIdToSend != -1){
				SendDrone(droneIdToSend);
				// After a send, the screen is told to select the id the controller now ranks best.
				CommandsStreams.Main.OnNext("DroneScreenEvents.SelectDrone", _droneController.GetBestIdToSelection());
			}
		}

		void SendDrone(int droneId){
			// Ids of 0 or below, and calls made before Initialize, are only logged.
			if (_droneController != null && droneId > 0){
				DroneInfo droneInfo = _droneController.GetDroneInfo(droneId);
				// A missing drone or one still holding resources triggers the collect-first
				// notification instead of a send.
				if (droneInfo == null || droneInfo.ResourceCount > 0){
					string warningString = Storage.GetStorage().GetPhrase("ShouldCollectResourcesFirst");
					UIManager.OpenScreen(ScreenType.Notification, Utils.WrapToContext(warningString));
				} else {
					bool hasEnoughWarehouse = WarehouseHelper.IsEnoughCapacityInWarehouse(droneInfo); 
					if (!hasEnoughWarehouse){
						ShowWarehouseNotification(droneId);
						
					}
					else {
						SendCollectStash(droneId);
					}
				}
			} else{
				Debug.LogWarningFormat("Cant send drone. DroneId {0}, StashId {1}", droneId, _stashId);
			}
		}

		void ShowWarehouseNotification(int droneId){
			// Confirming sends the drone despite low capacity. Declining does nothing.
			Action yesAction = () => SendCollectStash(droneId);
			// Popup texts come from the "Drone" entry of the warehouse limit phrases, under the
			// keys title, content, yes and no.
			var status = AdminInfo.WarehouseLimitPhrases["Drone"];
			PopupArgs popupArgs = new PopupArgs(yesAction, () => { }, status["title"], status["content"]){
				ButtonYesPhrase = status["yes"],
				ButtonNoPhrase = status["no"]
			};
			UIManager.OpenScreen(ScreenType.PopupScreen, popupArgs);
		}

		void SendCollectStash(int droneId){
			// The busy check uses the controller's RewardPoint, not the stash id, to decide
			// whether another drone is already on the way.
			if (_droneController.HasntSendedDronesToPoint(_droneController.RewardPoint)){
				DroneController.SendCollect(_stashId, droneId, DronePointType.Stash);
				CommandsStreams.Main.OnNext("DroneScreenEvents.DroneSended");
			} else{
				string warningString = Storage.GetStorage().GetPhrase("AnotherDroneIsGoingToStash");
				UIManager.OpenScreen(ScreenType.Notification, Utils.WrapToContext(warningString));
			}
		}

		#region IDisposable implementation

		public void Dispose(){
			Utils.DisposeAndSetNull(ref _subscriptions);
		}

		#endregion
	}
}
