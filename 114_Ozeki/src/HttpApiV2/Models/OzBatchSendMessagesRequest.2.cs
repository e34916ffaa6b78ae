namespace Ozeki.HttpApiV2.Models;

/// <summary>
/// Container for per-item parameters with shared batch-level settings.
/// </summary>
public sealed record OzBatchSendMessagesRequest(
    OzBatchGlobals Globals,
    IReadOnlyList<OzSendMessageRequest> Messages);
