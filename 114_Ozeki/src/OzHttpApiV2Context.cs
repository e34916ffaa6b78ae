using System;
using System.IO;
using System.Linq;
using System.Text;

namespace Ozeki;

/// <summary>
/// Stateless per-request context containing flattened request metadata,
/// route matching configurations, and resolved user scope.
/// Eliminates dependencies on JSON deserialization or DTO framework types.
/// </summary>
public sealed class OzHttpApiV2Context
{
    /// <summary>
    /// Lazy, so the body is read only if something asks for it. The default Lazy mode runs the read
    /// at most once, even under concurrent access.
    /// </summary>
    readonly Lazy<string> _rawBody;

    /// <summary>
    /// Gets the underlying raw request parameters.
    /// </summary>
    public OzHttpRequestParamsBasic RawRequest { get; }

    /// <summary>
    /// Gets the normalized HTTP method (e.g. "GET", "POST", "PUT", "DELETE").
    /// </summary>
    public string HttpMethod { get; }

    /// <summary>
    /// Gets the normalized URL path (e.g. "/api/v2/messages/123").
    /// </summary>
    public string Path { get; }

    /// <summary>
    /// Gets the full raw URL path (e.g. "/api/v2/messages/123?sortBy=time").
    /// </summary>
    public string RawUrl { get; }

    /// <summary>
    /// Gets a human-readable string representation of the connecting client's endpoint.
    /// </summary>
    public string RemoteEndpoint { get; }

    /// <summary>
    /// Gets the HTTP protocol version of the request as a string.
    /// </summary>
    public string ProtocolVersion { get; }

    /// <summary>
    /// Gets the HTTP request headers as a human-readable string representation.
    /// </summary>
    public string RequestHeaders { get; }

    /// <summary>
    /// Gets the raw request body text, captured once per request when accessed.
    /// </summary>
    public string RawBody => _rawBody.Value;

    /// <summary>
    /// Gets a value indicating whether the raw body has been loaded from the request stream.
    /// </summary>
    public bool IsRawBodyCreated => _rawBody.IsValueCreated;

    /// <summary>
    /// Gets a value indicating whether this request targets the Media API.
    /// These requests must bypass text size validation to support binary uploads.
    /// </summary>
    public bool IsMediaRequest { get; }

    /// <summary>
    /// Gets or sets the resolved endpoint and path parameters for this route.
    /// </summary>
    public OzHttpApiV2RouteMatch Route { get; set; }

    /// <summary>
    /// Gets or sets the authenticated user that submitted this request.
    /// </summary>
    public OzC? User { get; set; }

    /// <summary>
    /// Constructs a stateless context snapshot from an incoming HTTP request, normalizing path,
    /// extracting raw body, identifying media routes, and handling edge cases.
    /// </summary>
    /// <param name="rawRequest">The underlying raw HTTP request context provider.</param>
    public OzHttpApiV2Context(OzHttpRequestParamsBasic rawRequest)
    {
        ArgumentNullException.ThrowIfNull(rawRequest);

        RawRequest = rawRequest;

        IOzHttpListenerRequest request = rawRequest.Context.Request;
        // Uppercased because the router compares methods with exact strings such as "GET". A
        // missing method becomes empty and matches no route.
        HttpMethod = (request.HttpMethod ?? string.Empty).ToUpperInvariant();
        RawUrl = request.RawUrl ?? string.Empty;
        RemoteEndpoint = request.RemoteEndPoint?.ToString() ?? "Unknown";
        ProtocolVersion = request.ProtocolVersion?.ToString() ?? string.Empty;
        RequestHeaders = request.Headers?.ToString() ?? string.Empty;
        // Built from the raw URL, so the query is dropped but percent-escapes are kept; the router
        // unescapes IDs itself.
        Path = ExtractPath(RawUrl);
        // Uses the normalized path, so "/API/V2/MEDIA/" also counts as a media request.
        IsMediaRequest = IsMediaPath(Path);

        _rawBody = new Lazy<string>(() => ReadRequestBody(request));
    }

    static bool IsMediaPath(string path)
    {
        // Requires a segment boundary, so "/api/v2/mediafoo" is not a media path.
        return path.Equals("/api/v2/media", StringComparison.OrdinalIgnoreCase)
            || path.StartsWith("/api/v2/media/", StringComparison.OrdinalIgnoreCase);
    }

    static string ExtractPath(string rawUrl)
    {
        if (string.IsNullOrWhiteSpace(rawUrl))
        {
            // A blank URL maps to root.
            return "/";
        }

        int queryIdx = rawUrl.IndexOf('?', StringComparison.Ordinal);
        string pathWithoutQuery = queryIdx >= 0 ? rawUrl.Substring(0, queryIdx) : rawUrl;

        // Trim trailing slash if not root (e.g. "/api/v2/" -> "/api/v2")
        if (pathWithoutQuery.Length <= 1)
        {
            // "/" and "" are returned unchanged. A URL of just "?x" yields "".
            return pathWithoutQuery;
        }

        // Removes every trailing slash: "/api/v2//" becomes "/api/v2", and "//" becomes "".
        return pathWithoutQuery.TrimEnd('/');
    }

    static string ReadRequestBody(IOzHttpListenerRequest request)
    {
        // Prefers the copied stream, so the body can still be read when the original stream was
        // consumed earlier.
        Stream? stream = request.InputStreamCopy ?? request.InputStream;
        if (stream is null || !stream.CanRead)
        {
            return string.Empty;
        }

        if (stream.CanSeek)
        {
            // Rewinds so the whole body is read even if an earlier reader moved the position.
            stream.Position = 0;
        }

        using StreamReader reader = new StreamReader(stream, Encoding.UTF8, true, 1024, leaveOpen: true);
        // The reader leaves the stream open and honors a byte order mark over the UTF-8 default.
        return reader.ReadToEnd();
    }
}
