/*
 * Serves a file from the storage service's data directory, addressed by a relative path in the
 * route, after two gates: the path must resolve to a location under that root, and the user's
 * media configuration must allow access to it. Blank paths give 400; unresolvable paths, missing
 * files and directories give 404; unauthorised paths give 403. The content type comes only from
 * the file extension.
 */
namespace Ozeki;

/// <summary>
/// Endpoint implementation for <c>GET /api/v2/media/files/{*relativeFilePath}</c>.
/// Serves a file under the configured data directory as a streamed download.
/// </summary>
public sealed class OzDownloadMediaFileEndpoint(OzMediaStorageService storage) : IOzHttpApiV2Endpoint
{
    private const string FallbackMimeType = "application/octet-stream";
    private readonly OzMediaStorageService _storage = storage ?? throw new ArgumentNullException(nameof(storage));

    /// <summary>
    /// Initializes the endpoint with a default <see cref="OzMediaStorageService"/> instance.
    /// </summary>
    public OzDownloadMediaFileEndpoint()
        : this(new OzMediaStorageService())
    {
    }

    /// <inheritdoc />
    public OzHttpApiV2EndpointResult Execute(OzHttpApiV2Context context)
    {
        ArgumentNullException.ThrowIfNull(context);
        var user = context.User ?? throw OzHttpApiV2Exception.Unauthorized("User context is not available.");
        var relativePath = context.Route.MediaRelativePath;
        if (string.IsNullOrWhiteSpace(relativePath))
        {
            throw OzHttpApiV2Exception.BadRequest(
                "A relative file path is required.",
                "Provide a valid file path under '/api/v2/media/files/{relativeFilePath}'. Directory listing is not supported.");
        }

        var fullPath = ResolveAndAuthorizePath(user, relativePath!);
        // A path that names a directory is treated as not found, so the endpoint never lists
        // directory contents.
        if (Directory.Exists(fullPath) || !File.Exists(fullPath))
        {
            throw OzHttpApiV2Exception.NotFound($"File '{relativePath}' was not found.");
        }

        var contentType = ResolveContentTypeFromExtension(fullPath);
        var fileResponse = new OzHttpApiV2FileResponse(fullPath, contentType);
        var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["X-Content-Type-Options"] = "nosniff",
        };
        return new OzHttpApiV2EndpointResult(200, null, headers, fileResponse);
    }

    private string ResolveAndAuthorizePath(OzC user, string relativePath)
    {
        // Root confinement is checked before authorisation, so a path that escapes the data
        // directory gets 404 rather than 403. The permission check therefore only sees paths
        // already inside the root.
        if (!OzMediaPathResolver.TryResolveUnderRoot(_storage.DataDir, relativePath, out var fullPath))
        {
            throw OzHttpApiV2Exception.NotFound($"File '{relativePath}' was not found.");
        }

        // The user's media configuration is looked up on each request and passed to the
        // authorisation check. That check decides from the path, the data directory, the user and
        // this configuration.
        var cfg = OzMediaStorageService.ResolveMediaConfig(user);
        if (!OzMediaPathResolver.IsAuthorizedForDataDirFile(fullPath, _storage.DataDir, user, cfg))
        {
            throw OzHttpApiV2Exception.Forbidden(
                "Access to files outside the authenticated user's permitted directories is forbidden.",
                "Request a file within your own uploaded media directory, add the directory to 'Allowed relative paths', or enable 'Allow full data directory access' on the HTTP user configuration.");
        }

        return fullPath;
    }

    private static string ResolveContentTypeFromExtension(string fullPath)
    {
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
}
