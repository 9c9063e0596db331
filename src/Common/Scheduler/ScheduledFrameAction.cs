/*
 * A scheduled action due at an absolute frame number, fixed at construction as Time.frameCount
 * plus the frames to skip. The action is also its own comparer for descending order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Common.Scheduler
{
	public sealed class ScheduledFrameAction : AbstractScheduledAction, IComparer<ScheduledFrameAction>
	{
		#region Properties

		public int CallFrameIndex { get; private set; }

		#endregion

		#region  Constructors

		public ScheduledFrameAction(Action action, int skipedFramesCount) : base(action)
		{
			CallFrameIndex = Time.frameCount + skipedFramesCount;
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Sorts by frame in descending order, so the Scheduler finds the earliest frame at the end
		/// of its list. Equal frames compare as 0.
		/// </summary>
		public int Compare(ScheduledFrameAction x, ScheduledFrameAction y)
		{
			if (x.CallFrameIndex > y.CallFrameIndex)
			{
				return -1;
			}
			if (Math.Abs(x.CallFrameIndex - y.CallFrameIndex) < Mathf.Epsilon)
			{
				return 0;
			}
			return 1;
		}

		#endregion
	}
}
