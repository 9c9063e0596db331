using System;

namespace Common.Scheduler
{
	/// <summary>
	/// Runs once when scheduled, then on every scheduler Update until disposed.
	/// </summary>
	public sealed class RegularAction : AbstractScheduledAction
	{
		#region  Constructors

		public RegularAction(Action action) : base(action)
		{
		}

		#endregion
	}
}
