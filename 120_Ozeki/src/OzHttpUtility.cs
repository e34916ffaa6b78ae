using System.Web;

namespace Ozeki
{
    /// <summary>
    /// Encoding of text for URLs ('+' for space, as forms and query strings use it), HTML and
    /// JavaScript strings.
    /// </summary>
    public static class OzHttpUtility
    {
        /// <summary>
        /// The parameters of a query ("a=1&amp;b=2"; a whole URL's query part is taken from its
        /// '?'), decoded with the encoding (UTF-8 when none is given).
        /// </summary>
        public static System.Collections.Specialized.NameValueCollection ParseQueryString(string query, System.Text.Encoding encoding = null)
        {
            query ??= "";
            int q = query.IndexOf('?');
            if (q >= 0) query = query.Substring(q + 1);
            return HttpUtility.ParseQueryString(query, encoding ?? System.Text.Encoding.UTF8);
        }

        public static string UrlDecode(string s)
        {
            return s == null ? "" : HttpUtility.UrlDecode(s);
        }

        public static string UrlDecode(string s, System.Text.Encoding encoding)
        {
            return s == null ? "" : HttpUtility.UrlDecode(s, encoding ?? System.Text.Encoding.UTF8);
        }

        public static string UrlEncode(string s)
        {
            return s == null ? "" : HttpUtility.UrlEncode(s);
        }

        public static string UrlEncode(string s, System.Text.Encoding encoding)
        {
            return s == null ? "" : HttpUtility.UrlEncode(s, encoding ?? System.Text.Encoding.UTF8);
        }

        public static string HtmlEncode(string s)
        {
            return s == null ? "" : HttpUtility.HtmlEncode(s);
        }

        public static string HtmlDecode(string s)
        {
            return s == null ? "" : HttpUtility.HtmlDecode(s);
        }

        public static string JavaScriptStringEncode(string s)
        {
            return HttpUtility.JavaScriptStringEncode(s ?? "");
        }

        public static string JavaScriptStringEncode(string s, bool addDoubleQuotes)
        {
            return HttpUtility.JavaScriptStringEncode(s ?? "", addDoubleQuotes);
        }
    }
}
