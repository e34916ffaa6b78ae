/*
 * Extends WebClient with a per-request timeout, optional acceptance of any server certificate and
 * control of Expect: 100-continue and keep-alive, all applied to each request as it is created.
 * Semafor is reset when a request starts and set when its response arrives or fails, or when an
 * async operation completes, so another thread can wait on it.
 */
using System.Threading;

namespace System.Net
{
    /// <summary>
    /// A WebClient with a request timeout in milliseconds; Semafor is signalled when a request
    /// of the client has finished, so a watchdog can cancel one that hangs.
    /// </summary>
#pragma warning disable SYSLIB0014
    public class WebClientEx : WebClient
    {
        /// <summary>
        /// Milliseconds; 100000 is 100 seconds.
        /// </summary>
        public int Timeout { get; set; } = 100000;

        public ManualResetEvent Semafor { get; set; } = new ManualResetEvent(false);

        /// <summary>
        /// Any server certificate is accepted (e.g. a peer's self-signed one).
        /// </summary>
        public bool AcceptAnyCertificate { get; set; }

        public bool Expect100Continue { get; set; } = true;

        public bool KeepAlive { get; set; } = true;

        protected override WebRequest GetWebRequest(Uri address)
        {
            // Reset before the request exists so a waiter is released only by this request's
            // completion.
            Semafor.Reset();
            WebRequest request = base.GetWebRequest(address);
            if (request != null)
                request.Timeout = Timeout;
            if (request is HttpWebRequest http)
            {
                if (AcceptAnyCertificate)
                    http.ServerCertificateValidationCallback = delegate { return true; };
                // ServicePoint is shared by requests to the same host and port, so this setting
                // also reaches other requests there.
                http.ServicePoint.Expect100Continue = Expect100Continue;
                http.KeepAlive = KeepAlive;
            }
            return request;
        }

        protected override void OnDownloadDataCompleted(DownloadDataCompletedEventArgs e)
        {
            // Async operations obtain their response through another GetWebResponse overload, so
            // these completion handlers are what signal them.
            Semafor.Set();
            base.OnDownloadDataCompleted(e);
        }

        protected override void OnDownloadStringCompleted(DownloadStringCompletedEventArgs e)
        {
            Semafor.Set();
            base.OnDownloadStringCompleted(e);
        }

        protected override void OnUploadDataCompleted(UploadDataCompletedEventArgs e)
        {
            Semafor.Set();
            base.OnUploadDataCompleted(e);
        }

        protected override void OnUploadStringCompleted(UploadStringCompletedEventArgs e)
        {
            Semafor.Set();
            base.OnUploadStringCompleted(e);
        }

        protected override WebResponse GetWebResponse(WebRequest request)
        {
            try
            {
                return base.GetWebResponse(request);
            }
            finally
            {
                // Set in finally so a waiter is released even when the request throws, e.g. on
                // timeout.
                Semafor.Set();
            }
        }
    }
#pragma warning restore SYSLIB0014
}
