/*
 * Counts down to the PvP start while the PvP state is Prepare, then opens the fight-load screen.
 * While the component is enabled, state changes toggle the countdown and closing the
 * MissionPrepare screen hides the text. Text visibility goes through the animator bool
 * "isShowText". That bool is true only when the MissionPrepare screen is open, and it is switched
 * on by a delayed action rather than at once.
 */
namespace UI.Screens.FightPrepare.Pvp {
	using System;
	using global::Common.Scheduler;
	using Assets.Scripts.Common;
	using ServerSide;
	using ServerSide.UserInfoComponents;
	using UnityEngine;
	using UnityEngine.UI;

	[RequireComponent(typeof (Animator))]
	public class PvpPrepareTimer : MonoBehaviour {
		[SerializeField] private Text _timer;

		Animator _animator;
		Yarx.CompositeDisposable _subsctiptions;
		bool _isActive;
		/// <summary>
		/// Handle for the pending show-text action. It is disposed and cleared when the countdown
		/// stops.
		/// </summary>
		IScheduledAction _delayedEnablingTimer;

		void Awake(){
			_animator = GetComponent<Animator>();
		}

		void OnEnable(){
			var userInfo = UserInfo.GetUserInfo();
			 _subsctiptions = new Yarx.CompositeDisposable{
				 userInfo.PvpInformation.State.Subscribe(OnPvpStateChanged),
				 CommandsStreams.Main.Subscribe<ScreenType>("UIManager.closeScreen", OnCloseScreen)
			 };
		}

		void OnCloseScreen(ScreenType screenType){
			if (screenType == ScreenType.MissionPrepare){
				SetShowTextState(false);
			}
		}

		void OnDisable(){
			Utils.DisposeAndSetNull(ref _subsctiptions);
			// Besides dropping subscriptions, this hides any loader registered for this component.
			LoaderScreenController.HideLoader(this);
		}

		void Update(){
			if (_isActive){
				UserInfo userInfo = UserInfo.GetUserInfo();
				DateTime now = TimeManager.Get().Now;
				// The cast truncates toward zero. With 2.7 s left the text shows "2", and at 0.9 s
				// the result is 0, so the else branch starts the fight.
				var deltaTime = (int) (userInfo.PvpInformation.StartTime.CurrentValue - now).TotalSeconds;
				if (deltaTime > 0){
					_timer.text = deltaTime.ToString();
				} else{
					// Deactivating first clears _isActive, so later Updates do not open FightLoad
					// again.
					SetActive(false);
					// The cached splash context is switched to FightLoad, and a fresh context
					// built from its game mode is passed to the opened screen.
					userInfo.CachedSplashScreenContext.ScreenType = ScreenType.FightLoad;
					UIManager.OpenScreen(ScreenType.FightLoad, 
						userInfo.CachedSplashScreenContext.Create(userInfo.CachedSplashScreenContext.GameMode));
				}
			}
		}

		void OnPvpStateChanged(PvpInfo.StateType pvpState){
			// Every state other than Waiting publishes the before-fight event, Prepare included.
			// Only Prepare then starts the countdown.
			if (pvpState != PvpInfo.StateType.Waiting){
				CommandsStreams.Main.OnNext("FightPrepareScreen.EventOnBeforeFight");
			}
			SetActive(pvpState == PvpInfo.StateType.Prepare);
		}

		void SetActive(bool isActive){
			_isActive = isActive;
			if (isActive){
				Action action = delegate{ SetShowTextState(true); };
				// The show-text step is queued on the scheduler through a command with a delay of
				// 1f, instead of running immediately.
				_delayedEnablingTimer = ScheduledActionFactory.CreateDelayedAction(action, 1f);
				CommandsStreams.Main.OnNext("SchedulerBehaviour.ScheduleAction", _delayedEnablingTimer);
			} else{
				Utils.DisposeAndSetNull(ref _delayedEnablingTimer);
				SetShowTextState(false);
			}
		}

		void SetShowTextState(bool isActive){
			 // Text is shown only when it is requested and the MissionPrepare screen is currently
			 // open.
			 bool missionPrepareDialogUsed = UIManager.GetOpenedScreens().Contains(ScreenType.MissionPrepare);
			_animator.SetBool("isShowText",  isActive && missionPrepareDialogUsed);
		}
	}
}
