/*
 * Tops up a money count as time passes: each full regen-rate period since a stored regen time adds
 * one unit, up to a cap, with rate and cap read from player skills. Setup waits for the user info
 * callback. After that, every regeneration moves the regen time forward and schedules the next one
 * on a main-thread coroutine. Resuming the app or changing the rate triggers this early.
 */
using System;
using Assets.Scripts.Common;
using Network;
using ServerData;
using UnityEngine;
using Yarx;
using Yarx.Subjects;

namespace ServerSide.UserInfoComponents
{
	public class RegenerativeMoneyCount : UserInfo.MoneyCount
	{
		private TimeManager _timeManager;
		private UnityBehavior<DateTime> _regenTime;
		private UnityBehavior<int> _regenRateSkill;
		private UnityBehavior<int> _capSkill;

		private CompositeDisposable _subscriptions;
		private IDisposable _regenTimeSubscription;

		private Coroutine _scheduledRegen;

		public readonly MoneyType MoneyType;

		public RegenerativeMoneyCount(MoneyType moneyType)
			: base(false, moneyType.Code.ToString(), 0)
		{
			MoneyType = moneyType;

			// OnGetUserInfo is handed over as a callback; until it runs, _timeManager and the
			// skills are null, so TimeToNextRegen and Regenerate need it first.
			CommandsStreams.Main.OnNext<Action<UserInfo>>("AuthServerBehaviour.getUserInfo", OnGetUserInfo);
		}

		public TimeSpan TimeToNextRegen
		{
			get
			{
				var timeSpan = _timeManager.Now - _regenTime.CurrentValue;
				// Goes negative once more than one period has passed since the regen time.
				return TimeSpan.FromSeconds(_regenRateSkill.CurrentValue) - timeSpan;
			}
		}

		private void OnGetUserInfo(UserInfo userInfo)
		{
			_timeManager = userInfo.TimeManager;
			if (!userInfo.ServerMoneyRegen.ContainsKey(MoneyType.Code))
			{
				// A missing entry starts the clock at the current time, so no units are added for
				// time before this.
				userInfo.ServerMoneyRegen[MoneyType.Code] = new UnityBehavior<DateTime>(_timeManager.Now);
			}

			_regenTime = userInfo.ServerMoneyRegen[MoneyType.Code];
			var regenerating = MoneyType.BehaviourAsRegenerating();
			_regenRateSkill = userInfo.GetSkill(regenerating.RegenSkill.Code);
			_capSkill = userInfo.GetSkill(regenerating.CapSkill.Code);

			_subscriptions = new CompositeDisposable
			{
				_regenRateSkill.Subscribe(regenRate => ScheduleNextRegen()),
				CommandsStreams.Main.Subscribe<bool>("AuthServerBehaviour.applicationPause", OnApplicationPause)
			};
			_regenTimeSubscription = _regenTime.Subscribe(OnRegenTimeChanged);
		}

		private void OnApplicationPause(bool isPaused)
		{
			if (!isPaused) Regenerate();
		}

		private void OnRegenTimeChanged(DateTime currentRegenTime, DateTime prevRegenTime)
		{
			Regenerate();
		}

		public override void Dispose()
		{
			Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _subscriptions);
			if (_regenTimeSubscription != null) _regenTimeSubscription.Dispose();
			_regenTimeSubscription = null;
			if (_scheduledRegen != null) DoOnMainThread.Instance.StopCoroutine(_scheduledRegen);
			_scheduledRegen = null;
			base.Dispose();
		}

		private void Regenerate()
		{
			var now = _timeManager.Now;
			var totalSeconds = (float) (now - _regenTime.CurrentValue).TotalSeconds;
			// Example: rate 60 s and 150 s elapsed give 2 units; with count 9 and cap 10 the count
			// becomes min(11, 10) = 10.
			var regenCount = Mathf.FloorToInt(totalSeconds / _regenRateSkill.CurrentValue);
			if (Count.CurrentValue < _capSkill.CurrentValue)
			{
				Count.OnNext(Mathf.Min(Count.CurrentValue + regenCount, _capSkill.CurrentValue));
			}

			// The leftover seconds short of a full period (30 s in that example) are kept by
			// setting the regen time to now minus them, so the next unit comes after the remaining
			// 30 s.
			var richerInParts = totalSeconds - _regenRateSkill.CurrentValue * regenCount;
			// Unsubscribing around the write keeps it from reaching OnRegenTimeChanged and
			// re-entering Regenerate.
			_regenTimeSubscription.Dispose();
			_regenTime.OnNext(now - TimeSpan.FromSeconds(richerInParts));
			_regenTimeSubscription = _regenTime.Subscribe(OnRegenTimeChanged);

			ScheduleNextRegen();
		}

		private void ScheduleNextRegen()
		{
			// Stopping the pending coroutine keeps at most one scheduled regeneration.
			if (_scheduledRegen != null) DoOnMainThread.Instance.StopCoroutine(_scheduledRegen);
			var delayInSeconds = (float) TimeToNextRegen.TotalSeconds;
			_scheduledRegen = Assets.Scripts.Common.Utils.StartRealtimeDelayedCoroutine(DoOnMainThread.Instance, delayInSeconds, Regenerate);
		}
	}
}
