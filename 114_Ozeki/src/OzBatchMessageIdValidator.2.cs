using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    /// <summary>
    /// Validates and normalizes the common request value for federated message-ID batch endpoints.
    /// </summary>
    public static class OzBatchMessageIdValidator
    {
        /// <summary>
        /// Maximum number of message IDs accepted by a federated batch endpoint in a single request.
        /// </summary>
        public const int MaxIds = 100;
        /// <summary>
        /// Validates a federated batch message-ID request and returns trimmed IDs in request order.
        /// </summary>
        /// <param name="messageIds">Message IDs from a mark-read, move, or delete request. Duplicates are preserved.</param>
        /// <returns>The normalized message IDs with surrounding whitespace removed.</returns>
        /// <exception cref="OzHttpApiV2Exception">
        /// The array is missing or empty, contains more than <see cref="MaxIds"/> items, or contains a null or
        /// whitespace-only ID.
        /// </exception>
        public static IReadOnlyList<string> Require(IReadOnlyList<string> messageIds)
        {
            // A null array and an empty array get the same error, so callers cannot tell them
            // apart; both are rejected before any ID is looked at.
            if (messageIds is null || messageIds.Count == 0)
            {
                throw OzHttpApiV2Exception.ValidationError(
                    "The 'messageIds' array is required and must contain at least one item.",
                    "Provide a non-empty array of message IDs (up to 100).");
            }

            // The limit is checked before the per-item loop, so an oversized request fails on its
            // size even if it also has blank IDs.
            if (messageIds.Count > MaxIds)
            {
                throw OzHttpApiV2Exception.ValidationError(
                    $"The 'messageIds' array cannot contain more than {MaxIds} items.",
                    $"Reduce the number of message IDs to at most {MaxIds} items.");
            }

            // Output keeps request order and duplicates; an array of ["a", " a "] yields two
            // entries of "a".
            var validatedIds = new List<string>(messageIds.Count);
            for (int i = 0; i < messageIds.Count; i++)
            {
                var messageId = messageIds[i];
                // Checked on the raw value, so the reported index is the caller's own position,
                // and an ID of only spaces is rejected rather than trimmed to empty.
                if (string.IsNullOrWhiteSpace(messageId))
                {
                    throw OzHttpApiV2Exception.ValidationError(
                        $"Message ID at index {i} cannot be null or whitespace.",
                        "Ensure all message IDs in the 'messageIds' array are non-empty strings.");
                }

                // Only surrounding whitespace is removed; inner spaces and case stay as sent.
                validatedIds.Add(messageId.Trim());
            }

            return validatedIds;
        }
    }
}
