using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Ozeki
{
    /// <summary>
    /// Deletes a message from whichever local queue currently stores it.
    /// </summary>
    public static class OzMessageDeleter
    {
        /// <summary>
        /// With one attempt the loop runs once: a message that vanishes between lookup and removal
        /// gives false, not a second search.
        /// </summary>
        private const int MaxAttempts = 1;

        /// <summary>
        /// Deletes a locally stored message by its stable identifier.
        /// </summary>
        /// <param name="user">Local SMS HTTP API v2 user whose queues are searched.</param>
        /// <param name="messageId">
        /// Client-assigned delivery-task ID (<see cref="OzDeliveryTask.ID"/>), or the inner <see cref="OzMessage.ID"/>.
        /// </param>
        /// <returns>
        /// <c>true</c> when the message was found and removed from its queue; <c>false</c> when no local queue
        /// contains the message (not found, or already deleted by another operation).
        /// </returns>
        public static bool TryDelete(OzC user, string messageId)
        {
            ArgumentNullException.ThrowIfNull(user, nameof(user));

            for (int attempt = 0; attempt < MaxAttempts; attempt++)
            {
                // No match in any folder ends the call at once with false.
                if (OzMessageLocator.Find(user, messageId) is not { } found)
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
            // Guards against the task having been removed by another operation after it was
            // located, so that case reports false instead of touching the queue.
            if (!found.Queue.ContainsKey(found.Task.ID))
            {
                return false;
            }

            return found.Queue.Remove(found.Task);
        }
    }
}
