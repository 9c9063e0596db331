/*
 * Filters source values with the predicate. Each Subscribe wraps the observer in a check and
 * subscribes straight to the source, so disposing the returned handle ends the source subscription
 * itself.
 */
using System;
using Yarx.Subjects;

namespace Yarx.Extentions
{
    /// <summary>
    /// Passes on only the values that match.
    /// </summary>
    public static class WhereExt
    {
        public static IUnityObservable<T> Where<T>(this IUnityObservable<T> source, Func<T, bool> predicate)
        {
            return new WhereCore<T>(source, predicate);
        }

        private sealed class WhereCore<T> : IUnityObservable<T>
        {
            private readonly IUnityObservable<T> _source;
            private readonly Func<T, bool> _predicate;

            public WhereCore(IUnityObservable<T> source, Func<T, bool> predicate)
            {
                _source = source;
                _predicate = predicate;
            }

            public IDisposable Subscribe(Action<T> observer)
            {
                return _source.Subscribe(value =>
                {
                    // The predicate is called for each value and each subscriber. A rejected value
                    // is dropped, not held back: with 1, 2, 3 and an is-even test, only 2 arrives.
                    if (_predicate(value))
                    {
                        observer(value);
                    }
                });
            }
        }
    }
}
