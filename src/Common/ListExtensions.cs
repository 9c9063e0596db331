using System.Collections.Generic;
using UnityEngine;

namespace Common
{
    /// <summary>
    /// Shuffling with the engine's random numbers. Kept in this namespace so that Shuffle here is
    /// found before System.Linq's one, which gives no list.
    /// </summary>
    public static class ListExtensions
    {
        public static List<T> Shuffle<T>(this IEnumerable<T> items)
        {
            var list = new List<T>(items);
            ShuffleInPlace(list);
            return list;
        }

        /// <summary>
        /// Fisher-Yates shuffle.
        /// </summary>
        public static void ShuffleInPlace<T>(this IList<T> items)
        {
            for (var i = items.Count - 1; i > 0; i--)
            {
                SwapElement(items, i, Random.Range(0, i + 1));
            }
        }

        public static void SwapElement<T>(this IList<T> items, int index1, int index2)
        {
            var temp = items[index1];
            items[index1] = items[index2];
            items[index2] = temp;
        }
    }
}
