/*
 * Two list helpers: an in-place swap of two positions, which does nothing when they are equal, and
 * a null-tolerant emptiness test.
 */
using System.Collections.Generic;

namespace weltator.util
{
    public static class ListUtils
    {
        public static void Swap<T>(IList<T> list, int i, int j)
        {
            if (i == j) return;
            var tmp = list[i];
            list[i] = list[j];
            list[j] = tmp;
        }

        public static bool IsEmpty<T>(this ICollection<T> list) => list == null || list.Count == 0;
    }
}
