/*
 * Lazily removes up to count items from a queue and stops early when it runs empty. Nothing is
 * dequeued until the result is enumerated.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace CyveTor.Client.Win.Migrator.Infrastructure
{
    public static class QueueExtensions
    {
        public static IEnumerable<T> DequeueRange<T>(this Queue<T> queue, int count)
        {
            for (var i = 0; i < count && queue.Count > 0; ++i)
                yield return queue.Dequeue();
        }

        /// <summary>
        /// TryDequeue tolerates other threads emptying the queue mid-loop. A count of zero or less
        /// yields nothing.
        /// </summary>
        public static IEnumerable<T> DequeueRange<T>(this ConcurrentQueue<T> queue, int count)
        {
            for (var i = 0; i < count; ++i)
                if (queue.TryDequeue(out T result))
                    yield return result;
                else
                    break;
        }
    }
}
