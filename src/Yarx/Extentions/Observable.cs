/*
 * Combines observable sources into one stream that emits whenever any source emits, but only after
 * every source has produced a value. The two-source form keeps each source's latest value in
 * closure variables and passes both to a selector. The many-source form stores latest values in a
 * dictionary keyed by subscription order and folds them with an aggregator. In both forms the
 * source subscriptions are gathered into a CompositeDisposable.
 */
using Yarx.Subjects;
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;


namespace Yarx.Extentions
{
    public static class Observable
    {
        public static IUnityObservable<T> CombineLatest<T>(Func<T, T, T> aggregator, params IUnityObservable<T>[] observables)
        {
            return CombineLatest((IEnumerable<IUnityObservable<T>>)observables, aggregator);
        }

        public static IUnityObservable<T> CombineLatest<T>(this IEnumerable<IUnityObservable<T>> observables, Func<T, T, T> aggregator)
        {
            return new CombineLatestCore<T>(observables, aggregator);
        }

        /// <summary>
        /// Sends the result once both sources have a value, then again on every value of either.
        /// </summary>
        public static IUnityObservable<TResult> CombineLatest<T1, T2, TResult>(this IUnityObservable<T1> first,
            IUnityObservable<T2> second, Func<T1, T2, TResult> selector)
        {
            return new CombineLatestCore<T1, T2, TResult>(first, second, selector);
        }

        private sealed class CombineLatestCore<T1, T2, TResult> : IUnityObservable<TResult>
        {
            private readonly IUnityObservable<T1> _first;
            private readonly IUnityObservable<T2> _second;
            private readonly Func<T1, T2, TResult> _selector;

            public CombineLatestCore(IUnityObservable<T1> first, IUnityObservable<T2> second, Func<T1, T2, TResult> selector)
            {
                _first = first;
                _second = second;
                _selector = selector;
            }

            /// <summary>
            /// Each Subscribe call gets its own latest values and flags, so separate subscribers
            /// share no state.
            /// </summary>
            public IDisposable Subscribe(Action<TResult> observer)
            {
                var firstValue = default(T1);
                var secondValue = default(T2);
                var hasFirst = false;
                var hasSecond = false;

                return new CompositeDisposable(
                    _first.Subscribe(value =>
                    {
                        firstValue = value;
                        hasFirst = true;
                        // For example, first sends 1 and nothing is emitted; second sends 'a',
                        // giving selector(1,'a'); first sends 2, giving selector(2,'a').
                        if (hasSecond)
                            observer(_selector(firstValue, secondValue));
                    }),
                    _second.Subscribe(value =>
                    {
                        secondValue = value;
                        hasSecond = true;
                        if (hasFirst)
                            observer(_selector(firstValue, secondValue));
                    }));
            }
        }

        private sealed class CombineLatestCore<T> : IUnityObservable<T>
        {
            private readonly IEnumerable<IUnityObservable<T>> _observables;
            private readonly Func<T, T, T> _aggregator;

            public CombineLatestCore(IEnumerable<IUnityObservable<T>> observables, Func<T, T, T> aggregator)
            {
                _observables = observables;
                _aggregator = aggregator;
            }

            public IDisposable Subscribe(Action<T> observer)
            {
                return new SubscriptionCore(_observables, _aggregator, observer);
            }

            private sealed class SubscriptionCore : IDisposable
            {
                private CompositeDisposable _subscriptions;
                private readonly Dictionary<int, T> _latestValues = new Dictionary<int, T>();

                public SubscriptionCore(IEnumerable<IUnityObservable<T>> observables, Func<T, T, T> aggregator, Action<T> observer)
                {
                    _subscriptions = new CompositeDisposable();

                    var index = 0;
                    // The sources are enumerated once by Count() and again by the foreach, so both
                    // passes must yield the same sources. With zero sources nothing is subscribed
                    // and nothing is ever emitted.
                    var count = observables.Count();
                    Func<bool> notReady = () => _latestValues.Count != count;

                    foreach (var observable in observables)
                    {
                        // key copies the shared counter, so each lambda captures its own index
                        // from 1 to count.
                        var key = ++index;
                        _subscriptions.Add(observable.Subscribe(value =>
                            Observer(key, aggregator, observer, value, notReady)));
                    }
                }

                public void Dispose()
                {
	                Utils.DisposeAndSetNull(ref _subscriptions);
                    _latestValues.Clear();
                }

                private void Observer(int index, Func<T, T, T> aggregator, Action<T> observer, T value, Func<bool> notReady)
                {
                    // A repeated value from one source overwrites its entry, so the dictionary
                    // count rises only when a source sends for the first time.
                    _latestValues[index] = value;
                    if (notReady()) return;

                    // Aggregate seeds with the first value in dictionary enumeration order. For
                    // example, latest values 2, 3 and 5 summed give (2+3)+5 = 10. That order is
                    // not necessarily key order.
                    var aggregate = _latestValues.Values.Aggregate(aggregator);

                    // With a null observer, values are still tracked but nothing is sent.
                    observer?.Invoke(aggregate);
                }
            }
        }
    }
}
