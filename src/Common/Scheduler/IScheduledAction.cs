/*
 * Declares a disposable scheduled action whose Initialize receives a separate IDisposable.
 */
using System;

namespace Common.Scheduler
{
    public interface IScheduledAction : IDisposable
    {
        Action Action { get; }

        void Initialize(IDisposable disposableAction);
    }
}
