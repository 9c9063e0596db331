using System;
using Yarx.Extentions;
using Yarx.Subjects;

namespace Network
{
    /// <summary>
    /// Combines the latest values of two sources: once both have sent a value, each new value
    /// from either sends their combination.
    /// </summary>
    public static class Zip<T>
    {
        public static IUnityObservable<TResult> Create<TResult>(Func<T, T, TResult> combiner, IUnityObservable<T>[] sources)
        {
            return sources[0].CombineLatest(sources[1], combiner);
        }
    }
}
