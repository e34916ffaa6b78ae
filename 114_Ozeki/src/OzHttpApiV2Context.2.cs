using System;
using System.IO;
using System.Text;

namespace Ozeki
{
    /// <summary>
    /// Provides per-request helpers for the HTTP API V2 service layer (auth, routing, JSON I/O).
    /// </summary>
    public sealed class OzHttpApiV2Context
    {
        /// <summary>
        /// Original request object.
        /// </summary>
        public OzHttpRequestParamsBasic RawRequest { get; }

        /// <summary>
        /// HTTP method (e.g., GET, POST).
        /// </summary>
        public string HttpMethod { get; }

        /// <summary>
        /// Trimmed request path without trailing slash (e.g., /api/v2/messages/abc).
        /// </summary>
        public string Path { get; }

        /// <summary>
        /// Raw request body.
        /// </summary>
        public string RawBody { get; }

        /// <summary>
        /// Matched route with optional message identifier.
        /// </summary>
        public OzHttpApiV2RouteMatch Route { get; set; }

        /// <summary>
        /// Resolved and authenticated Ozeki user.
        /// </summary>
        public OzC User { get; set; }

        public OzHttpApiV2Context(OzHttpRequestParamsBasic rawRequest)
        {
            ArgumentNullException.ThrowIfNull(rawRequest);

            RawRequest = rawRequest;
            IOzHttpListenerRequest request = rawRequest.Context.Request;

            // Uppercasing lets the router compare methods with plain ordinal string matches.
            HttpMethod = (request.HttpMethod ?? string.Empty).ToUpperInvariant();
            Path = ExtractPath(request.RawUrl);
            RawBody = ReadRequestBody(request);
        }

        private static string ExtractPath(string rawUrl)
        {
            if (string.IsNullOrWhiteSpace(rawUrl))
            {
                return "/";
            }

            int queryIndex = rawUrl.IndexOf('?', StringComparison.Ordinal);
            string withoutQuery = queryIndex >= 0 ? rawUrl[..queryIndex] : rawUrl;

            // The root path "/" is kept as is, because trimming it would leave an empty path.
            if (withoutQuery.Length <= 1)
            {
                return withoutQuery;
            }

            // All trailing slashes go, so "/api/v2/messages//" becomes "/api/v2/messages".
            return withoutQuery.TrimEnd('/');
        }

        private static string ReadRequestBody(IOzHttpListenerRequest request)
        {
            // The copy is preferred, presumably so the body can be read even after the live stream
            // is consumed.
            Stream stream = request.InputStreamCopy ?? request.InputStream;
            if (stream == null || !stream.CanRead)
            {
                return string.Empty;
            }

            // Rewinding covers a stream that was already read once; a non-seekable stream is read
            // from where it stands.
            if (stream.CanSeek)
            {
                stream.Position = 0;
            }

            // Leaving the stream open keeps disposing the reader from closing a stream the request
            // owns.
            using var reader = new StreamReader(
                stream,
                Encoding.UTF8,
                detectEncodingFromByteOrderMarks: true,
                bufferSize: 1024,
                leaveOpen: true);

            return reader.ReadToEnd();
        }
    }
}
