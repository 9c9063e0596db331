using System;
using System.Collections.Generic;

namespace Common.Scheduler
{
  /// <summary>
  /// Sorted by the scheduler in descending DateTime order, so the earliest time sits at the end of the
  /// list.
  /// </summary>
  public class ScheduledDateTimeAction : AbstractScheduledAction, IComparer<ScheduledDateTimeAction>
  {
    #region Properties

    public DateTime InvokeTime { get; private set; }

    #endregion

    #region  Constructors

    public ScheduledDateTimeAction(Action action, DateTime invokeTime) : base(action)
    {
      InvokeTime = invokeTime;
    }

    #endregion

    #region Public Methods

    public int Compare(ScheduledDateTimeAction x, ScheduledDateTimeAction y)
    {
      // Descending order, matching the frame and time actions.
      return y.InvokeTime.CompareTo(x.InvokeTime);
    }
    #endregion
  }
}
