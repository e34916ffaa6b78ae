/*
 * Describes one send request: sender, recipients, text or hex payload, timing and webhook
 * settings, all optional.
 */
using System.Text.Json.Serialization;

namespace Ozeki.HttpApiV2.Models;

public sealed record OzSendMessageRequest(
    string? ClientReference,
    string? Type,
    string? From,
    [property: JsonConverter(typeof(OzSingleOrArrayStringJsonConverter))]
    IReadOnlyList<string>? To,
    string? Content,
    string? HexContent,
    string? UserDataHeader,
    int? DataCoding,
    DateTimeOffset? ScheduledAt,
    DateTimeOffset? ExpiresAt,
    OzWebhookConfig? Webhook);
