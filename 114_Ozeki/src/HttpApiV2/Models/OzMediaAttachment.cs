/*
 * Attachment record where only the URL is required; every other field defaults to null.
 */
namespace Ozeki.HttpApiV2.Models;

public sealed record OzMediaAttachment(
    string Url,
    string? Filename = null,
    string? Caption = null,
    string? ContentType = null,
    string? MediaId = null,
    string? Hash = null
);
