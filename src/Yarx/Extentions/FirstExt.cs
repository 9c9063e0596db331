/*
 * Builds an observable that gives each subscriber only the first source value the predicate
 * accepts, then ends that subscriber's source subscription. Each Subscribe creates a
 * SubscriptionCore, which subscribes to the source inside its own constructor. It keeps the
 * observer, the predicate, the source handle and a _done flag. A match and Dispose both set _done,
 * and OnNext ignores every value once _done is true, so later values never reach the observer.
 */
using System;
using Yarx.Subjects;

namespace Yarx.Extentions
{
    /// <summary>
    /// Passes on the first value that matches, then lets go of the source.
    /// </summary>
    public static class FirstExt
    {
        public static IUnityObservable<T> First<T>(this IUnityObservable<T> source, Func<T, bool> predicate)
        {
            return new FirstCore<T>(source, predicate);
        }

        private sealed class FirstCore<T> : IUnityObservable<T>
        {
            private readonly IUnityObservable<T> _source;
            private readonly Func<T, bool> _predicate;

            public FirstCore(IUnityObservable<T> source, Func<T, bool> predicate)
            {
                _source = source;
                _predicate = predicate;
            }

            public IDisposable Subscribe(Action<T> observer)
            {
                return new SubscriptionCore(_source, _predicate, observer);
            }

            private sealed class SubscriptionCore : IDisposable
            {
                private Func<T, bool> _predicate;
                private Action<T> _observer;
                private IDisposable _subscription;
                private bool _done;

                public SubscriptionCore(IUnityObservable<T> source, Func<T, bool> predicate, Action<T> observer)
                {
                    _predicate = predicate;
                    _observer = observer;
                    // If the source calls OnNext during Subscribe, _subscription is still null at
                    // that moment, so the Dispose inside OnNext has nothing to release; the check
                    // below releases it once the handle exists.
                    _subscription = source.Subscribe(OnNext);

                    // A source that sends its current value on subscribe can match before the
                    // subscription is returned; it is released here then.
                    if (_done)
                    {
                        Dispose();
                    }
                }

                private void OnNext(T value)
                {
                    if (_done || !_predicate(value))
                        return;

                    _done = true;
                    // The observer is copied first because Dispose clears _observer. With values
                    // 1, 5, 7 and a test of greater than 3, 1 is skipped, 5 is sent, and 7 is
                    // ignored because _done is already set.
                    var observer = _observer;
                    Dispose();
                    observer(value);
                }

                /// <summary>
                /// Can run more than once: later calls find _subscription null and release nothing.
                /// Dropping the delegates means the core no longer references the caller's observer
                /// or predicate.
                /// </summary>
                public void Dispose()
                {
                    _done = true;
                    _observer = null;
                    _predicate = null;
                    if (_subscription != null)
                    {
                        _subscription.Dispose();
                        _subscription = null;
                    }
                }
            }
        }
    }
}
