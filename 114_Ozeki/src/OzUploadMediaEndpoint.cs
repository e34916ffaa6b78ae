/*
 * Stores an uploaded media file for the authenticated user from the raw request body. It returns
 * the file's metadata as JSON with status 200 and a Location header set to the stored item's URL.
 * The content type must be present before the body is read, and the optional X-Filename header is
 * sanitised. The body stream and the declared content length are passed to the storage service,
 * which builds the metadata.
 */
using Newtonsoft.Json;
using Ozeki.HttpApiV2.Models;

namespace Ozeki;

/// <summary>
/// Endpoint implementation for <c>POST /api/v2/media</c>.
/// </summary>
public sealed class OzUploadMediaEndpoint(OzMediaStorageService storage) : IOzHttpApiV2Endpoint
{
    private readonly OzMediaStorageService _storage = storage ?? throw new ArgumentNullException(nameof(storage));

    /// <summary>
    /// Initializes the endpoint with a default <see cref="OzMediaStorageService"/> instance.
    /// </summary>
    public OzUploadMediaEndpoint()
        : this(new OzMediaStorageService())
    {
    }

    /// <inheritdoc />
    public OzHttpApiV2EndpointResult Execute(OzHttpApiV2Context context)
    {
        ArgumentNullException.ThrowIfNull(context);
        var user = context.User ?? throw OzHttpApiV2Exception.Unauthorized("User context is not available.");
        var request = context.RawRequest.Context.Request;

        var contentType = ResolveRequiredContentType(request);
        var requestedFilename = OzMediaPathResolver.SanitizeFileName(request.Headers["X-Filename"]);

        using var inputStream = OpenInputStream(request);
        var metadata = _storage.SaveStreamedUpload(
            user,
            inputStream,
            request.ContentLength64,
            contentType,
            requestedFilename);

        var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["Location"] = metadata.Url,
        };
        var body = OzHttpApiV2Json.Serialize(metadata);
        return new OzHttpApiV2EndpointResult(200, body, headers);
    }

    private static string ResolveRequiredContentType(IOzHttpListenerRequest request)
    {
        // The parsed ContentType property is used first, with the raw Content-Type header as a
        // second source. If both are blank the request fails with 400; otherwise the value is
        // returned trimmed.
        var contentType = request.ContentType;
        if (string.IsNullOrWhiteSpace(contentType))
        {
            contentType = request.Headers["Content-Type"];
        }

        if (string.IsNullOrWhiteSpace(contentType))
        {
            throw OzHttpApiV2Exception.BadRequest(
                "Missing or empty 'Content-Type' header.",
                "Provide a valid MIME type in the 'Content-Type' header when uploading media.");
        }

        return contentType.Trim();
    }

    private static Stream OpenInputStream(IOzHttpListenerRequest request)
    {
        // A missing body copy becomes an empty stream. A seekable copy is rewound to position 0 so
        // that saving starts from the first byte even if the stream was read earlier.
        var stream = request.InputStreamCopy ?? Stream.Null;
        if (stream.CanSeek)
        {
            stream.Position = 0;
        }

        return stream;
    }
}
