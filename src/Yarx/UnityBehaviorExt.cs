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
        /// The observer gets the current value and the one before it.
        /// </summary>
        public static IDisposable Subscribe<T>(this UnityBehavior<T> behavior, Action<T, T> observer)
        {
            return behavior.Subscribe(value => observer(value, behavior.PrevValue));
        }
    }
}
