using System.Web;

namespace CyneTra
{
    /// <summary>
    /// URL encoding as forms and query strings use it ('+' for space).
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
    }
}
