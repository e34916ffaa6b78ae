using System;

namespace Ozeki
{
    //
    // ##########################################################
    // OzMessageDeleter
    // ##########################################################
    //
    /// <summary>
    /// Finds a queued message by ID and removes it from its queue.
    /// </summary>
    public static class OzMessageDeleter
    {
        private const int MaxAttempts = 1;

        /// <summary>
        /// Attempts to delete a queued message by ID.
        /// Returns whether a removal happened.
        /// </summary>
        public static bool TryDelete(OzC user, string messageId)
        {
            ArgumentNullException.ThrowIfNull(user);

            // Each attempt locates the message again rather than reusing an earlier result.
            for (int attempt = 0; attempt < MaxAttempts; attempt++)
            {
                var located = OzMessageLocator.Find(user, messageId);
                if (located is not { } found)
                {
                    return false;
                }

                if (TryRemove(found))
                {
                    return true;
                }
            }

            return false;
        }

        private static bool TryRemove(OzLocatedMessage found)
        {
            // False when the task left the queue between locating and removing it.
            if (!found.Queue.ContainsKey(found.Task.ID))
            {
                return false;
            }

            return found.Queue.Remove(found.Task);
        }
    }

    public readonly record struct OzLocatedMessage(
        OzMessageDeliveryTask Task,
        Ozeki.HttpApiV2.Models.OzMessageFolder Folder,
        OzQueue Queue);
}
