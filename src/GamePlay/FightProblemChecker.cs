/*
 * Detects a fight that has stalled by running two timers. FightProblemTimer runs while a
 * non-sniper fire button is held and restarts whenever a bullet owned by the player's unit
 * finishes. FightProblemAimLockTimer runs while the aim has no target lock. Cutscenes, a resurrect
 * offer and the reconnect screen pause both timers. When either one runs out, OnTimerEnd invokes
 * onTerminate, shows an OK popup that leaves the mission, freezes time and disposes the checker.
 * The owner must call Update every frame, since nothing else advances the timers.
 */
using System;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using Network;
using ServerData;
using UI.Screens;
using UI.Screens.Common;
using static UI.Screens.OkWindowPopup;
using UnityEngine;
using UnityEngine.SceneManagement;
using Content = UI.Screens.OkWindowPopup.Content;
using Yarx.Subjects;

namespace GamePlay
{
	public class FightProblemChecker : IDisposable
	{
		private Yarx.CompositeDisposable _subscriptions;
		private string _unitId;

        private readonly Storage          _storage;
		private readonly Action           _onTerminate;
		private          FightProblemTimer _timer;

		private FightProblemAimLockTimer _aimLockTimer;

		public FightProblemChecker(Action onTerminate)
		{
			_storage = Storage.GetStorage();
			_onTerminate = onTerminate;

			_subscriptions = new Yarx.CompositeDisposable
			{
				CommandsStreams.Main.Subscribe<bool, WeaponKinds>("PlayerController.fireButtonLocalStat", OnFireButtonLocal),
				CommandsStreams.Main.Subscribe("CutScenePlayer.eventCutScenePlayStarted", TimersPause),
				CommandsStreams.Main.Subscribe("TimelineCutScenePlayer.eventCutScenePlayStarted", TimersPause),
				CommandsStreams.Main.Subscribe("CutScenePlayer.eventCutScenePlayFinished", TimersContinue),
				CommandsStreams.Main.Subscribe("TimelineCutScenePlayer.eventCutScenePlayFinished", TimersContinue),
				CommandsStreams.Main.Subscribe<GameOverData>("Connector.gameOver", _ => Dispose()),
				CommandsStreams.Main.Subscribe<bool>("PlayerAimingManager.EventTargetLockState", OnAimLockStateChange),
				CommandsStreams.Main.Subscribe<OfferResurrectData>("Connector.offerResurrect", _ => TimersPause()),
				CommandsStreams.Main.Subscribe<ScreenType, bool>("UIManager.openScreen", (s, b) => OnOpenScreen(s)),
                CommandsStreams.Main.Subscribe<ScreenType, bool, object>("UIManager.openScreenWithContext", (s, b, c) => OnOpenScreen(s)),
                CommandsStreams.Main.Subscribe<ScreenType>("UIManager.closeScreen", OnCloseScreen),
            };
		}

		/// <summary>
		/// The player unit id is looked up on first use and then cached.
		/// </summary>
		private string UnitId
		{
			get { return _unitId ?? (_unitId = Unit.GetPlayerUnit().Id); }
		}

		/// <summary>
		/// Timers are created on first access, so a pause or Dispose may create them.
		/// </summary>
		private FightProblemTimer Timer
		{
			get { return _timer ?? (_timer = new FightProblemTimer(OnTimerEnd)); }
		}

		private FightProblemAimLockTimer AimLockTimer
		{
			get { return _aimLockTimer ?? (_aimLockTimer = new FightProblemAimLockTimer(OnTimerEnd)); }
		}

		private void OnOpenScreen(ScreenType screenType)
		{
			if (screenType == ScreenType.FightReconnectScreen)
			{
				TimersPause();
			}
		}

		private void OnCloseScreen(ScreenType screenType)
		{
			// Closing Resurrect resumes timers paused by the offerResurrect message.
			if (screenType == ScreenType.Resurrect || screenType == ScreenType.FightReconnectScreen)
			{
				TimersContinue();
			}
		}

		private void TimersPause()
		{
			Timer.Pause();
			AimLockTimer.Pause();
		}

		private void TimersContinue()
		{
			Timer.Continue();
			AimLockTimer.Continue();
		}

		private void TimersStop()
		{
			Timer.Stop();
			AimLockTimer.Stop();
		}

		private void OnFireButtonLocal(bool pressed, WeaponKinds weaponType)
		{
			if (weaponType == WeaponKinds.sniper_rifle)
			{
				return;
			}
			if (pressed)
			{
				Timer.StartIfNeeded();
			}
			else
			{
				// Releasing the button stops the timer into its cooldown, so a quick re-press
				// resumes it rather than starting over.
				Timer.Stop();
			}
		}

		public void OnBulletFinish(string ownerId)
		{
			if (!ownerId.Equals(UnitId))
			{
				return;
			}
			
			// Restart only restarts a running timer, so finishes while the button is up do
			// nothing.
			Timer.Restart();
		}

		private void OnAimLockStateChange(bool locked)
		{
			if (locked)
			{
				AimLockTimer.Stop();
			}
			else
			{
				AimLockTimer.Start();
			}
		}

		private void OnTimerEnd()
		{
			TimersStop();
			_onTerminate.SafeInvoke();
			var connectionLostScreenContent = new Content
			{
				Header = _storage.GetPhrase("PopupFightProblemTitle"),
				Body = _storage.GetPhrase("PopupFightProblemText")
			};
			Action okButtonClick = ExitFromFight;
			UIManager.OpenScreen(ScreenType.OkWindowPopup,
				Assets.Scripts.Common.Utils.WrapToContext(connectionLostScreenContent, okButtonClick),
				false, false);
			// Time is frozen under the popup; ExitFromFight sets the scale back to 1.
			Time.timeScale = 0;
			// Disposing drops every subscription, so later screen or cutscene events cannot resume
			// the timers.
			Dispose();
		}

		private void ExitFromFight()
		{
			CommandsStreams.Main.OnNext("StoryController.EventExitMission");
			CommandsStreams.Main.OnNext("Connector.exit");
			Time.timeScale = 1f;
		}

		public void Update()
		{
			Timer.Update();
			AimLockTimer.Update();
		}

		public void Dispose()
		{
			Timer.Stop();
			AimLockTimer.Stop();
			Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _subscriptions);
		}
	}
}
