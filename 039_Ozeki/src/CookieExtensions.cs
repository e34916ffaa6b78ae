/*
 * Turns a System.Net.Cookie into a Set-Cookie style string: the name=value pair, then each
 * optional attribute the cookie sets, then a fixed SameSite attribute.
 */
using System;
using System.Net;
using System.Text;
using System.Linq;

namespace Ozeki
{
    public static class CookieExtensions
    {
        public static string ToHeaderValue(this Cookie cookie, bool isHttps)
        {
            var headerValue = new StringBuilder();

            headerValue.Append($"{cookie.Name}={cookie.Value}");

            // An Expires left at DateTime.MinValue counts as unset, so no Expires attribute is
            // written; otherwise the time is converted to UTC and formatted with "R" (RFC1123).
            if (cookie.Expires != DateTime.MinValue)
            {
                headerValue.Append($"; Expires={cookie.Expires.ToUniversalTime():R}");
            }

            if (!string.IsNullOrEmpty(cookie.Domain))
            {
                headerValue.Append($"; Domain={cookie.Domain}");
            }

            if (!string.IsNullOrEmpty(cookie.Path))
            {
                headerValue.Append($"; Path={cookie.Path}");
            }

            // Secure is written only when the cookie asks for it and the caller reports HTTPS.
            if (isHttps && cookie.Secure)
            {
                headerValue.Append("; Secure");
            }

            if (cookie.HttpOnly)
            {
                headerValue.Append("; HttpOnly");
            }

            // Every cookie gets SameSite=Strict, whatever its own properties.
            headerValue.Append("; SameSite=Strict");

            return headerValue.ToString();
        }
    }
}
