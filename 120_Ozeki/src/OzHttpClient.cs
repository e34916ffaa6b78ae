using System;
using System.Linq;
using System.Net.Http;
using System.Text;

namespace Ozeki
{
    /// <summary>
    /// Plain HTTP requests to other servers; the results go into the request's parameters and
    /// the call returns whether an answer with a success status came.
    /// </summary>
    public static class OzHttpClient
    {
        private static readonly HttpClient client = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

        public static bool HttpDownload(OzHttpDownloadParams p)
        {
            try
            {
                var method = new HttpMethod(OzA_NiceTypeName.Get(p.RequestMethod).ToUpperInvariant());
                using var request = new HttpRequestMessage(method, p.Url);
                string contentType = null;
                foreach (var header in p.RequestHeaders ?? new())
                {
                    if (string.Equals(header.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
                        contentType = header.Value;
                    else
                        request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
                if (p.PostData != null)
                {
                    request.Content = new StringContent(p.PostData, Encoding.UTF8);
                    if (contentType != null)
                        request.Content.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse(contentType);
                }
                p.LogRequest = method + " " + p.Url + (p.PostData == null ? "" : "\r\n" + p.PostData);

                using var cts = new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(p.TimeoutInSec > 0 ? p.TimeoutInSec : 100));
                using var response = client.Send(request, cts.Token);
                p.ResponseStatusCode = response.StatusCode;
                p.ResponseUrl = response.RequestMessage?.RequestUri?.ToString() ?? p.Url;
                p.ResponseBytes = response.Content.ReadAsByteArrayAsync(cts.Token).GetAwaiter().GetResult();
                p.ResponseString = Encoding.UTF8.GetString(p.ResponseBytes);
                p.ResponseHeaders = response.Headers.Concat(response.Content.Headers).ToDictionary(h => h.Key, h => string.Join(", ", h.Value), StringComparer.OrdinalIgnoreCase);
                p.LogResponse = (int)response.StatusCode + " " + response.ReasonPhrase + "\r\n" + p.ResponseString;
                if (!response.IsSuccessStatusCode)
                {
                    p.Error = "HTTP " + (int)response.StatusCode + " " + response.ReasonPhrase;
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                p.Error = e.Message;
                p.LogResponse = e.Message;
                return false;
            }
        }

        public static bool HttpGET(OzHttpDownloadParams p)
        {
            p.RequestMethod = HTTPRequestMethod.GET;
            return HttpDownload(p);
        }

        public static bool HttpPOST(OzHttpDownloadParams p)
        {
            p.RequestMethod = HTTPRequestMethod.POST;
            return HttpDownload(p);
        }

        public static bool HttpGET(string url, out string response, out string errorMessage)
        {
            var p = new OzHttpDownloadParams { Url = url };
            bool ok = HttpGET(p);
            response = p.ResponseString;
            errorMessage = p.Error;
            return ok;
        }

        public static bool HttpPOST(string url, string postData, out string response, out string errorMessage)
        {
            var p = new OzHttpDownloadParams { Url = url, PostData = postData };
            bool ok = HttpPOST(p);
            response = p.ResponseString;
            errorMessage = p.Error;
            return ok;
        }
    }
}
