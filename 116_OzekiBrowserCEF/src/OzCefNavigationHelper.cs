/*
 * Resolves link targets against the current page address, compares origins and hands http or https
 * links to the operating system's default browser. ResolveUrl returns absolute inputs in their
 * normalized Uri form and resolves relative ones against the current page. OpenInDefaultBrowser
 * checks the scheme with IsHttpUrl before launching and logs, rather than throws, any failure.
 */
using System;
using System.Diagnostics;
using Ozeki.Common;

namespace Ozeki.Browser.CEF;

/// <summary>
///     Helper methods to resolve URLs, check scheme/origin, and open external links.
/// </summary>
internal static class OzCefNavigationHelper
{
    public static string ResolveUrl(string url, string currentUrl)
    {
        if (Uri.TryCreate(url, UriKind.Absolute, out var absoluteUri))
            return absoluteUri.ToString();
        if (Uri.TryCreate(currentUrl, UriKind.Absolute, out var currentUri) &&
            Uri.TryCreate(currentUri, url, out var resolvedUri))
            return resolvedUri.ToString();
        // If neither address forms an absolute URI, the raw input is returned as given.
        return url;
    }

    public static bool IsHttpUrl(string url)
    {
        return Uri.TryCreate(url, UriKind.Absolute, out var uri) &&
               (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
    }

    public static bool IsSameOrigin(string url, string currentUrl)
    {
        if (!Uri.TryCreate(url, UriKind.Absolute, out var targetUri)) return false;
        if (!Uri.TryCreate(currentUrl, UriKind.Absolute, out var currentUri)) return false;

        // The authority part holds scheme, host and any non-default port, so http and https
        // versions of one host count as different origins.
        return string.Equals(
            targetUri.GetLeftPart(UriPartial.Authority),
            currentUri.GetLeftPart(UriPartial.Authority),
            StringComparison.OrdinalIgnoreCase);
    }

    public static void OpenInDefaultBrowser(string url)
    {
        try {
            if (!IsHttpUrl(url)) {
                OzLogger.Log(OzFeatureCEF.Instance.LogSource, LogLevel.Warning,
                    $"Not opening URL in default browser, only http and https addresses are supported: {url}");
                return;
            }
            OzLogger.Log(OzFeatureCEF.Instance.LogSource, LogLevel.Warning,
                $"Opening URL in default browser: {url}");
            // UseShellExecute makes the operating system pick the handler registered for the URL's
            // scheme.
            Process.Start(new ProcessStartInfo
            {
                FileName = url,
                UseShellExecute = true
            });
        } catch (Exception ex) {
            OzLoggerAdvanced.LogException(OzLogger.DefaultLogSource, ex,
                "Failed to open URL in default browser.");
        }
    }
}
