using System;
using Yarx.Subjects;

namespace UI.Screens
{
    /// <summary>
    /// Maps every value of an observable through a selector. Called as a plain static method, so it
    /// does not compete with the Yarx.Extentions extension of the same name.
    /// </summary>
    public static class SelectExtention
    {
        public static IUnityObservable<TResult> Select<TSource, TResult>(IUnityObservable<TSource> source, Func<TSource, TResult> selector)
        {
            return new SelectObservable<TSource, TResult>(source, selector);
        }

        private sealed class SelectObservable<TSource, TResult> : IUnityObservable<TResult>
        {
            private readonly IUnityObservable<TSource> _source;
            private readonly Func<TSource, TResult> _selector;

            public SelectObservable(IUnityObservable<TSource> source, Func<TSource, TResult> selector)
            {
                _source = source;
                _selector = selector;
            }

            public IDisposable Subscribe(Action<TResult> observer)
            {
                return _source.Subscribe(value => observer(_selector(value)));
            }
        }
    }
}
