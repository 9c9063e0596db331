/*
 * Keeps a list of Subscription objects per key, and each handler takes an object array. The typed
 * Subscribe overloads wrap the caller's callback in a lambda that unpacks the array with Arg; the
 * OnNext overloads pack their arguments into such an array. Send dispatches at once, or queues the
 * command while paused, and Unpause drains the queue in order. Disposing a Subscription removes it
 * from its list and drops the key once the list is empty.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Yarx.Subjects
{
    /// <summary>
    /// String-keyed command bus. OnNext hands its arguments to every handler subscribed under the
    /// same key, in subscription order; each argument is cast to the type the handler asked for,
    /// a missing one comes as default and extra ones are ignored. While paused, commands are
    /// queued and sent on Unpause.
    /// </summary>
    public class CommandSubject
    {
        /// <summary>
        /// A list is created on a key's first Subscribe and removed with its last subscription, so
        /// every key present has at least one subscriber.
        /// </summary>
        private readonly Dictionary<string, List<Subscription>> _subscriptions =
            new Dictionary<string, List<Subscription>>();
        private readonly Queue<KeyValuePair<string, object[]>> _pausedCommands =
            new Queue<KeyValuePair<string, object[]>>();
        private bool _paused;

        public IDisposable Subscribe(string key, Callback handler)
        {
            return Add(key, args => handler());
        }

        public IDisposable Subscribe<T>(string key, Callback<T> handler)
        {
            return Add(key, args => handler(Arg<T>(args, 0)));
        }

        public IDisposable Subscribe<T1, T2>(string key, Callback<T1, T2> handler)
        {
            return Add(key, args => handler(Arg<T1>(args, 0), Arg<T2>(args, 1)));
        }

        public IDisposable Subscribe<T1, T2, T3>(string key, Callback<T1, T2, T3> handler)
        {
            return Add(key, args => handler(Arg<T1>(args, 0), Arg<T2>(args, 1), Arg<T3>(args, 2)));
        }

        public IDisposable Subscribe<T1, T2, T3, T4>(string key, Callback<T1, T2, T3, T4> handler)
        {
            return Add(key,
                args => handler(Arg<T1>(args, 0), Arg<T2>(args, 1), Arg<T3>(args, 2), Arg<T4>(args, 3)));
        }

        public void OnNext(string key)
        {
            // An empty array means every typed handler on this key gets default values, for
            // example 0 for an int.
            Send(key, new object[0]);
        }

        public void OnNext<T>(string key, T arg)
        {
            Send(key, new object[] { arg });
        }

        public void OnNext<T1, T2>(string key, T1 arg1, T2 arg2)
        {
            Send(key, new object[] { arg1, arg2 });
        }

        public void OnNext<T1, T2, T3>(string key, T1 arg1, T2 arg2, T3 arg3)
        {
            Send(key, new object[] { arg1, arg2, arg3 });
        }

        public void OnNext<T1, T2, T3, T4>(string key, T1 arg1, T2 arg2, T3 arg3, T4 arg4)
        {
            Send(key, new object[] { arg1, arg2, arg3, arg4 });
        }

        public void Pause()
        {
            _paused = true;
        }

        public void Unpause()
        {
            _paused = false;

            // The !_paused test stops draining if a handler calls Pause, leaving the rest queued
            // in order for the next Unpause. A command a handler sends during the drain, while
            // unpaused, is dispatched at once, ahead of the queued ones.
            while (!_paused && _pausedCommands.Count > 0)
            {
                var command = _pausedCommands.Dequeue();
                Dispatch(command.Key, command.Value);
            }
        }

        private void Send(string key, object[] args)
        {
            if (_paused)
            {
                _pausedCommands.Enqueue(new KeyValuePair<string, object[]>(key, args));
                return;
            }

            Dispatch(key, args);
        }

        private void Dispatch(string key, object[] args)
        {
            List<Subscription> subscriptions;
            // A key with no subscribers drops the command. A queued command is looked up only when
            // it is dispatched, so a handler that subscribes before Unpause still gets a command
            // sent earlier.
            if (!_subscriptions.TryGetValue(key, out subscriptions))
                return;

            // A snapshot, so handlers may subscribe or unsubscribe while the command is sent; one
            // removed meanwhile is skipped.
            foreach (var subscription in subscriptions.ToArray())
            {
                if (!subscription.IsDisposed)
                {
                    // Handlers run synchronously in subscription order. An exception from one
                    // skips the rest for this command and, during Unpause, leaves the remaining
                    // commands queued.
                    subscription.Handler(args);
                }
            }
        }

        private IDisposable Add(string key, Action<object[]> handler)
        {
            List<Subscription> subscriptions;
            if (!_subscriptions.TryGetValue(key, out subscriptions))
            {
                subscriptions = new List<Subscription>();
                _subscriptions.Add(key, subscriptions);
            }

            var subscription = new Subscription(this, key, handler);
            subscriptions.Add(subscription);
            return subscription;
        }

        private void Remove(Subscription subscription)
        {
            List<Subscription> subscriptions;
            if (!_subscriptions.TryGetValue(subscription.Key, out subscriptions))
                return;

            // Subscription does not override Equals, so this removes exactly this entry, even when
            // the same handler is subscribed twice.
            subscriptions.Remove(subscription);
            if (subscriptions.Count == 0)
            {
                _subscriptions.Remove(subscription.Key);
            }
        }

        /// <summary>
        /// A number sent for a subscriber that takes another numeric type or an enum is converted;
        /// any other mismatch throws InvalidCastException.
        /// </summary>
        private static T Arg<T>(object[] args, int index)
        {
            // A missing or null argument gives default(T): with OnNext(key, 5) and a two-argument
            // handler, the second argument is 0 or null.
            if (index >= args.Length || args[index] == null)
                return default(T);

            var arg = args[index];
            if (arg is T)
                return (T)arg;

            if (arg is IConvertible)
            {
                if (typeof(T).IsEnum)
                    return (T)Enum.ToObject(typeof(T), arg);

                // ChangeType with InvariantCulture turns a long 5 into an int 5, and a double 2.7
                // into an int 3 (rounded, not cut). A value outside T's range throws
                // OverflowException.
                if (typeof(T).IsPrimitive)
                    return (T)Convert.ChangeType(arg, typeof(T), CultureInfo.InvariantCulture);
            }

            return (T)arg;
        }

        private sealed class Subscription : IDisposable
        {
            /// <summary>
            /// _owner also serves as the disposed flag: null means removed, which Dispatch reads
            /// through IsDisposed to skip this entry.
            /// </summary>
            private CommandSubject _owner;

            public readonly string Key;
            public readonly Action<object[]> Handler;

            public Subscription(CommandSubject owner, string key, Action<object[]> handler)
            {
                _owner = owner;
                Key = key;
                Handler = handler;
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
