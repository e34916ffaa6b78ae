/*
 * Describes one outgoing message, where From and To are the only non-nullable members and every
 * other field is optional.
 */
using System.Text.Json.Serialization;

namespace Ozeki.HttpApiV2.Models;

/// <summary>
/// To is serialized through OzSingleOrArrayStringJsonConverter instead of the default list
/// handling.
/// </summary>
public sealed record OzSendMessageRequest(
    string? ClientReference,
    string? Type,
    string From,
    [property: JsonConverter(typeof(OzSingleOrArrayStringJsonConverter))]
    IReadOnlyList<string> To,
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
