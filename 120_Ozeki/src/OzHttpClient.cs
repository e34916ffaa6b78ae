/*
 * Sends outgoing HTTP requests described by an OzHttpDownloadParams and writes the outcome back
 * into it. String requests go through httpDownload, which uses the shared HttpClient, or a one-off
 * client when a proxy or certificate setting needs its own handler. File and byte transfers
 * instead use a WebClientEx made by createWebClient and driven by runTransfer. Both paths fill
 * LogRequest, LogResponse and Error. In Async mode they return true at once and report the end to
 * the progress monitor through finish. The overloads with out parameters build the parameters from
 * a URL and copy the results back out.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Ozeki
{
    /// <summary>
    /// Plain HTTP requests to other servers; the results go into the request's parameters and
    /// the call returns whether an answer came (its status is in ResponseStatusCode; a status
    /// that is no success is also put into Error), false on a transport failure.
    /// </summary>
    public static class OzHttpClient
    {
        /// <summary>
        /// Shared by every request that needs no handler of its own. Its timeout is switched off
        /// because each request gets its deadline from a cancellation token instead.
        /// </summary>
        private static readonly HttpClient client = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

        /// <summary>
        /// Sends the request of the parameters and stores the answer in them; with Async the call
        /// returns true at once and the end goes to the progress monitor.
        /// </summary>
        public static bool HttpDownload(OzHttpDownloadParams p)
        {
            if (p.Async)
            {
                // The transfer's result reaches only the progress monitor; the true returned here
                // just means the work was started.
                Task.Run(() => finish(p, httpDownload(p)));
                return true;
            }
            return httpDownload(p);
        }

        /// <summary>
        /// Sends a request to the URL (with postData as its body, if any): true when a success
        /// answer came, whose body is response; otherwise errorMessage tells why.
        /// </summary>
        public static bool HttpDownload(string url, HTTPRequestMethod method, out string response, out string errorMessage, string postData = null)
        {
            var p = new OzHttpDownloadParams { Url = url, RequestMethod = method, PostData = postData };
            bool answered = HttpDownload(p);
            response = p.ResponseString;
            errorMessage = p.Error;
            // httpDownload counts a non-success status as an answer, so this Error check is what
            // turns, for example, a 404 into false here.
            return answered && p.Error == null;
        }

        private static bool httpDownload(OzHttpDownloadParams p)
        {
            HttpClient ownClient = null;
            try
            {
                HttpClient c = client;
                // A handler with a proxy or a certificate callback can't be put on the shared
                // client. Such requests get a new client, which is disposed in finally.
                if (p.ProxyConfig != null || p.DisableCertificateValidation)
                    c = ownClient = new HttpClient(createHandler(p)) { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
                // The method name is the text OzA_NiceTypeName gives for RequestMethod,
                // upper-cased.
                var method = new HttpMethod(OzA_NiceTypeName.Get(p.RequestMethod).ToUpperInvariant());
                using var request = new HttpRequestMessage(method, p.Url);
                if (!string.IsNullOrEmpty(p.HttpBasicUsername))
                    request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", basicCredentials(p));
                if (p.DisableExpect100Continue)
                    request.Headers.ExpectContinue = false;
                if (!p.KeepAlive)
                    request.Headers.ConnectionClose = true;
                // The default User-Agent is added only when the caller's headers carry none and
                // DisableAttachOzekiHeaders is not set.
                if (!p.DisableAttachOzekiHeaders && !(p.RequestHeaders ?? new()).Keys.Any(k => string.Equals(k, "User-Agent", StringComparison.OrdinalIgnoreCase)))
                    request.Headers.TryAddWithoutValidation("User-Agent", userAgent());
                string contentType = null;
                foreach (var header in p.RequestHeaders ?? new())
                {
                    // Content-Type is a content header, which HttpRequestMessage.Headers does not
                    // accept. It is held back and set on the body, and it is dropped when there is
                    // no body.
                    if (string.Equals(header.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
                        contentType = header.Value;
                    else
                        request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
                if (p.PostData != null)
                {
                    // StringContent supplies its own text/plain type with UTF-8 charset, which the
                    // caller's Content-Type replaces when one is given.
                    request.Content = new StringContent(p.PostData, Encoding.UTF8);
                    if (contentType != null)
                        request.Content.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse(contentType);
                }
                p.LogRequest = method + " " + p.Url + (p.PostData == null ? "" : "\r\n" + p.PostData);

                using var cts = CancellationTokenSource.CreateLinkedTokenSource(p.CancellationToken);
                // The deadline covers sending and reading the body. A timeout of zero or less
                // means 100 seconds. Linking the caller's token lets either side cancel the
                // request.
                cts.CancelAfter(TimeSpan.FromSeconds(p.TimeoutInSec > 0 ? p.TimeoutInSec : 100));
                // Send is the synchronous HttpClient call, so the calling thread blocks until the
                // response headers arrive.
                using var response = c.Send(request, cts.Token);
                p.ResponseStatusCode = response.StatusCode;
                p.ResponseUrl = response.RequestMessage?.RequestUri?.ToString() ?? p.Url;
                p.ResponseBytes = response.Content.ReadAsByteArrayAsync(cts.Token).GetAwaiter().GetResult();
                // The body is always decoded as UTF-8, whatever charset the response names.
                p.ResponseString = Encoding.UTF8.GetString(p.ResponseBytes);
                // Response and content headers are merged into one case-insensitive dictionary,
                // and the values of a repeated header are joined with ", ".
                p.ResponseHeaders = response.Headers.Concat(response.Content.Headers).ToDictionary(h => h.Key, h => string.Join(", ", h.Value), StringComparer.OrdinalIgnoreCase);
                p.LogResponse = (int)response.StatusCode + " " + response.ReasonPhrase + "\r\n" + p.ResponseString;
                if (!response.IsSuccessStatusCode)
                    p.Error = "HTTP " + (int)response.StatusCode + " " + response.ReasonPhrase;
                // Any status counts as an answer; a failure status reaches the caller only through
                // Error.
                return true;
            }
            catch (Exception e)
            {
                // Transport failures, timeouts and cancellations all end here. Returning false
                // tells them apart from an HTTP error status, which returns true.
                p.Error = e.Message;
                p.LogResponse = e.Message;
                return false;
            }
            finally
            {
                ownClient?.Dispose();
            }
        }

        private static SocketsHttpHandler createHandler(OzHttpDownloadParams p)
        {
            var handler = new SocketsHttpHandler();
            OzConf_Proxy proxy = p.ProxyConfig?.Proxy;
            IWebProxy webProxy = proxy?.ToWebProxy();
            // A configured proxy wins. Otherwise, a proxy config that disables the default proxy
            // turns proxying off. With neither, the handler keeps its default behaviour.
            if (webProxy != null)
            {
                handler.Proxy = webProxy;
                handler.UseProxy = true;
            }
            else if (proxy != null && proxy.IsDefaultProxyDisabled)
            {
                handler.UseProxy = false;
            }
            // Either setting makes the handler accept any server certificate.
            if (p.DisableCertificateValidation || p.ProxyConfig?.HttpsClient?.SSLAcceptAllCertificates == true)
                handler.SslOptions.RemoteCertificateValidationCallback = delegate { return true; };
            return handler;
        }

        private static string basicCredentials(OzHttpDownloadParams p)
        {
            // Basic credentials are "user:password" in UTF-8, then Base64-encoded. A null password
            // becomes empty, so a user alone encodes as "user:".
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(p.HttpBasicUsername + ":" + (p.HttpBasicPassword ?? "")));
        }

        private static string userAgent()
        {
            return ProgramSettings.ProductName + "/" + OzFeatureMyComputer.MasterVersion.ToString(3);
        }

        /// <summary>
        /// Reports the end of a transfer to the progress monitor.
        /// </summary>
        private static void finish(OzHttpDownloadParams p, bool success)
        {
            try
            {
                // Exceptions from the monitor are logged here, so they can't escape into a
                // background task or back to the caller.
                if (success) p.ProgressMonitor?.Completed(p);
                else p.ProgressMonitor?.Failed(p);
            }
            catch (Exception e)
            {
                OzLoggerAdvanced.LogException(e, "Progress monitor of " + p.Url + ". ");
            }
        }

        public static bool HttpDownloadUsingHttpClient(OzHttpDownloadParams p)
        {
            return HttpDownload(p);
        }

        public static Task<bool> HttpDownloadUsingHttpClientAsync(OzHttpDownloadParams p)
        {
            // Calls httpDownload directly, so Async and the progress monitor are ignored. The
            // task's result is the answer flag.
            return Task.Run(() => httpDownload(p));
        }

        #region File transfers (cancellable through p.Client)

        /// <summary>
        /// Mirrors httpDownload's settings for WebClientEx. The 100-second default timeout is
        /// converted to milliseconds, and the proxy and certificate rules are the same.
        /// </summary>
        private static WebClientEx createWebClient(OzHttpDownloadParams p)
        {
            var wc = new WebClientEx
            {
                Timeout = (p.TimeoutInSec > 0 ? p.TimeoutInSec : 100) * 1000,
                AcceptAnyCertificate = p.DisableCertificateValidation || p.ProxyConfig?.HttpsClient?.SSLAcceptAllCertificates == true,
                Expect100Continue = !p.DisableExpect100Continue,
                KeepAlive = p.KeepAlive
            };
            OzConf_Proxy proxy = p.ProxyConfig?.Proxy;
            IWebProxy webProxy = proxy?.ToWebProxy();
            if (webProxy != null) wc.Proxy = webProxy;
            else if (proxy != null && proxy.IsDefaultProxyDisabled) wc.Proxy = null;
            foreach (var header in p.RequestHeaders ?? new())
                wc.Headers[header.Key] = header.Value;
            if (!string.IsNullOrEmpty(p.HttpBasicUsername))
                wc.Headers[HttpRequestHeader.Authorization] = "Basic " + basicCredentials(p);
            if (!p.DisableAttachOzekiHeaders && string.IsNullOrEmpty(wc.Headers[HttpRequestHeader.UserAgent]))
                wc.Headers[HttpRequestHeader.UserAgent] = userAgent();
            // Storing the client in the parameters lets the running transfer be cancelled through
            // p.Client.
            p.Client = wc;
            return wc;
        }

        /// <summary>
        /// Runs a transfer of the web client, reports its progress and end to the monitor, and
        /// waits for it unless the parameters say Async. start begins the transfer; end takes
        /// the result and returns the error, or null.
        /// </summary>
        private static bool runTransfer(OzHttpDownloadParams p, WebClientEx wc, Action start, ManualResetEventSlim done, Func<bool> result)
        {
            p.LogRequest = OzA_NiceTypeName.Get(p.RequestMethod).ToUpperInvariant() + " " + p.Url;
            wc.DownloadProgressChanged += (s, e) => p.ProgressMonitor?.ProgressUpdated_Download(e.ProgressPercentage, e.BytesReceived, e.TotalBytesToReceive, p);
            // Upload progress goes through the download callback too, reporting bytes sent instead
            // of bytes received.
            wc.UploadProgressChanged += (s, e) => p.ProgressMonitor?.ProgressUpdated_Download(e.ProgressPercentage, e.BytesSent, e.TotalBytesToSend, p);
            // Started is reported before the transfer begins, so the monitor sees it before either
            // Completed or Failed.
            p.ProgressMonitor?.Started(p);
            try
            {
                // start only begins the asynchronous WebClient operation; its completed handler
                // later sets done.
                start();
            }
            catch (Exception e)
            {
                p.Error = e.Message;
                // A synchronous failure to start is reported as Failed at once, and done is never
                // waited on.
                finish(p, false);
                return false;
            }
            // In Async mode a pool thread waits for the completed event and reports the end. The
            // caller gets true even if the transfer later fails.
            if (p.Async)
            {
                Task.Run(() =>
                {
                    done.Wait();
                    finish(p, result());
                });
                return true;
            }
            // Otherwise the caller blocks until the completed handler sets done, and result then
            // reads the flag that handler wrote.
            done.Wait();
            bool ok = result();
            finish(p, ok);
            return ok;
        }

        private static bool completed(OzHttpDownloadParams p, AsyncCompletedEventArgs e)
        {
            // Cancellation takes precedence over an error, and either one is copied into
            // LogResponse. A clean end returns true and leaves Error untouched.
            if (e.Cancelled) p.Error = "The transfer was cancelled.";
            else if (e.Error != null) p.Error = e.Error.Message;
            else return true;
            p.LogResponse = p.Error;
            return false;
        }

        /// <summary>
        /// GET of the URL into ResponseBytes.
        /// </summary>
        public static bool HttpGetBytes(OzHttpDownloadParams p)
        {
            WebClientEx wc = createWebClient(p);
            var done = new ManualResetEventSlim();
            bool ok = false;
            // The handler stores ok and ResponseBytes before setting done, so both are in place
            // when runTransfer reads them.
            wc.DownloadDataCompleted += (s, e) =>
            {
                ok = completed(p, e);
                if (ok) p.ResponseBytes = e.Result;
                done.Set();
            };
            return runTransfer(p, wc, () => wc.DownloadDataAsync(new Uri(p.Url)), done, () => ok);
        }

        /// <summary>
        /// GET of the URL into the file ResponseFilePath.
        /// </summary>
        public static bool HttpDownloadFile(OzHttpDownloadParams p)
        {
            WebClientEx wc = createWebClient(p);
            var done = new ManualResetEventSlim();
            bool ok = false;
            wc.DownloadFileCompleted += (s, e) =>
            {
                ok = completed(p, e);
                done.Set();
            };
            // The file is written to ResponseFilePath by WebClient itself; only the outcome is
            // recorded in the parameters.
            return runTransfer(p, wc, () => wc.DownloadFileAsync(new Uri(p.Url), p.ResponseFilePath), done, () => ok);
        }

        /// <summary>
        /// POST of the file FilePathToUpload (multipart form) with RequestParameters in the query
        /// string; the answer goes into ResponseString.
        /// </summary>
        public static bool HttpUploadFile(OzHttpUploadParams p)
        {
            // Forced to POST because the upload call below always posts; this also makes
            // LogRequest show POST.
            p.RequestMethod = HTTPRequestMethod.POST;
            WebClientEx wc = createWebClient(p);
            // RequestParameters go into the URL's query string, while the file goes into the
            // multipart body that UploadFileAsync builds.
            if (p.RequestParameters != null) wc.QueryString = p.RequestParameters;
            var done = new ManualResetEventSlim();
            bool ok = false;
            wc.UploadFileCompleted += (s, e) =>
            {
                ok = completed(p, e);
                if (ok)
                {
                    p.ResponseBytes = e.Result;
                    p.ResponseString = Encoding.UTF8.GetString(e.Result);
                    p.LogResponse = p.ResponseString;
                }
                done.Set();
            };
            return runTransfer(p, wc, () => wc.UploadFileAsync(new Uri(p.Url), "POST", p.FilePathToUpload), done, () => ok);
        }

        #endregion

        public static bool HttpGET(OzHttpDownloadParams p)
        {
            // Forces GET, then goes through HttpDownload, so Async and the progress monitor still
            // apply.
            p.RequestMethod = HTTPRequestMethod.GET;
            return HttpDownload(p);
        }

        public static bool HttpPOST(OzHttpDownloadParams p)
        {
            p.RequestMethod = HTTPRequestMethod.POST;
            return HttpDownload(p);
        }

        public static bool HttpGET(string url, out string response)
        {
            return HttpGET(url, out response, out _);
        }

        public static bool HttpGET(string url, out string response, out string errorMessage)
        {
            var p = new OzHttpDownloadParams { Url = url };
            // Unlike the HttpDownload overload with out parameters, this returns true for any
            // answer, including an error status. In that case errorMessage holds the "HTTP code
            // reason" text.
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

        public static bool HttpDownload(string url, HTTPRequestMethod method, string postData, out string response, out Dictionary<string, string> responseHeaders, out string httpCode, out string httpMessage)
        {
            var p = new OzHttpDownloadParams { Url = url, RequestMethod = method, PostData = postData };
            bool ok = HttpDownload(p);
            response = p.ResponseString;
            responseHeaders = p.ResponseHeaders;
            // httpCode is the numeric status as text, e.g. "404". httpMessage carries Error: the
            // status line for an error status, or the exception text for a transport failure.
            httpCode = ((int)p.ResponseStatusCode).ToString();
            httpMessage = p.Error;
            return ok && p.Error == null;
        }
    }
}
