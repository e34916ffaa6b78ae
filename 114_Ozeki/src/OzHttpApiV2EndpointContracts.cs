namespace Ozeki;

/// <summary>
/// File payload returned by an endpoint execution.
/// </summary>
/// <param name="FilePath">Absolute path to the file.</param>
/// <param name="ContentType">MIME type to expose in the response.</param>
public readonly record struct OzHttpApiV2FileResponse(string FilePath, string ContentType);

/// <summary>
/// Endpoint execution result consumed by the HTTP adapter.
/// </summary>
/// <param name="StatusCode">HTTP status code.</param>
/// <param name="JsonBody">Serialized JSON response body, if any.</param>
/// <param name="Headers">Additional response headers, if any.</param>
/// <param name="File">File payload when the response should return file data.</param>
public readonly record struct OzHttpApiV2EndpointResult(
    int StatusCode,
    string? JsonBody = null,
    IReadOnlyDictionary<string, string>? Headers = null,
    OzHttpApiV2FileResponse? File = null);
