/*
 * Streams one of the authenticated user's active media items as a file response. The route ID is
 * format-checked and resolved through the storage service, and the resolved file path and metadata
 * then set both the Content-Type and the extra headers. An invalid or unresolvable ID gives 404.
 */
using Ozeki.HttpApiV2.Models;

namespace Ozeki;

/// <summary>
/// Endpoint implementation for <c>GET /api/v2/media/{mediaId}</c>.
/// </summary>
public sealed class OzDownloadMediaEndpoint(OzMediaStorageService storage) : IOzHttpApiV2Endpoint
{
    private const string FallbackMimeType = "application/octet-stream";
    private readonly OzMediaStorageService _storage = storage ?? throw new ArgumentNullException(nameof(storage));

    /// <summary>
    /// Initializes the endpoint with a default <see cref="OzMediaStorageService"/> instance.
    /// </summary>
    public OzDownloadMediaEndpoint()
        : this(new OzMediaStorageService())
    {
    }

    /// <inheritdoc />
    public OzHttpApiV2EndpointResult Execute(OzHttpApiV2Context context)
    {
        ArgumentNullException.ThrowIfNull(context);
        var user = context.User ?? throw OzHttpApiV2Exception.Unauthorized("User context is not available.");
        var mediaId = context.Route.MediaId;
        if (!OzMediaPathResolver.IsValidMediaId(mediaId))
        {
            throw OzHttpApiV2Exception.NotFound($"Media '{mediaId}' was not found.");
        }

        var resolved = _storage.ResolveActiveUserMedia(user, mediaId, null)
            ?? throw OzHttpApiV2Exception.NotFound($"Media '{mediaId}' was not found.");
        var contentType = ResolveContentType(resolved.FullFilePath, resolved.Metadata);
        var headers = BuildDownloadHeaders(resolved.Metadata);
        return new OzHttpApiV2EndpointResult(200, null, headers, new OzHttpApiV2FileResponse(resolved.FullFilePath, contentType));
    }

    /// <summary>
    /// Picks the content type in this order: a non-blank stored metadata type, then the type mapped
    /// from the file extension, then application/octet-stream. For example, with no metadata and
    /// path 'a/photo.png', the extension '.png' (dot included) is looked up. A path with no
    /// extension skips the lookup.
    /// </summary>
    internal static string ResolveContentType(string fullPath, OzMediaMetadata? metadata)
    {
        if (!string.IsNullOrWhiteSpace(metadata?.ContentType))
        {
            return metadata.ContentType!;
        }

        var extension = Path.GetExtension(fullPath);
        if (string.IsNullOrWhiteSpace(extension))
        {
            return FallbackMimeType;
        }

        var mapped = OzHTTPContentType.GetMimeType(extension);
        if (!string.IsNullOrWhiteSpace(mapped))
        {
            return mapped;
        }

        return FallbackMimeType;
    }

    internal static Dictionary<string, string> BuildDownloadHeaders(OzMediaMetadata? metadata)
    {
        // Header names compare case-insensitively. nosniff is always sent, while
        // Content-Disposition is added only when the metadata has a non-blank display file name.
        var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["X-Content-Type-Options"] = "nosniff",
        };

        if (!string.IsNullOrWhiteSpace(metadata?.DisplayFileName))
        {
            headers["Content-Disposition"] = OzMediaPathResolver.BuildContentDispositionHeader(metadata.DisplayFileName);
        }

        return headers;
    }
}
