using System.Web;

namespace Ozeki
{
    /// <summary>
    /// Encoding of text for URLs ('+' for space, as forms and query strings use it), HTML and
    /// JavaScript strings.
    /// </summary>
    public static class OzHttpUtility
    {
        public static string UrlDecode(string s)
        {
            return s == null ? "" : HttpUtility.UrlDecode(s);
        }

        public static string UrlEncode(string s)
        {
            return s == null ? "" : HttpUtility.UrlEncode(s);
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
