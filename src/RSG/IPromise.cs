using System;

namespace RSG
{
    /// <summary>
    /// A promise without a value. A rejection passes down a chain of Then calls until a Catch
    /// handles it.
    /// </summary>
    public interface IPromise
    {
        IPromise Then(Action onResolved);
        IPromise Then(Func<IPromise> onResolved);
        IPromise<ConvertedT> Then<ConvertedT>(Func<IPromise<ConvertedT>> onResolved);
        IPromise Catch(Action<Exception> onRejected);
        IPromise Finally(Action onComplete);
    }

    /// <summary>
    /// A promise of a value. Then with an Action passes the same value on.
    /// </summary>
    public interface IPromise<PromisedT>
    {
        IPromise<PromisedT> Then(Action<PromisedT> onResolved);
        IPromise Then(Func<PromisedT, IPromise> onResolved);
        IPromise<ConvertedT> Then<ConvertedT>(Func<PromisedT, IPromise<ConvertedT>> onResolved);
        IPromise Catch(Action<Exception> onRejected);
    }
}
