using System;

namespace Yarx
{
    /// <summary>
    /// This is an interface for observers which are interested in receiving new values or for dealing with some
    /// other subscription event.
    /// </summary>
    public interface IObserver<T>
    {
        void OnCompleted();
        void OnError(Exception exception);
        void OnNext(T value);
    }

    /// <summary>
    /// Each callback returns a result, unlike the void IObserver&lt;T&gt;.
    /// </summary>
    public interface IObserver<TValue, TResult>
    {
        TResult OnCompleted();
        TResult OnError(Exception exception);
        TResult OnNext(TValue value);
    }
}
