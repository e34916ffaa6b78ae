/*
 * Empties a ConcurrentQueue by dequeuing and discarding items until none remain.
 */
using System.Collections.Concurrent;

namespace Ozeki
{
    internal static class ConcurrentQueueExtensions
    {
        public static void Clear<T>(this ConcurrentQueue<T> queue)
        {
            // Items other threads add while this loops may also be dropped.
            while (queue.TryDequeue(out _)) { }
        }
    }
}
