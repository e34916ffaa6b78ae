using Ozeki.HttpApiV2.Models;

namespace Ozeki;

/// <summary>
/// Validated message payload shared by single-send and batch-send handlers.
/// </summary>
internal readonly record struct OzValidatedPayload(
    string? Subject,
    string? Content,
    string? HexContent,
    string? UserDataHeader,
    int? DataCoding,
    IReadOnlyList<OzMediaAttachment>? Media
);
