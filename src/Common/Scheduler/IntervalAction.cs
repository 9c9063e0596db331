using System;

namespace Common.Scheduler
{
	/// <summary>
	/// Runs once when scheduled, then whenever more than MinimalInterval seconds of game time have
	/// passed since the previous run.
	/// </summary>
	public sealed class IntervalAction : AbstractScheduledAction
	{
		#region Properties

		public float MinimalInterval { get; set; }

		#endregion

		#region  Constructors

		public IntervalAction(Action action, float minimalInterval) : base(action)
		{
			MinimalInterval = minimalInterval;
		}

		#endregion
	}
}
