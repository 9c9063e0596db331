using System;
using Yarx.Subjects;

namespace Yarx
{
    /// <summary>
    /// An extension rather than an overload, so that a parameterless anonymous method passed to
    /// Subscribe still picks the one-value form.
    /// </summary>
    public static class UnityBehaviorExt
    {
        /// <summary>
        /// The observer gets each value passed to OnNext after it subscribed, and the one before it;
        /// unlike the one-value form, not the current value at once.
        /// </summary>
        public static IDisposable Subscribe<T>(this UnityBehavior<T> behavior, Action<T, T> observer)
        {
            bool subscribed = false;
            IDisposable subscription = behavior.Subscribe(value =>
            {
                if (subscribed) observer(value, behavior.PrevValue);
            });
            subscribed = true;
            return subscription;
        }
    }
}
