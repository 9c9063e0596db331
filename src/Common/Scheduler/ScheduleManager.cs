/*
 * Builds a date-time scheduled action and posts it on the main command stream under the
 * SchedulerBehaviour.ScheduleAction key. The action is also returned to the caller.
 */
using System;

namespace Common.Scheduler
{
	public class ScheduleManager : IScheduler
	{
		#region Public Methods

		public IScheduledAction CreateActionAtTime(Action action, DateTime time)
		{
			var scheduleAction = ScheduledActionFactory.CreateActionAtTime(action, time);

			CommandsStreams.Main.OnNext("SchedulerBehaviour.ScheduleAction", scheduleAction);

			return scheduleAction;
		}
		#endregion
	}
}
