using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Threading;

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

        /// <summary>
        /// The request and the answer as text for a log.
        /// </summary>
        public string Log
        {
            get { return LogRequest + "\r\n" + LogResponse; }
        }

        /// <summary>
        /// When set, the call returns at once and the end is reported to ProgressMonitor
        /// (Completed or Failed, with these parameters as the state object).
        /// </summary>
        public bool Async;

        /// <summary>
        /// Told when the transfer starts, how far it got and how it ended; the state object it
        /// gets is these parameters.
        /// </summary>
        public IOzProgressMonitor ProgressMonitor;

        /// <summary>
        /// The caller's own object, carried along for the monitor.
        /// </summary>
        public object StateObject;

        /// <summary>
        /// Where HttpDownloadFile saves the answer.
        /// </summary>
        public string ResponseFilePath;

        /// <summary>
        /// The client of a file transfer while it runs, so it can be cancelled (CancelAsync).
        /// </summary>
        public WebClientEx Client;

        public OzConf_HttpClient ProxyConfig;
        public bool DisableCertificateValidation;
        public bool DisableExpect100Continue;

        /// <summary>
        /// Without it a User-Agent naming the program and its version is sent (unless the
        /// request headers name one).
        /// </summary>
        public bool DisableAttachOzekiHeaders;

        public bool KeepAlive = true;
        public string HttpBasicUsername;
        public string HttpBasicPassword;
        public CancellationToken CancellationToken;
        public CancellationTokenSource CancellationTokenSource;

        public bool IsSuccessResponseStatusCode
        {
            get { return (int)ResponseStatusCode >= 200 && (int)ResponseStatusCode <= 299; }
        }

        public void SetContentTypeToForm()
        {
            RequestHeaders["Content-Type"] = "application/x-www-form-urlencoded";
        }

        public void SetContentTypeToJSON(bool withCharset = true)
        {
            RequestHeaders["Content-Type"] = withCharset ? "application/json; charset=utf-8" : "application/json";
        }
    }

    /// <summary>
    /// A file upload of OzHttpClient: the file goes in a multipart form, the parameters in the
    /// query string.
    /// </summary>
    public class OzHttpUploadParams : OzHttpDownloadParams
    {
        public string FilePathToUpload;
        public NameValueCollection RequestParameters = new NameValueCollection();
    }
}
