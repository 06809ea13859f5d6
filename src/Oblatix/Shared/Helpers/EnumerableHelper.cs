/*
 * Adds extension methods that run an action on each item and split a sequence lazily into chunks
 * of a fixed size.
 */
using System;
using System.Collections.Generic;

namespace Oblatix.ManicTime.Shared.Helpers
{
    public static class EnumerableHelper
    {
        public static void Each<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
                action(item);
        }

        /// <summary>
        /// Splits the items into arrays of at most size items, in order.
        /// </summary>
        public static IEnumerable<T[]> Batch<T>(this IEnumerable<T> items, int size)
        {
            // One list is reused for every batch. ToArray copies it before Clear, so arrays
            // already returned don't change; for example, items 1 to 5 with size 2 give [1,2],
            // [3,4] and [5].
            var batch = new List<T>(size);
            foreach (var item in items)
            {
                batch.Add(item);
                if (batch.Count == size)
                {
                    yield return batch.ToArray();
                    batch.Clear();
                }
            }

            // The leftover batch, smaller than size, comes last; an empty input yields no batches
            // at all.
            if (batch.Count > 0)
                yield return batch.ToArray();
        }
    }
}
