/*
 * Tracks whether one globe point is under attack, using attack data the server sends through
 * Update. IsAttacked turns true once the attack start time has passed. If the start is still
 * ahead, a delayed action is handed to the scheduler to re-check just after it. Each state change
 * may play a sound when the globe screen is open, and asks the globe UI to refresh if this point
 * is the selected one.
 */
using System;
using System.Collections.Generic;
using AmfData;
using Assets.Scripts.Common;
using Common.Scheduler;
using BaseScene;
using ServerData;
using UI.Screens;
using UI.Screens.BaseMission;
using Yarx;
using Yarx.Subjects;
using Utils = Assets.Scripts.Common.Utils;

namespace ServerSide.UserInfoComponents
{
	public class AttackInformation : IDisposable
	{
		private readonly int _pointId;
		private CompositeDisposable _subscriptions = new CompositeDisposable();
		private IDisposable _isAttackedEnableTime;

		public AttackInformation(int pointId)
		{
			_pointId = pointId;

			IsAttacked = new UnityBehavior<bool>(false);
			// The subscription is owned by _subscriptions and ends in Dispose.
			_subscriptions.Add(IsAttacked.Subscribe(OnAttackStateChanged));
		}

		public int LeaderUnitId { get; private set; }

		public int MineFightId { get; private set; }

		public int FightIndex { get; private set; }

		public DateTime AttackTimeStart { get; private set; }

		public DateTime AttackTimeEnd { get; private set; }

		public int StolenValue { get; private set; }

		public Money.MoneyStruct BuyoutPrice { get; private set; }

		public UnityBehavior<bool> IsAttacked { get; private set; }

		private void OnAttackStateChanged(bool isAttacked)
		{
			if (isAttacked)
			{
				OnAppearNewPointUnderAttack();
			}
			RefreshGlobePoint();
		}

		public void Update(Dictionary<string, object> data)
		{
			LeaderUnitId = BaseComponentInfo.ParseInt(data, "leaderUnit");
			MineFightId = BaseComponentInfo.ParseInt(data, "mineFightId");
			FightIndex = BaseComponentInfo.ParseInt(data, "fightIndex");
			AttackTimeStart = TimeManager.GetServerDate(BaseComponentInfo.ParseDouble(data, "attackTimeStart"));
			AttackTimeEnd = TimeManager.GetServerDate(BaseComponentInfo.ParseDouble(data, "attackTimeEnd"));
			StolenValue = BaseComponentInfo.ParseInt(data, "stolenValue");

			object price;
			if (data.TryGetValue("buyoutPrice", out price))
			{
				var array = price as CMixArray;
				BuyoutPrice = new Money.MoneyStruct(Storage.GetStorage(), (int)array.Dynamic["moneyType"], (int)array.Dynamic["money"]);
			}

			// Any pending re-check from an earlier payload is dropped, so only the latest start
			// time is waited for.
			Utils.DisposeAndSetNull(ref _isAttackedEnableTime);

			var needWaitAttackStart = AttackTimeStart > TimeManager.Get().Now;
			if (needWaitAttackStart)
			{
				// 0.1 s is added so that at the re-check Now is already past the start, since the
				// check uses a strict comparison. A start 5 s ahead schedules the re-check after
				// 5.1 s.
				var time = (float)AttackTimeStart.Subtract(TimeManager.Get().Now).TotalSeconds + 0.1f;
				_isAttackedEnableTime = ScheduledActionFactory.CreateDelayedAction(UpdateIsAttackedState, time);
				CommandsStreams.Main.OnNext("SchedulerBehaviour.ScheduleAction", (IScheduledAction)_isAttackedEnableTime);
			}

			// Also runs at once, so an attack that has already started is shown without waiting.
			UpdateIsAttackedState();
		}

		private void OnAppearNewPointUnderAttack()
		{
			if (UIManager.GetOpenedScreens().Contains(ScreenType.GlobeScreen))
			{
				CommandsStreams.Main.OnNext("SoundManager.EventSoundAction", SoundManager.ActionE.MineAttacked);
			}
		}

		private void UpdateIsAttackedState()
		{
			// DefaultUtcTime marks an unset start; only a start after it and before now counts as
			// an attack.
			IsAttacked.OnNext(AttackTimeStart > Utils.DefaultUtcTime && AttackTimeStart < TimeManager.Get().Now);
		}

		private void RefreshGlobePoint()
		{
			GlobePoint globePoint = null;
			// The selected point comes back through a callback. If no handler answers during
			// OnNext, globePoint stays null and nothing is refreshed.
			CommandsStreams.Main.OnNext("GlobeUIController.getSelectGlobePoint", (System.Action<GlobePoint>)(point => { globePoint = point; }));
			if (globePoint != null && globePoint.Data.Id == _pointId)
			{
				CommandsStreams.Main.OnNext("GlobeUIController.refreshState");
			}
		}
		
		public void Dispose()
		{
			Utils.DisposeAndSetNull(ref _subscriptions);
		}
	}
}
