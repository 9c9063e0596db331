using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace Network
{
    /// <summary>
    /// Runs work handed over from other threads on the main thread, in the next Update.
    /// </summary>
    public class DoOnMainThread : Singleton<DoOnMainThread>
    {
        private readonly Queue<Action> _actions = new Queue<Action>();
        private readonly object _lock = new object();
        private Thread _mainThread;

        protected override void Awake()
        {
            base.Awake();
            _mainThread = Thread.CurrentThread;
        }

        /// <summary>
        /// Touches the instance on the main thread, so that it exists before other threads need it.
        /// </summary>
        public void Init()
        {
        }

        /// <summary>
        /// Runs the action at once on the main thread; from another thread, waits until the main thread has run it.
        /// </summary>
        public void Invoke(Action action)
        {
            if (Thread.CurrentThread == _mainThread)
            {
                action();
                return;
            }
            var done = new ManualResetEvent(false);
            InvokeAsync(() =>
            {
                try
                {
                    action();
                }
                finally
                {
                    done.Set();
                }
            });
            done.WaitOne();
        }

        /// <summary>
        /// Starts the coroutine at once on the main thread; from another thread, in the next Update.
        /// </summary>
        public void Invoke(IEnumerator routine)
        {
            if (Thread.CurrentThread == _mainThread)
            {
                StartCoroutine(routine);
                return;
            }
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
