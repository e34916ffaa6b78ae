namespace Ozeki.HttpApiV2.Models;

/// <summary>
/// Response containing results for batch message sending.
/// </summary>
public sealed record OzBatchSendMessagesResponse(IReadOnlyList<OzMessageResponse> Messages);
