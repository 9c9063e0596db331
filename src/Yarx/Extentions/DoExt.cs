/*
 * Wraps a source so each value first goes through a side-effect action and then to the subscriber,
 * unchanged. Every Subscribe makes its own subscription to the source and returns that handle, so
 * the action runs once per value for each subscriber.
 */
using System;
using Yarx.Subjects;

namespace Yarx.Extentions
{
    /// <summary>
    /// Runs the action on each value before passing it on unchanged.
    /// </summary>
    public static class DoExt
    {
        public static IUnityObservable<T> Do<T>(this IUnityObservable<T> source, Action<T> action)
        {
            return new DoCore<T>(source, action);
        }

        private sealed class DoCore<T> : IUnityObservable<T>
        {
            private readonly IUnityObservable<T> _source;
            private readonly Action<T> _action;

            public DoCore(IUnityObservable<T> source, Action<T> action)
            {
                _source = source;
                _action = action;
            }

            public IDisposable Subscribe(Action<T> observer)
            {
                return _source.Subscribe(value =>
                {
                    // The action runs before the observer, so if the action throws, the observer
                    // never gets that value.
                    _action(value);
                    observer(value);
                });
            }
        }
    }
}
