using System.Collections.Generic;
using System.Net;

namespace Ozeki
{
    /// <summary>
    /// One request of OzHttpClient and what came back: the answer's status, URL and text, or
    /// the error; LogRequest and LogResponse hold the exchange as text for logs.
    /// </summary>
    public class OzHttpDownloadParams
    {
        public string Url;
        public HTTPRequestMethod RequestMethod = HTTPRequestMethod.GET;
        public Dictionary<string, string> RequestHeaders = new Dictionary<string, string>();
        public string PostData;
        public int TimeoutInSec = 100;

        public HttpStatusCode ResponseStatusCode;
        public string ResponseUrl;
        public string ResponseString;
        public byte[] ResponseBytes;
        public Dictionary<string, string> ResponseHeaders = new Dictionary<string, string>();
        public string Error;

        public string LogRequest;
        public string LogResponse;

        public bool IsSuccessResponseStatusCode
        {
            get { return (int)ResponseStatusCode >= 200 && (int)ResponseStatusCode <= 299; }
        }

        public void SetContentTypeToJSON(bool withCharset = true)
        {
            RequestHeaders["Content-Type"] = withCharset ? "application/json; charset=utf-8" : "application/json";
        }
    }
}
