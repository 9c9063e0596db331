/*
 * Declares time-based waits that return IPromise. WaitFor takes seconds, while WaitUntil and
 * WaitWhile take TimeData predicates. Update receives deltaTime, and Cancel reports through a
 * bool.
 */
using System;

namespace RSG
{
    public interface IPromiseTimer
    {
        IPromise WaitFor(float seconds);
        IPromise WaitUntil(Func<TimeData, bool> predicate);
        IPromise WaitWhile(Func<TimeData, bool> predicate);
        void Update(float deltaTime);
        bool Cancel(IPromise promise);
    }
}
