/*
 * Declares a scheduler that wraps an Action and DateTime into an IScheduledAction.
 */
using System;

namespace Common.Scheduler
{
    public interface IScheduler
    {
        IScheduledAction CreateActionAtTime(Action action, DateTime time);
    }
}
