/*
 * A scheduled action due at an absolute game time. It compares in descending order, so the
 * earliest time ends up last in the Scheduler's list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Common.Scheduler
{
	public sealed class ScheduledTimeAction : AbstractScheduledAction, IComparer<ScheduledTimeAction>
	{
		#region Properties

		public float InvokeTime { get; private set; }

		#endregion

		#region  Constructors

		public ScheduledTimeAction(Action action, float invokeTime) : base(action)
		{
			InvokeTime = invokeTime;
		}

		#endregion

		#region Public Methods

		public int Compare(ScheduledTimeAction x, ScheduledTimeAction y)
		{
			if (x.InvokeTime > y.InvokeTime)
			{
				return -1;
			}
			// Times closer than Mathf.Epsilon count as equal and compare as 0.
			if (Math.Abs(x.InvokeTime - y.InvokeTime) < Mathf.Epsilon)
			{
				return 0;
			}
			return 1;
		}

		#endregion
	}
}
