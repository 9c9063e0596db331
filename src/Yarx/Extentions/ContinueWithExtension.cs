/*
 * Adds ContinueWith, which makes one observable a trigger for another. Each subscription first
 * waits for any value from the input observable, then drops that subscription. From then on it
 * forwards every value of the output observable to the observer, and the input value itself is
 * discarded. Disposing at any stage removes whichever subscription is active.
 */
using System;
using Assets.Scripts.Common;
using Yarx.Subjects;

namespace Yarx.Extentions
{
    public static class ContinueWithExtension
    {
        public static IUnityObservable<TOut> ContinueWith<TIn, TOut>(this IUnityObservable<TIn> observableIn,
            IUnityObservable<TOut> observableOut)
        {
            return new ContinueWithCore<TIn, TOut>(observableIn, observableOut);
        }

        /// <summary>
        /// Holds only the two sources; each Subscribe call gets its own independent
        /// SubscriptionCore.
        /// </summary>
        private sealed class ContinueWithCore<TIn, TOut> : IUnityObservable<TOut>
        {
            private readonly IUnityObservable<TIn> _observableIn;
            private readonly IUnityObservable<TOut> _observableOut;

            public ContinueWithCore(IUnityObservable<TIn> observableIn, IUnityObservable<TOut> observableOut)
            {
                _observableIn = observableIn;
                _observableOut = observableOut;
            }

            public IDisposable Subscribe(Action<TOut> observer)
            {
                return new SubscriptionCore(_observableIn, _observableOut, observer);
            }

            private sealed class SubscriptionCore : IDisposable
            {
                private IUnityObservable<TOut> _observableOut;
                private Action<TOut> _observer;
                private IDisposable _firstSubscription;
                private IDisposable _secondSubscription;

                public SubscriptionCore(IUnityObservable<TIn> observableIn, IUnityObservable<TOut> observableOut,
                    Action<TOut> observer)
                {
                    _observableOut = observableOut;
                    _observer = observer;
                    // First with an always-true predicate takes the input's first value, whatever
                    // it is.
                    _firstSubscription = FirstExt.First(observableIn, _ => true).Subscribe(SubscribeSecond);
                }

                private void SubscribeSecond(TIn value)
                {
                    // The trigger subscription is released before the second one starts, so later
                    // input values have no effect.
                    ClearFirstSubscription();
                    _secondSubscription = _observableOut.Subscribe(_observer);
                }

                public void Dispose()
                {
                    ClearFirstSubscription();
                    ClearSecondSubscription();
                    // Clearing the observer and the output source drops the references this
                    // subscription holds once it is disposed.
                    _observer = null;
                    _observableOut = null;
                }

                private void ClearFirstSubscription()
                {
                    Utils.DisposeAndSetNull(ref _firstSubscription);
                }

                private void ClearSecondSubscription()
                {
                    Utils.DisposeAndSetNull(ref _secondSubscription);
                }
            }
        }
    }
}
