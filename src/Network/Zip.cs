using System;
using System.Collections.Generic;
using Yarx.Subjects;

namespace Network
{
    /// <summary>
    /// Combines the latest values of several sources: once every source has sent a value, each
    /// new value from any of them sends the combination of all the latest ones.
    /// </summary>
    public static class Zip<T>
    {
        public static IUnitySubject<TResult> Create<TResult>(Func<T, T, TResult> combiner, IUnityObservable<T>[] sources)
        {
            return new ZipSubject<TResult>(combiner, sources);
        }

        private sealed class ZipSubject<TResult> : IUnitySubject<TResult>
        {
            private readonly UnitySubject<TResult> _subject = new UnitySubject<TResult>();
            private readonly List<IDisposable> _subscriptions = new List<IDisposable>();
            private readonly Func<T, T, TResult> _combiner;
            private readonly T[] _values;
            private readonly bool[] _hasValues;

            public ZipSubject(Func<T, T, TResult> combiner, IUnityObservable<T>[] sources)
            {
                _combiner = combiner;
                _values = new T[sources.Length];
                _hasValues = new bool[sources.Length];

                for (var i = 0; i < sources.Length; i++)
                {
                    var index = i;
                    _subscriptions.Add(sources[i].Subscribe(value => OnSourceNext(index, value)));
                }
            }

            private void OnSourceNext(int index, T value)
            {
                _values[index] = value;
                _hasValues[index] = true;

                if (Array.TrueForAll(_hasValues, hasValue => hasValue) && _values.Length > 1)
                {
                    var result = _combiner(_values[0], _values[1]);
                    for (var i = 2; i < _values.Length; i++)
                    {
                        result = _combiner((T)(object)result, _values[i]);
                    }
                    OnNext(result);
                }
            }

            public IDisposable Subscribe(Action<TResult> observer)
            {
                return _subject.Subscribe(observer);
            }

            public void OnNext(TResult value)
            {
                _subject.OnNext(value);
            }

            public void Dispose()
            {
                _subscriptions.ForEach(subscription => subscription.Dispose());
                _subscriptions.Clear();
                _subject.Dispose();
            }
        }
    }
}
