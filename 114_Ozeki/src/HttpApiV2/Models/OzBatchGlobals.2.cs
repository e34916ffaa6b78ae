/*
 * Groups optional message fields for a batch; every member is nullable, so any may be left unset.
 */
namespace Ozeki.HttpApiV2.Models;

public sealed record OzBatchGlobals(
    string? Type,
    string? From,
    string? Content,
    string? HexContent,
    string? UserDataHeader,
    int? DataCoding,
    DateTimeOffset? ScheduledAt,
    DateTimeOffset? ExpiresAt,
    OzWebhookConfig? Webhook);
