using System;
using System.Collections.Generic;

namespace Yarx.Subjects
{
    /// <summary>
    /// Sends each value to the handlers subscribed at that moment, in subscription order. Dispose
    /// drops every handler; later values go nowhere.
    /// </summary>
    public class UnitySubject<T> : IUnitySubject<T>
    {
        private readonly List<Subscription> _subscriptions = new List<Subscription>();

        public IDisposable Subscribe(Action<T> observer)
        {
            var subscription = new Subscription(this, observer);
            _subscriptions.Add(subscription);
            return subscription;
        }

        public void OnNext(T value)
        {
            // A snapshot, so handlers may subscribe or unsubscribe while the value is sent; one
            // removed meanwhile is skipped.
            foreach (var subscription in _subscriptions.ToArray())
            {
                if (!subscription.IsDisposed)
                {
                    subscription.Observer(value);
                }
            }
        }

        public void Dispose()
        {
            foreach (var subscription in _subscriptions.ToArray())
            {
                subscription.Dispose();
            }
        }

        private void Remove(Subscription subscription)
        {
            _subscriptions.Remove(subscription);
        }

        private sealed class Subscription : IDisposable
        {
            private UnitySubject<T> _owner;

            public readonly Action<T> Observer;

            public Subscription(UnitySubject<T> owner, Action<T> observer)
            {
                _owner = owner;
                Observer = observer;
            }

            public bool IsDisposed
            {
                get { return _owner == null; }
            }

            public void Dispose()
            {
                if (_owner == null)
                    return;

                _owner.Remove(this);
                _owner = null;
            }
        }
    }
}
