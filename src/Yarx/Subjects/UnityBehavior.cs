using System;

namespace Yarx.Subjects
{
    /// <summary>
    /// Keeps the latest value. A new subscriber gets the current value at once, then every value
    /// passed to OnNext. PrevValue is the value before the latest OnNext, default until then.
    /// </summary>
    public class UnityBehavior<T> : IUnitySubject<T>, IUnityReadonlyBehavior<T>
    {
        private readonly UnitySubject<T> _subject = new UnitySubject<T>();
        private T _currentValue;
        private T _prevValue;

        public UnityBehavior(T initialValue)
        {
            _currentValue = initialValue;
        }

        /// <summary>
        /// Setting it is the same as OnNext.
        /// </summary>
        public T CurrentValue
        {
            get { return _currentValue; }
            set { OnNext(value); }
        }

        public T PrevValue
        {
            get { return _prevValue; }
        }

        public IDisposable Subscribe(Action<T> observer)
        {
            var subscription = _subject.Subscribe(observer);
            observer(_currentValue);
            return subscription;
        }

        public void OnNext(T value)
        {
            _prevValue = _currentValue;
            _currentValue = value;
            _subject.OnNext(value);
        }

        public void Dispose()
        {
            _subject.Dispose();
        }

        /// <summary>
        /// The current value's text, so a behavior formatted into a string gives its value.
        /// </summary>
        public override string ToString()
        {
            return _currentValue == null ? string.Empty : _currentValue.ToString();
        }
    }
}
