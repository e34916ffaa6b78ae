/*
 * Immutable response record wrapping the per-message results returned by a batch get.
 */
namespace Ozeki.HttpApiV2.Models;

public sealed record OzBatchGetMessagesResponse(IReadOnlyList<OzBatchGetResultItem> Results);
