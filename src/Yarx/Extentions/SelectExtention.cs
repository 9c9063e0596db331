/*
 * Maps each source value through the selector and hands the result to the subscriber. Every
 * Subscribe subscribes to the source anew, and the handle it returns is the source's own.
 */
using System;
using Yarx.Subjects;

namespace Yarx.Extentions
{
    /// <summary>
    /// Passes on each value turned by the selector.
    /// </summary>
    public static class SelectExtention
    {
        public static IUnityObservable<TOut> Select<TIn, TOut>(this IUnityObservable<TIn> source, Func<TIn, TOut> selector)
        {
            return new SelectCore<TIn, TOut>(source, selector);
        }

        private sealed class SelectCore<TIn, TOut> : IUnityObservable<TOut>
        {
            private readonly IUnityObservable<TIn> _source;
            private readonly Func<TIn, TOut> _selector;

            public SelectCore(IUnityObservable<TIn> source, Func<TIn, TOut> selector)
            {
                _source = source;
                _selector = selector;
            }

            public IDisposable Subscribe(Action<TOut> observer)
            {
                // The selector runs once per value for each subscriber; if it throws, the observer
                // is not called for that value.
                return _source.Subscribe(value => observer(_selector(value)));
            }
        }
    }
}
