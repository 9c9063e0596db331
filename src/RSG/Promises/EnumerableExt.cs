using System;
using System.Collections.Generic;

namespace RSG.Promises
{
    public static class EnumerableExt
    {
        /// <summary>
        /// Calls fn for each item in order.
        /// </summary>
        public static void Each<T>(this IEnumerable<T> source, Action<T> fn)
        {
            foreach (var item in source)
            {
                fn(item);
            }
        }
    }
}
