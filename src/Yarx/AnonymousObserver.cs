using System;

namespace Yarx
{
    /// <summary>
    /// Represents an anonymous observer.
    /// </summary>
    /// <typeparam name="T">The type of the elements in the sequence.</typeparam>
    internal class AnonymousObserver<T> : IObserver<T>
    {
        private readonly Action<T> _onNext;
        private readonly Action<Exception> _onError;
        private readonly Action _onComplete;

        /// <summary>
        /// Constructs an anonymous observer.
        /// </summary>
        /// <param name="onNext">Observer's OnNext method implementation.</param>
        /// <param name="onError">Observer's OnError method implementation.</param>
        /// <param name="onComplete">Observer's OnCompleted method implementation.</param>
        public AnonymousObserver(Action<T> onNext, Action<Exception> onError, Action onComplete)
        {
            // The callbacks are stored as given. A null one throws NullReferenceException when its
            // method is called, so pass a no-op instead.
            _onNext = onNext;
            _onError = onError;
            _onComplete = onComplete;
        }

        /// <summary>
        /// Implementation of IObserver.OnCompleted method based on a simple callback method.
        /// </summary>
        public void OnCompleted()
        {
            _onComplete();
        }

        /// <summary>
        /// Implementation of IObserver.OnError method based on a simple callback method.
        /// </summary>
        /// <param name="exception">Exception to send to the observer.</param>
        public void OnError(Exception exception)
        {
            // Calls are forwarded in the order they arrive. Ordering between OnNext, OnError and
            // OnCompleted is left to the caller.
            _onError(exception);
        }

        /// <summary>
        /// Implementation of IObserver.OnNext method based on a simple callback method.
        /// </summary>
        /// <param name="value">Next value to send to the observer.</param>
        public void OnNext(T value)
        {
            _onNext(value);
        }
    }
}
