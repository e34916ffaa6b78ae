using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// Resolved routing path token and target endpoint handler.
    /// </summary>
    /// <param name="MessageId">Extracted URL-decoded message identifier (if any).</param>
    /// <param name="Endpoint">The matched endpoint handler.</param>
    public readonly record struct OzHttpApiV2RouteMatch(string MessageId, IOzHttpApiV2Endpoint Endpoint);

    /// <summary>
    /// Represents a structured HTTP response outcome containing status code, body, and header details.
    /// </summary>
    /// <param name="StatusCode">HTTP status code.</param>
    /// <param name="JsonBody">Serialized JSON body.</param>
    /// <param name="Headers">Additional response headers.</param>
    public readonly record struct OzHttpApiV2EndpointResult(
        int StatusCode,
        string JsonBody,
        IReadOnlyDictionary<string, string> Headers = null);
}
