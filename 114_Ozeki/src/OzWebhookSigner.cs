using System.Security.Cryptography;
using System.Text;

namespace Ozeki;

/// <summary>
/// HMAC-SHA256 signing for webhook delivery headers (<c>X-Hub-Signature-256</c>).
/// </summary>
public static class OzWebhookSigner
{
    /// <summary>
    /// HTTP header name used for webhook signatures.
    /// </summary>
    public const string HeaderName = "X-Hub-Signature-256";

    /// <summary>
    /// Computes the lowercase hex HMAC-SHA256 digest of the exact UTF-8 bytes of <paramref name="rawBody"/>.
    /// </summary>
    public static string CreateHeaderValue(string secret, string rawBody)
    {
        // An empty secret is rejected, but an empty body is allowed and still produces a digest.
        ArgumentException.ThrowIfNullOrEmpty(secret);
        ArgumentNullException.ThrowIfNull(rawBody);

        var key = Encoding.UTF8.GetBytes(secret);
        var bodyBytes = Encoding.UTF8.GetBytes(rawBody);
        var digest = HMACSHA256.HashData(key, bodyBytes);
        // Receivers must hash the exact raw body they received. Re-serialized JSON with different
        // spacing or key order gives a different digest.
        return $"sha256={Convert.ToHexStringLower(digest)}";
    }
}
