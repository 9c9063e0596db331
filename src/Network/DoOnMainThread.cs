using System;
using System.Collections;
using System.Collections.Generic;

namespace Network
{
    /// <summary>
    /// Runs work handed over from other threads on the main thread, in the next Update.
    /// </summary>
    public class DoOnMainThread : Singleton<DoOnMainThread>
    {
        private readonly Queue<Action> _actions = new Queue<Action>();
        private readonly object _lock = new object();

        /// <summary>
        /// Touches the instance on the main thread, so that it exists before other threads need it.
        /// </summary>
        public void Init()
        {
        }

        public void Invoke(Action action)
        {
            InvokeAsync(action);
        }

        public void Invoke(IEnumerator routine)
        {
            InvokeAsync(() => StartCoroutine(routine));
        }

        public void Stop(IEnumerator routine)
        {
            StopCoroutine(routine);
        }

        /// <summary>
        /// Safe to call from any thread.
        /// </summary>
        public void InvokeAsync(Action action)
        {
            lock (_lock)
            {
                _actions.Enqueue(action);
            }
        }

        private void Update()
        {
            while (true)
            {
                Action action;
                lock (_lock)
                {
                    if (_actions.Count == 0)
                    {
                        return;
                    }
                    action = _actions.Dequeue();
                }
                action();
            }
        }
    }
}
