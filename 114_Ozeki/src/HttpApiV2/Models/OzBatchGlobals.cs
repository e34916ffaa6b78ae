/*
 * Shared settings for a batch send; every member is nullable, so any of them may be left out.
 */
namespace Ozeki.HttpApiV2.Models;

public sealed record OzBatchGlobals(
    string? Type,
    string? From,
    string? Subject,
    string? Content,
    string? HexContent,
    string? UserDataHeader,
    int? DataCoding,
    IReadOnlyList<OzMediaAttachment>? Media,
    DateTimeOffset? ScheduledAt,
    DateTimeOffset? ExpiresAt,
    OzWebhookConfig? Webhook
);
