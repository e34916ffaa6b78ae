using System;

namespace Ozeki
{
    /// <summary>
    /// Request filter that serves the health-check endpoint "/health".
    /// </summary>
    public class OzHttpRequestFilterHealth : OzHttpRequestFilter
    {
        private static readonly Lazy<OzHttpRequestFilterHealth> _instance =
            new Lazy<OzHttpRequestFilterHealth>(() => new OzHttpRequestFilterHealth());

        private const string EndpointPath = "/health";

        private OzHttpRequestFilterHealth() { }

        /// <summary>
        /// Filter name.
        /// </summary>
        public override string Name => "Health check";

        /// <summary>
        /// Singleton instance.
        /// </summary>
        public static OzHttpRequestFilterHealth Instance => _instance.Value;

        /// <summary>
        /// Checks whether the request targets the health endpoint and, if so, answers it with 200 OK.
        /// </summary>
        /// <returns><c>true</c> when the request was handled as a health check.</returns>
        public override bool ProcessHttpRequest(IOzHttpListenerContext context)
        {
            string rawUrl = context.Request.RawUrl;
            // A null or empty URL is left to the other filters rather than answered here.
            if (string.IsNullOrEmpty(rawUrl))
            {
                return false;
            }

            // Only the part before '?' is compared, so "/health?x=1" also matches; the match
            // ignores case, so "/HEALTH" is answered too.
            int queryIndex = rawUrl.IndexOf('?');
            ReadOnlySpan<char> path = queryIndex >= 0 ? rawUrl.AsSpan(0, queryIndex) : rawUrl.AsSpan();

            if (!path.Equals(EndpointPath.AsSpan(), StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            SendHealthResponse(context);
            return true;
        }

        private static void SendHealthResponse(IOzHttpListenerContext context)
        {
            ReadOnlySpan<byte> body = "OK"u8;

            var response = context.Response;
            response.StatusCode = 200;
            response.ContentType = "text/plain";
            response.Headers.Add("Cache-Control", "no-cache, no-store, must-revalidate");
            // Content-Length is set to the two-byte body even for HEAD, so a HEAD reply reports
            // the size a GET would return.
            response.ContentLength64 = body.Length;

            // A HEAD request gets the same status and headers but no body bytes.
            if (!string.Equals(context.Request.HttpMethod, "HEAD", StringComparison.OrdinalIgnoreCase))
            {
                response.OutputStream.Write(body);
            }

            // The stream is closed on both branches so the reply is finished even when no body is
            // written.
            response.OutputStream.Close();
        }
    }
}
