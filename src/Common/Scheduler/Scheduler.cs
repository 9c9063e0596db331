/*
 * Holds scheduled actions by kind and runs them when its owner calls Update and LateUpdate. Time,
 * frame and date-time actions sit in lists kept in descending due order by binary-search
 * insertion. Each Update takes due actions from the end and stops at the first one not yet due.
 * Regular actions run on every Update. Interval actions run once more than their minimal interval
 * of game time has passed since their last call. Scheduling gives each action a disposable that
 * removes it from its list.
 */
using System;
using System.Collections.Generic;
using ServerSide.Time;
using ServerSide.UserInfoComponents;
using UI.Screens.Common;
using UnityEngine;
using Yarx;

namespace Common.Scheduler
{
  /// <summary>
  /// Time, frame and date-time lists are sorted so that due actions are at the end.
  /// </summary>
  public class Scheduler
  {
    private readonly List<ScheduledTimeAction> _timeActions = new List<ScheduledTimeAction>();
    private readonly List<ScheduledDateTimeAction> _dateTimeActions = new List<ScheduledDateTimeAction>();
    private readonly List<ScheduledFrameAction> _frameActions = new List<ScheduledFrameAction>();

    /// <summary>
    /// Run once on the next LateUpdate and then dropped; this list is not sorted and no frame
    /// number is checked.
    /// </summary>
    private readonly List<ScheduledFrameAction> _lateUpdateActions = new List<ScheduledFrameAction>();

    private readonly List<RegularAction> _regularActions = new List<RegularAction>();

    /// <summary>
    /// Game time of each interval action's last run, kept in step with _intervalActions.
    /// </summary>
    private readonly Dictionary<IntervalAction, float> _lastCallTimes = new Dictionary<IntervalAction, float>();

    private readonly List<IntervalAction> _intervalActions = new List<IntervalAction>();

    /// <summary>
    /// Scratch lists reused by InvokeTimeScheduledActions, so due actions leave the main list
    /// before any of them runs. Each is cleared after use.
    /// </summary>
    private List<ScheduledTimeAction> _invokeTimeActionsList = new List<ScheduledTimeAction>();
    private readonly List<ScheduledDateTimeAction> _scheduledDateTimeActionsList = new List<ScheduledDateTimeAction>();
    private List<ScheduledFrameAction> _invokeFrameActionsList = new List<ScheduledFrameAction>();

    #region Public Methods

    /// <summary>
    /// Order within a frame: time, frame and date-time actions, then regular actions, then interval
    /// actions.
    /// </summary>
    public void Update()
    {
      InvokeTimeScheduledActions(_timeActions, _invokeTimeActionsList, ShouldInvoke);
      InvokeTimeScheduledActions(_frameActions, _invokeFrameActionsList, ShouldInvoke);
      InvokeTimeScheduledActions(_dateTimeActions, _scheduledDateTimeActionsList, ShouldInvoke);
      InvokeRegularActions();
      InvokeIntervalActions();
    }

    public void LateUpdate()
    {
      // Copied and cleared first, so actions added while these run wait for the next LateUpdate.
      var lateUpdateActions = _lateUpdateActions.ToArray();
      _lateUpdateActions.Clear();

      foreach (var lateUpdateAction in lateUpdateActions)
      {
        lateUpdateAction.Action.SafeInvoke();
      }
    }

    private void InvokeTimeScheduledActions<T>(List<T> allActions, 
                                               List<T> invokeList, 
                                               Func<T, bool> shouldInvoke)
           where T : AbstractScheduledAction, IComparer<T>
    {
      // Walks from the end, where the earliest action sits, and stops at the first one not yet
      // due; this relies on ScheduleSortedAction keeping the list sorted. For example, times [9,
      // 5, 3] at time 5 take 3 and 5 and leave 9.
      for (var i = allActions.Count - 1; i >= 0; i--)
      {
        var action = allActions[i];
        if (shouldInvoke(action))
        {
          invokeList.Add(action);
          allActions.RemoveAt(i);
        }
        else
        {
          break;
        }
      }

      // Actions run only after removal, so one that schedules or cancels others does not disturb
      // the walk above. An exception is logged and the remaining actions still run.
      foreach (var action in invokeList)
      {
        try
        {
          action.Action.SafeInvoke();
        }
        catch (Exception exception)
        {
          Debug.LogError(exception);
        }
      }

      invokeList.Clear();
    }

    private void InvokeRegularActions()
    {
      // Loops over a copy, so an action may dispose itself or schedule others while running.
      foreach(var action in _regularActions.ToArray())
      {
        action.Action.SafeInvoke();
      }
    }

