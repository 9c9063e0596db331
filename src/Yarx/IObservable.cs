/*
 * A source that takes an observer and returns an IDisposable for the subscription.
 */
using System;

namespace Yarx
{
    public interface IObservable<T>
    {
        IDisposable Subscribe(IObserver<T> observer);
    }
}
