/*
 * Reports one message's outcome in a batch, keyed by its identifier, with a success flag.
 */
namespace Ozeki.HttpApiV2.Models;

public sealed record OzBatchGetResultItem(
    string MessageId,
    bool Success,
    OzMessageResponse? Message,
    OzApiErrorDetail? Error);
