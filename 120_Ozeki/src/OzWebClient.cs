/*
 * Posts form fields to a URL with WebClient and returns the response body decoded as UTF-8, while
 * network and HTTP errors reach the caller as exceptions.
 */
using System.Collections.Specialized;
using System.Net;
using System.Text;

namespace Ozeki;

public class OzWebClient
{
    public static string? Post(string url, NameValueCollection collection) {
        string? result = null;
        using (var wc = new WebClient()) {
            var res = wc.UploadValues(url, collection);
            result = Encoding.UTF8.GetString(res);
        }

        return result;
    }
}
