/*
 * Static helpers that build each kind of scheduled action. None of them schedules anything; the
 * result still has to be passed to a Scheduler.
 */
using System;
using ServerSide.Time;

namespace Common.Scheduler
{
	public static class ScheduledActionFactory
	{
		#region Public Methods

		/// <summary>
		/// Due one frame after the current Time.frameCount; CreateCurrentFrameAction is due in the
		/// current frame.
		/// </summary>
		public static IScheduledAction CreateNextFrameAction(Action action)
		{
			return new ScheduledFrameAction(action, 1);
		}

		public static ScheduledFrameAction CreateCurrentFrameAction(Action action)
		{
			return new ScheduledFrameAction(action, 0);
		}

		public static IScheduledAction CreateIntervalAction(Action action, float interval)
		{
			return new IntervalAction(action, interval);
		}

		public static IScheduledAction CreateActionAtTime(Action action, float time)
		{
			return new ScheduledTimeAction(action, time);
		}

		public static IScheduledAction CreateActionAtTime(Action action, DateTime time)
		{
			return new ScheduledDateTimeAction(action, time);
		}

		/// <summary>
		/// Turns a relative delay into an absolute game time: delay 2 at GameTime.Time 10 gives
		/// invoke time 12.
		/// </summary>
		public static IScheduledAction CreateDelayedAction(Action action, float delay)
		{
			return new ScheduledTimeAction(action, GameTime.Time + delay);
		}

		public static IScheduledAction CreateRegularAction(Action action)
		{
			return new RegularAction(action);
		}

		#endregion
	}
}
