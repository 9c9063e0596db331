/*
 * Tracks which PvP size is active and keeps the last one in persistent prefs. On construction it
 * restores the stored size, pushes the schedule's current size, and sets a timer for the next
 * scheduled fight time. When the timer fires, it pushes the next size and schedules again, so
 * updates continue until Dispose or until the schedule has nothing left. Schedule dates are
 * compared in server time, which is local time manager time plus _timeOffset.
 */
using System;
using System.Linq;
using Assets.Scripts.Common;
using Common.Scheduler;
using ServerData;
using ServerSide.UserInfoComponents;
using Yarx;
using Yarx.Subjects;

namespace UI.Screens.FightLoadingPvp
{
	public class PvpSchedulerLogic : IDisposable
	{
		private const string PLAYER_PREFS_SIZE_ID_KEY = "PvpSchedullerLogic.LastPvpSizeID";

		private readonly IStorage _storage;
		private readonly IDataProvider _dataProvider;
		private readonly IPvpSchedule _pvpSchedule;
		private readonly IScheduler _scheduler;
		private readonly ITimeManager _timeManager;

		/// <summary>
		/// Added to the time manager's clock to get server time, and subtracted again to turn
		/// schedule times back into the clock used by the scheduler.
		/// </summary>
		private readonly TimeSpan _timeOffset;
		private readonly UnityBehavior<PvpSizes> _pvpSizeses;

		private CompositeDisposable _subscriptions;
		private IScheduledAction _scheduledAction;

		/// <summary>
		/// Order matters here. The behavior needs a value before the save subscription is attached,
		/// and that subscription must exist before the current size is pushed so the push gets
		/// persisted.
		/// </summary>
		public PvpSchedulerLogic(IStorage storage, IPvpSchedule pvpSchedule, IDataProvider dataProvider, IScheduler scheduler, ITimeManager timeManager, TimeSpan timeOffset)
		{
			_storage = storage;
			_pvpSchedule = pvpSchedule;
			_dataProvider = dataProvider;
			_scheduler = scheduler;
			_timeManager = timeManager;
			_timeOffset = timeOffset;

			_pvpSizeses = new UnityBehavior<PvpSizes>(LoadFromPrefs());
			_subscriptions = new CompositeDisposable{PvpSizeses.Subscribe(OnChanged)};

			PvpSizes pvpSize = pvpSchedule.GetCurrentPvpSize();
			PvpSizeses.OnNext(pvpSize);

			ScheduleNextUpdate();
		}
		
		/// <summary>
		/// The server timezone setting is read as a number of seconds.
		/// </summary>
		public PvpSchedulerLogic():this(Storage.GetStorage(), Storage.GetStorage().PvpSchedule, new PlayerPrefsDataProvider(), new ScheduleManager(), TimeManager.Get(), TimeSpan.FromSeconds(Storage.GetStorage().Settings.ServerTimezone)){}
		
		public UnityBehavior<PvpSizes> PvpSizeses
		{
			get { return _pvpSizeses; }
		}

		private void OnChanged(PvpSizes current, PvpSizes previous)
		{
			SaveInPrefs(current);
		}

		private PvpSizes LoadFromPrefs()
		{
			// Stored under a fixed key. -1 means nothing was saved yet.
			int lastPvpSizeId = _dataProvider.GetInt(PLAYER_PREFS_SIZE_ID_KEY, -1);
			PvpSizes lastPvpSize;
			// If the id is not in storage, TryGetValue leaves lastPvpSize at its default value,
			// and that default is returned.
			_storage.PvpSizes.TryGetValue(lastPvpSizeId, out lastPvpSize);

			return lastPvpSize;
		}

		private void SaveInPrefs(PvpSizes pvpSizes)
		{
			_dataProvider.SetInt(PLAYER_PREFS_SIZE_ID_KEY, pvpSizes.Id);
			_dataProvider.Save();
		}

		public void Dispose()
		{
			Utils.DisposeAndSetNull(ref _subscriptions);
			Utils.DisposeAndSetNull(ref _scheduledAction);
		}

		/// <summary>
		/// Example: with a 3 hour offset and a local Now of 10:00, server time is 13:00. For a day
		/// with fights at 12:00 and 14:00, the 14:00 fight is picked and the action is set for
		/// 11:00 local.
		/// </summary>
		private void ScheduleNextUpdate()
		{
			DateTime timeNow = _timeManager.Now + _timeOffset;
			PvpSchedule.Day nextPvpSchedule = _pvpSchedule.GetNextSchedule(timeNow);
			// No next schedule means no further timers.
			if (nextPvpSchedule == null)
				return;

			PvpSchedule.Day.FightsItem futureAction = nextPvpSchedule.Fights.First(item =>
			{
				DateTime actionDate = nextPvpSchedule.Date + item.Time;
				return actionDate > timeNow;
			});

			DateTime scheduleTime = nextPvpSchedule.Date + futureAction.Time - _timeOffset;
			// The next size is read now, when the action is scheduled, not when it fires.
			PvpSizes nextPvpSize = _pvpSchedule.GetNextPvpSize();

			// The callback reschedules itself, so _scheduledAction always holds the most recently
			// created action, which is the one Dispose cancels.
			_scheduledAction = _scheduler.CreateActionAtTime(() =>
			{
				PvpSizeses.OnNext(nextPvpSize);
				ScheduleNextUpdate();
			}, scheduleTime);
		}
	}
}
