/*
 * Checks a client-supplied list of message IDs before a batch operation and returns a trimmed
 * copy, throwing a validation error from OzHttpApiV2Exception.ValidationError at the first rule
 * that fails.
 */
using System;
using System.Collections.Generic;

namespace Ozeki;

/// <summary>
/// Validates and normalizes batch message id lists.
/// </summary>
public static class OzBatchMessageIdValidator
{
    public const int MaxIds = 100;

    /// <summary>
    /// Checks run in order: null or empty first, then the count (101 items fail before any element
    /// is read), then each element. Duplicates are kept and the input list is only read. For
    /// example, [" a1 ", "b2"] gives ["a1", "b2"], while ["a1", " "] fails and reports index 1.
    /// </summary>
    public static IReadOnlyList<string> Require(IReadOnlyList<string>? messageIds)
    {
        if (messageIds == null || messageIds.Count == 0)
        {
            throw OzHttpApiV2Exception.ValidationError(
                "The 'messageIds' array is required and must contain at least one item.",
                "Provide a non-empty array of message IDs (up to 100).");
        }

        if (messageIds.Count > MaxIds)
        {
            throw OzHttpApiV2Exception.ValidationError(
                $"The 'messageIds' array cannot contain more than {MaxIds} items.",
                $"Reduce the number of message IDs to at most {MaxIds} items.");
        }

        List<string> normalized = new(messageIds.Count);
        for (int i = 0; i < messageIds.Count; i++)
        {
            string? id = messageIds[i];
            if (string.IsNullOrWhiteSpace(id))
            {
                throw OzHttpApiV2Exception.ValidationError(
                    $"Message ID at index {i} cannot be null or whitespace.",
                    "Ensure all message IDs in the 'messageIds' array are non-empty strings.");
            }

            normalized.Add(id.Trim());
        }

        return normalized;
    }
}
