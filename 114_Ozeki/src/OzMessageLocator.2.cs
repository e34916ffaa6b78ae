using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Ozeki
{
    /// <summary>
    /// A message that was found locally, including the folder that stores it and its owning queue.
    /// </summary>
    /// <param name="Task">The stored SMS delivery task.</param>
    /// <param name="Folder">The folder (incoming, outgoing, failed, or sent) that contains the task.</param>
    /// <param name="Queue">The queue instance that owns the task.</param>
    public readonly record struct OzLocatedMessage(
        OzMessageDeliveryTask Task,
        Ozeki.HttpApiV2.Models.OzMessageFolder Folder,
        OzQueue Queue);

    /// <summary>
    /// Resolves a client-assigned message ID to the local task, folder, and queue that currently stores it.
    /// </summary>
    public static class OzMessageLocator
    {
        /// <summary>
        /// Searches all four message folders for a task whose delivery-task <see cref="OzDeliveryTask.ID"/> or
        /// inner <see cref="OzMessage.ID"/> matches <paramref name="messageId"/>.
        /// </summary>
        /// <param name="user">Local SMS HTTP API v2 user whose queues are searched.</param>
        /// <param name="messageId">
        /// Client-assigned delivery-task ID (<see cref="OzDeliveryTask.ID"/>), or the inner <see cref="OzMessage.ID"/>.
        /// </param>
        /// <returns>
        /// A <see cref="OzLocatedMessage"/> with the task, folder, and queue when found; otherwise <c>null</c>.
        /// </returns>
        public static OzLocatedMessage? Find(OzC user, string messageId)
        {
            ArgumentNullException.ThrowIfNull(user, nameof(user));

            // Folders are searched in the order AllFolders yields, and the first folder holding a
            // match wins, so a task present in two folders is reported from the earlier one.
            foreach (var folder in Ozeki.HttpApiV2.Models.OzMessageFolderExtensions.AllFolders)
            {
                OzQueue? queue = folder.GetQueue(user);
                OzMessageDeliveryTask? task = FindInQueue(queue, messageId);
                if (task is not null)
                {
                    // The null-forgiving operator holds because FindInQueue returns null whenever
                    // the queue is null, so a found task implies a queue.
                    return new OzLocatedMessage(task, folder, queue!);
                }
            }

            return null;
        }

        /// <summary>
        /// A folder with no queue for this user is treated as empty instead of failing the search.
        /// </summary>
        private static OzMessageDeliveryTask? FindInQueue(OzQueue? queue, string messageId)
        {
            if (queue is null)
            {
                return null;
            }

            // The indexer is tried first as a direct lookup by delivery-task ID; the scan below
            // runs only when that misses.
            OzMessageDeliveryTask? byDeliveryTaskId = queue[messageId];
            if (byDeliveryTaskId is not null)
            {
                return byDeliveryTaskId;
            }

            // The scan also matches the inner message ID, and Limit(1) stops at the first hit, so
            // if several tasks share an inner ID which one is returned depends on the query order.
            return queue.Select()
                .Where(t => t.ID == messageId || t.Message.ID == messageId)
                .Limit(1)
                .Query()
                .FirstOrDefault();
        }
    }
}
