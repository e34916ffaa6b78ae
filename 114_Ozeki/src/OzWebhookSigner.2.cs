using System;
using System.Security.Cryptography;
using System.Text;

namespace Ozeki
{
    /// <summary>
    /// Produces X-Hub-Signature-256 header values for outgoing webhook payloads.
    /// </summary>
    public static class OzWebhookSigner
    {
        public const string HeaderName = "X-Hub-Signature-256";

        /// <summary>
        /// Creates a signature header value of the form <c>sha256=&lt;hex digest&gt;</c>
        /// using HMAC-SHA256 over the raw UTF-8 body bytes with the given secret.
        /// </summary>
        /// <param name="secret">The shared HMAC secret.</param>
        /// <param name="rawBody">The exact JSON payload string that is transmitted.</param>
        public static string CreateHeaderValue(string secret, string rawBody)
        {
            // An empty secret is refused because it would produce a signature anyone can compute.
            ArgumentException.ThrowIfNullOrEmpty(secret);
            ArgumentNullException.ThrowIfNull(rawBody);

            // The receiver must hash the exact bytes sent; any reformatting of the JSON breaks the
            // match.
            byte[] payloadBytes = Encoding.UTF8.GetBytes(rawBody);
            byte[] digest = HMACSHA256.HashData(Encoding.UTF8.GetBytes(secret), payloadBytes);
            // The digest is 32 bytes, so the value is "sha256=" followed by 64 lowercase hex
            // characters.
            return "sha256=" + Convert.ToHexStringLower(digest);
        }
    }
}
