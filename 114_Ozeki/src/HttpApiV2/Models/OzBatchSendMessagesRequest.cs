/*
 * Batch send body pairing optional shared globals with the list of individual message requests.
 */
namespace Ozeki.HttpApiV2.Models;

public sealed record OzBatchSendMessagesRequest(
    OzBatchGlobals? Globals,
    IReadOnlyList<OzSendMessageRequest> Messages
);
