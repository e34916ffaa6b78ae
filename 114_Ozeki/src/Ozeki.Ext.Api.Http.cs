/*
 * Defines two immutable value records: one holding a message dispatch's addressing, content,
 * media, timing and callback fields, the other a delivery status.
 */
using System;
using System.Collections.Generic;
using Models = Ozeki.HttpApiV2.Models;

namespace Ozeki;

/// <summary>
/// Record equality compares Media with the list's own Equals, not element by element.
/// </summary>
public readonly record struct OzValidatedDispatchSpec(
    string From,
    string To,
    string Type,
    string Subject,
    string Content,
    string HexContent,
    string UserDataHeader,
    int? DataCoding,
    IReadOnlyList<Models.OzMediaAttachment> Media,
    DateTimeOffset CreatedAt,
    DateTimeOffset ScheduledAt,
    DateTimeOffset ExpiresAt,
    string ClientReference,
    string WebhookUrl
);
/// <summary>
/// Values are fixed at construction; a with-expression yields an altered copy.
/// </summary>
public readonly record struct OzDeliveryStatusMetadata(
    string Status,
    string StatusDescription,
    DateTimeOffset UpdatedAt
);