    private void InvokeIntervalActions()
    {
      foreach (var action in _intervalActions.ToArray())
      {
        float lastCallTime;
        // An action with no recorded time is skipped. The comparison is strict: with interval 1
        // and a last call at 10, it runs only once game time passes 11.
        if (_lastCallTimes.TryGetValue(action, out lastCallTime) && lastCallTime + action.MinimalInterval < GameTime.Time)
        {
          // Recorded before invoking, so the next interval counts from the start of this run.
          _lastCallTimes[action] = GameTime.Time;

          action.Action.SafeInvoke();
        }
      }
    }

    public void ScheduleAction(IScheduledAction scheduledAction)
    {
      if (scheduledAction.Action == null)
      {
        Debug.LogWarning("You tried to schedule empty action");
        return;
      }

      // Each kind goes to its own list; a type that matches none of these checks is ignored
      // without a message.
      if (scheduledAction is IntervalAction)
      {
        ScheduleAction((IntervalAction)scheduledAction);
      }

      if (scheduledAction is RegularAction)
      {
        ScheduleAction((RegularAction)scheduledAction);
      }

      if (scheduledAction is ScheduledTimeAction)
      {
        ScheduleSortedAction(_timeActions, (ScheduledTimeAction)scheduledAction, IsActionInPast);
      }

      if (scheduledAction is ScheduledDateTimeAction)
      {
        ScheduleSortedAction(_dateTimeActions, (ScheduledDateTimeAction)scheduledAction, IsActionInPast);
      }

      if (scheduledAction is ScheduledFrameAction)
      {
        ScheduleSortedAction(_frameActions, (ScheduledFrameAction)scheduledAction, IsActionInPast);
      }
    }

    public void ScheduleOnLateUpdate(ScheduledFrameAction action)
    {
      _lateUpdateActions.Add(action);
    }
    #endregion

    #region Methods

    /// <summary>
    /// IsActionInPast is strict while ShouldInvoke is not, so an action due exactly now is still
    /// queued and runs on a later Update pass.
    /// </summary>
    private static bool IsActionInPast(ScheduledFrameAction action)
    {
      return action.CallFrameIndex < Time.frameCount;
    }
    private static bool IsActionInPast(ScheduledTimeAction action)
    {
      return action.InvokeTime < GameTime.Time;
    }

    private static bool IsActionInPast(ScheduledDateTimeAction action)
    {
      // Date-time actions compare against TimeManager's Now rather than game time.
      return action.InvokeTime < TimeManager.Get().Now;
    }

    private static bool ShouldInvoke(ScheduledFrameAction action)
    {
      return action.CallFrameIndex <= Time.frameCount;
    }

    private static bool ShouldInvoke(ScheduledTimeAction action)
    {
      return action.InvokeTime <= GameTime.Time;
    }

    private static bool ShouldInvoke(ScheduledDateTimeAction action)
    {
      return action.InvokeTime <= TimeManager.Get().Now;
    }

    private static void ScheduleSortedAction<T>(List<T> allActions, T scheduledAction, Func<T, bool> checkTime)
      where T : AbstractScheduledAction, IComparer<T>
    {
      // An action already in the past runs at once after a warning. It is neither stored nor given
      // a disposable.
      if (checkTime(scheduledAction))
      {
        Debug.LogWarning("Wrong schedule time");
        scheduledAction.Action.SafeInvoke();
        return;
      }

      // The action serves as its own comparer. A miss returns the complement of the insertion
      // point, which ~ turns back into an index.
      var foundIndex = allActions.BinarySearch(scheduledAction, scheduledAction);
      if (foundIndex < 0)
      {
        foundIndex = ~foundIndex;
      }

      allActions.Insert(foundIndex, scheduledAction);

      // Disposing removes the action from the list it was put in; if it already ran and left the
      // list, the list stays unchanged.
      scheduledAction.Initialize(new AnonymousDisposable(() =>
      {
        allActions.Remove(scheduledAction);
      }));
    }

    private void ScheduleAction(RegularAction regularAction)
    {
      _regularActions.Add(regularAction);

      // Regular actions also run once right away when scheduled, before the first Update.
      regularAction.Action.SafeInvoke();

      regularAction.Initialize(new AnonymousDisposable(() =>
      {
        _regularActions.Remove(regularAction);
      }));
    }

    private void ScheduleAction(IntervalAction intervalAction)
    {
      _intervalActions.Add(intervalAction);

      intervalAction.Action.SafeInvoke();

      // The first interval counts from this immediate call.
      _lastCallTimes[intervalAction] = GameTime.Time;

      intervalAction.Initialize(new AnonymousDisposable(() =>
      {
        _intervalActions.Remove(intervalAction);

        _lastCallTimes.Remove(intervalAction);
      }));
    }

    #endregion
  }
}
