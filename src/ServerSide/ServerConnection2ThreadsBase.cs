/*
 * Runs a connection's send and receive work as two endless background loops, each pausing 100 ms
 * after every pass. Subclasses provide the work delegates through InitThreads and implement
 * connect, queued send and blocking send. Close clears the delegates and sets the stop flag, then
 * joins both threads, and only afterwards drops the callbacks. Dispose simply calls Close.
 */
using System;
using System.Threading;
using UI.Screens.Common;

namespace ServerSide
{
    internal abstract class ServerConnection2ThreadsBase : IDisposable
    {
        /// <summary>
        /// Public so owners can subscribe. It is invoked from worker threads, not the main thread.
        /// </summary>
        public Action<byte[], int> OnDataReceived;

        protected Action OnSendSuccess;
        protected Action<string> OnError;

        protected Thread _sendThread;
        protected Thread _listenerThread;
        protected Action _sendWork;
        protected Action _listenWork;
        protected bool _destroyed;

        public abstract RSG.Promise WhenConnected();
        public abstract bool Send(byte[] bytes);
        public abstract bool SendSync(byte[] bytes);

        /// <summary>
        /// Both threads start right away. Calling this twice would start a second pair of loops
        /// over the same fields.
        /// </summary>
        protected void InitThreads(Action sendWork, Action listenWork)
        {
            _sendWork = sendWork;
            _listenWork = listenWork;

            _sendThread = new Thread(SendWork);
            _sendThread.Start();

            _listenerThread = new Thread(ListenWork);
            _listenerThread.Start();
        }

        private void SendWork()
        {
            while (true)
            {
                if (_destroyed)
                {
                    break;
                }

                // Copied into a local so a concurrent Close that nulls the field cannot cause a
                // call through null within this pass.
                var sendWork = _sendWork;
                if (sendWork != null)
                {
                    sendWork.Invoke();
                    // The pause follows only a completed work call. When the delegate is null, the
                    // loop spins until _destroyed is seen.
                    Thread.Sleep(100);
                }
            }
        }

        private void ListenWork()
        {
            while (true)
            {
                if (_destroyed)
                {
                    break;
                }

                var listenWork = _listenWork;
                if (listenWork != null)
                {
                    listenWork.Invoke();
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// The delegates are nulled and the flag set before joining, so each loop exits after its
        /// current pass. Callbacks are cleared last, because a pass that is still running may
        /// invoke them.
        /// </summary>
        public virtual void Close()
        {
            _sendWork = null;
            _listenWork = null;

            _destroyed = true;
            DestroyThread(ref _sendThread);
            DestroyThread(ref _listenerThread);
            
            OnSendSuccess = null;
            OnDataReceived = null;
            OnError = null;
        }

        /// <summary>
        /// Join blocks the caller until the loop ends, which may include a full in-flight request
        /// or poll.
        /// </summary>
        private static void DestroyThread(ref Thread thread)
        {
            if (thread != null)
            {
                thread.Join();
                thread = null;
            }
        }

        #region IDisposable

        void IDisposable.Dispose()
        {
            Close();
        }

        #endregion
    }
}
