/*
 * Carries the per-message outcomes of a batch fetch as one read-only list.
 */
namespace Ozeki.HttpApiV2.Models;

public sealed record OzBatchGetMessagesResponse(
    IReadOnlyList<OzBatchGetResultItem> Results);
