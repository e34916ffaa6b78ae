using System;

namespace Ozeki;

/// <summary>
/// Thin utility class providing uniform URL validation rules.
/// Provides centralized logic to check whether a string represents a valid absolute HTTP or HTTPS URL.
/// </summary>
public static class OzHttpApiV2UrlRules
{
    /// <summary>
    /// Evaluates whether the supplied input url string is a valid absolute HTTP or HTTPS URL.
    /// </summary>
    /// <param name="url">The raw URL string to verify.</param>
    /// <returns>True if absolute HTTP/HTTPS; otherwise false.</returns>
    public static bool IsValidHttpUrl(string url)
    {
        return Uri.TryCreate(url, UriKind.Absolute, out Uri? uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
    }
}
