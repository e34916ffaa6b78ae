namespace Ozeki.HttpApiV2.Models;

/// <summary>
/// Typed envelope for webhook payload.
/// </summary>
public sealed record OzWebhookEventEnvelope<TPayload>(
    string EventId,
    DateTimeOffset Time,
    string Type,
    string User,
    TPayload Payload) : IOzWebhookEventEnvelope;

/// <summary>
/// Payload for received SMS messages.
/// </summary>
public sealed record OzMessageReceivedPayload(
    string MessageId,
    string From,
    string To,
    string Type,
    string Subject,
    string Content,
    string HexContent,
    string UserDataHeader,
    int? DataCoding,
    IReadOnlyList<OzMediaAttachment> Media,
    DateTimeOffset CreatedAt);

/// <summary>
/// Payload for message status update events.
/// </summary>
public sealed record OzMessageStatusUpdatedPayload(
    string MessageId,
    string Folder,
    string Status,
    string StatusDescription,
    DateTimeOffset UpdatedAt);
