/*
 * Screen for a single stash picked on the globe. InitWithContext finds the user's stash whose
 * PointId matches the context's GlobePoints and shows the remaining time and pooled reward views.
 * It then builds a DroneController for that stash and hands it to the drone sub-components. A
 * subscription to drone updates shows or hides the remaining-time label. OnDisable disposes the
 * controller, subscriptions and sub-components and forgets the stash, so each opening needs a new
 * InitWithContext.
 */
namespace UI.Screens.Mine {
	using Drones;

	using Assets.Scripts.Common;

	using Screens.MissionRewards;

	using ServerData;

	using ServerSide;
	using ServerSide.UserInfoComponents;

	using Tools;

	using UI.Screens.Common;

	using UnityEngine;
	using UnityEngine.UI;

	[UiScreen(Type = ScreenType.StashScreen)]
	public class StashScreen : MonoBehaviour, IInitWithContext {
		[SerializeField]
		DroneSelection _droneSelection;

		[SerializeField]
		Text _remainTime;

		[SerializeField]
		StashRewardItem _bonusView;

		[SerializeField]
		RectTransform _content;

		[SerializeField]
		DroneScreenAnimatorController _droneScreenAnimator;

		[SerializeField]
		DroneDeliveryInformation _droneDeliveryInformation;

		[SerializeField]
		BuyDroneComponent _buyDrone;

		/// <summary>
		/// Built in Awake from the _bonusView template under _content, with 4 passed as its size
		/// argument.
		/// </summary>
		MonoBehaviourPool<StashRewardItem> _bonusViewPool;
		Yarx.CompositeDisposable _subscriptions;

		StashInfo _currentStash;

		DroneController _droneController;
		/// <summary>
		/// One instance is reused across openings. It is initialized in InitWithContext and
		/// disposed in OnDisable.
		/// </summary>
		SendDroneCollectStash _sendDrone = new SendDroneCollectStash();

		void Awake() {
			_bonusViewPool = new MonoBehaviourPool<StashRewardItem>(_bonusView, _content, 4);
		}

		void OnDronesUpdated(){
			// The label shows when there is no controller or stash, or when no drone has been sent
			// to this stash. It is hidden while a drone is on its way there.
			bool canShow = _droneController == null || _currentStash == null || _droneController.HasntSendedDronesToPoint(_currentStash);
			_remainTime.gameObject.SetActive(canShow);
		}

		void OnDisable(){
			Utils.DisposeAndSetNull(ref _subscriptions);
			Utils.DisposeAndSetNull(ref _droneController);
			if (_sendDrone != null){
				_sendDrone.Dispose();
			}

			if (_buyDrone != null){
				_buyDrone.Dispose();
			}
			if (_droneDeliveryInformation != null){
				_droneDeliveryInformation.Dispose();
			}

			if (_droneScreenAnimator != null){
				_droneScreenAnimator.Dispose();
			}
			_currentStash = null;
		}

		public void InitWithContext(object context){
			GlobePoints globePoints = context.GetFromContext<GlobePoints>();
			UserInfo userInfo =  AuthServer.Get().UserInfo.CurrentValue;
			_currentStash = userInfo.Stashes.StashInfos
				.Find(stash => stash.PointId == globePoints.Id);
			// Remaining time is TimeEnd minus the current server time, formatted as hours and
			// minutes.
			_remainTime.text = _currentStash.TimeEnd.Subtract(TimeManager.Get().Now).ToHoursMinutesTimerString();
			// Views from a previous opening go back to the pool before the list is rebuilt.
			_bonusViewPool.ReleaseAll();
			for (int i = 0; i < _currentStash.Rewards.Items.Count; i++){
				ServerSide.Responces.BonusLogItem bonusLogItem = _currentStash.Rewards.Items[i];
				StashRewardItem rewardItem = _bonusViewPool.Take();
				// Sibling index i keeps the views in the same order as the reward list.
				rewardItem.transform.SetSiblingIndex(i);
				// Only the last reward is flagged as the chest. With 3 rewards, index 2 gets the
				// chest state.
				rewardItem.Initialize(bonusLogItem, i == _currentStash.Rewards.Items.Count - 1);
			}
			Storage storage = Storage.GetStorage();
			_droneController = new DroneController(storage, userInfo, null, false, _currentStash);
			_droneScreenAnimator.Initialize(_droneController, userInfo, globePoints, storage, false);
			_sendDrone.Initialize(_droneController, _currentStash.Id);
			_buyDrone.Initialize(_droneController, userInfo, globePoints, storage, false);
			_droneDeliveryInformation.Initialize(_droneController, userInfo, globePoints, storage, false);
			_droneSelection.Initialize(_droneController);
			_subscriptions = new Yarx.CompositeDisposable{
				CommandsStreams.Main.Subscribe("DronesServerInformations.Updated", OnDronesUpdated),
			};
			// Called directly once so the label is correct before the first update event arrives.
			OnDronesUpdated();
			
		}


	}
}
