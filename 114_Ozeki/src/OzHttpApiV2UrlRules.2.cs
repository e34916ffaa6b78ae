namespace Ozeki
{
    /// <summary>
    /// Shared URL validation rules for webhook registration.
    /// </summary>
    public static class OzHttpApiV2UrlRules
    {
        /// <summary>
        /// Checks whether the given string is a valid absolute HTTP or HTTPS URL.
        /// </summary>
        public static bool IsValidHttpUrl(string url)
        {
            // Any absolute URI with another scheme, such as ftp or file, is rejected.
            return System.Uri.TryCreate(url, System.UriKind.Absolute, out System.Uri parsedUri)
                && (parsedUri.Scheme == System.Uri.UriSchemeHttp || parsedUri.Scheme == System.Uri.UriSchemeHttps);
        }
    }
}
