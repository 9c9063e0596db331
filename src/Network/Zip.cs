using System;
using System.Collections.Generic;
using Yarx;
using Yarx.Subjects;

namespace Network
{
    /// <summary>
    /// Pairs the values of two sources in order: the n-th value of one with the n-th value of the
    /// other. A value waits until the other source has sent its own n-th value.
    /// </summary>
    public static class Zip<T>
    {
        public static IUnityObservable<TResult> Create<TResult>(Func<T, T, TResult> combiner, IUnityObservable<T>[] sources)
        {
            return new ZipCore<TResult>(combiner, sources[0], sources[1]);
        }

        private sealed class ZipCore<TResult> : IUnityObservable<TResult>
        {
            private readonly Func<T, T, TResult> _combiner;
            private readonly IUnityObservable<T> _first;
            private readonly IUnityObservable<T> _second;

            public ZipCore(Func<T, T, TResult> combiner, IUnityObservable<T> first, IUnityObservable<T> second)
            {
                _combiner = combiner;
                _first = first;
                _second = second;
            }

            public IDisposable Subscribe(Action<TResult> observer)
            {
                var firstValues = new Queue<T>();
                var secondValues = new Queue<T>();
                Action send = () =>
                {
                    while (firstValues.Count > 0 && secondValues.Count > 0)
                        observer(_combiner(firstValues.Dequeue(), secondValues.Dequeue()));
                };

                return new CompositeDisposable(
                    _first.Subscribe(value =>
                    {
                        firstValues.Enqueue(value);
                        send();
                    }),
                    _second.Subscribe(value =>
                    {
                        secondValues.Enqueue(value);
                        send();
                    }));
            }
        }
    }
}
