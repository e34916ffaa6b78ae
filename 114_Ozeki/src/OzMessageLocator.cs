/*
 * Looks for a message in each folder's queue, in the order OzMessageFolderExtensions.AllFolders
 * gives, and returns the first match with its folder and queue. Within a queue it tries a direct
 * lookup by key before querying for a task whose own ID or message ID matches.
 */
using System;
using System.Linq;
using Ozeki.HttpApiV2.Models;

namespace Ozeki
{
    //
    // ##########################################################
    // OzMessageLocator
    // ##########################################################
    //
    /// <summary>Finds a queued message by ID within a user's mailbox folders.</summary>
    public static class OzMessageLocator
    {
        /// <summary>Searches the queues of all message folders for a message.</summary>
        public static OzLocatedMessage? Find(OzC user, string messageId)
        {
            ArgumentNullException.ThrowIfNull(user);
            foreach (var folder in OzMessageFolderExtensions.AllFolders)
            {
                var queue = folder.GetQueue(user);
                var task = FindInQueue(queue, messageId);
                if (task != null)
                {
                    return new OzLocatedMessage(task, folder, queue);
                }
            }

            return null;
        }

        private static OzMessageDeliveryTask? FindInQueue(OzQueue? queue, string messageId)
        {
            // A folder without a queue for this user is skipped.
            if (queue == null)
            {
                return null;
            }

            var exact = queue[messageId];
            if (exact != null)
            {
                return exact;
            }

            // The fallback also matches by message ID and stops at the first hit.
            return queue.Select()
                .Where(t => t.ID == messageId || t.Message.ID == messageId)
                .Limit(1)
                .Query()
                .FirstOrDefault();
        }
    }
}
