namespace Ozeki
{
    /// <summary>
    /// What the site map is asked to find: the page name (the "a" parameter, without any "&amp;..."
    /// part) and the first segment of the request path, which is the prefix of the application
    /// the page belongs to.
    /// </summary>
    public struct OzGSNRequest
    {
        public OzHttpRequestParams Request;

        public string PageName;

        public string Prefix;

        public OzGSNRequest(OzHttpRequestParams request, string pageName)
        {
            Request = request;
            PageName = OzGSN.PageNameOf(pageName);
            Prefix = string.Empty;

            string path = request?.Context?.Request?.Url?.AbsolutePath;
            if (!string.IsNullOrEmpty(path))
            {
                string trimmed = path.Trim('/');
                int slash = trimmed.IndexOf('/');
                Prefix = System.Net.WebUtility.UrlDecode(slash < 0 ? trimmed : trimmed.Substring(0, slash));
            }
        }
    }
}
