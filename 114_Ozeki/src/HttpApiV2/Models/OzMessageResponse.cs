/*
 * Describes one message as immutable positional properties: the message id, folder, sender,
 * recipient, type and status are non-nullable strings, while the client reference, subject,
 * content, hex content, user data header, data coding, media list, status description and all four
 * timestamps may be null.
 */
using System;
using System.Collections.Generic;

namespace Ozeki.HttpApiV2.Models;

public sealed record OzMessageResponse 
(
    string? ClientReference ,
    string MessageId ,
    string Folder ,
    string From ,
    string To ,
    string Type ,
    string? Subject ,
    string? Content ,
    string? HexContent ,
    string? UserDataHeader ,
    int? DataCoding ,
    IReadOnlyList<OzMediaAttachment>? Media ,
    string Status ,
    string? StatusDescription ,
    DateTimeOffset? UpdatedAt ,
    DateTimeOffset? CreatedAt ,
    DateTimeOffset? ScheduledAt ,
    DateTimeOffset? ExpiresAt 
);
