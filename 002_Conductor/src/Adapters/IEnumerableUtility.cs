/*
 * Adds a linear IndexOf to any enumerable, comparing with the type's default equality and counting
 * positions in the enumeration's own order.
 */
using System.Collections.Generic;

namespace Conductor.Adapters
{
    internal static class IEnumerableUtility
    {
        public static int IndexOf<T>(this IEnumerable<T> enumerable, T item)
        {
            EqualityComparer<T> comparer = EqualityComparer<T>.Default;
            int index = 0;
            foreach (T element in enumerable)
            {
                if (comparer.Equals(element, item))
                {
                    return index;
                }
                index++;
            }
            // Reached only when no element matched, including for an empty sequence; for a sorted
            // set the index follows sort order, so "b" in {"a", "b", "c"} gives 1.
            return -1;
        }
    }
}
