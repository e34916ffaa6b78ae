/*
 * Adapts HttpListenerResponse to the program's response interface, mostly by forwarding each
 * member. It adds one piece of state, IsClosed, which Abort and both Close overloads set so that a
 * response is closed at most once. The headers wrapper is built once in the constructor over the
 * response's own header collection.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace Ozeki
{
    /// <summary>
    /// Wraps a System.Net response; IsClosed turns true once it is closed or aborted.
    /// </summary>
    public class OzHttpListenerResponseDotNet : IOzHttpListenerResponse
    {
        private HttpListenerResponse _response;
        private OzWebHeaderCollectionDotNet _headers;

        public OzHttpListenerResponseDotNet(HttpListenerResponse response)
        {
            _response = response;
            _headers = new OzWebHeaderCollectionDotNet(_response.Headers);
        }

        public bool IsClosed { get; private set; }

        public void Abort()
        {
            // Abort always forwards to the wrapped response, even after Close. The flag is set
            // first, so later Close calls return at once.
            IsClosed = true;
            _response.Abort();
        }

        public void AddHeader(string name, string value) => _response.AddHeader(name, value);
        public void AppendCookie(Cookie cookie) => _response.AppendCookie(cookie);
        public void AppendHeader(string name, string value) => _response.AppendHeader(name, value);

        public void Close()
        {
            // A second Close does nothing, so callers can close the response without tracking
            // whether another path already did.
            if (IsClosed)
                return;
            IsClosed = true;
            _response.Close();
        }

        public void Close(byte[] responseEntity, bool willBlock)
        {
            if (IsClosed)
                return;
            // The flag is set before the call, so if the wrapped Close throws, the response still
            // reports closed and later Close calls are ignored.
            IsClosed = true;
            _response.Close(responseEntity, willBlock);
        }

        /// <summary>
        /// Redirect and the other forwarders ignore IsClosed and act on the wrapped response
        /// directly.
        /// </summary>
        public void Redirect(string url) => _response.Redirect(url);
        public void SetCookie(Cookie cookie) => _response.SetCookie(cookie);

        public Encoding ContentEncoding { get => _response.ContentEncoding; set => _response.ContentEncoding = value; }
        public long ContentLength64 { get => _response.ContentLength64; set => _response.ContentLength64 = value; }
        public string ContentType { get => _response.ContentType; set => _response.ContentType = value; }
        public CookieCollection Cookies { get => _response.Cookies; set => _response.Cookies = value; }
        public IOzWebHeaderCollection Headers => _headers;
        public bool KeepAlive { get => _response.KeepAlive; set => _response.KeepAlive = value; }
        public Stream OutputStream => _response.OutputStream;
        public Version ProtocolVersion { get => _response.ProtocolVersion; set => _response.ProtocolVersion = value; }
        public string RedirectLocation { get => _response.RedirectLocation; set => _response.RedirectLocation = value; }
        public bool SendChunked { get => _response.SendChunked; set => _response.SendChunked = value; }
        public int StatusCode { get => _response.StatusCode; set => _response.StatusCode = value; }
        public string StatusDescription { get => _response.StatusDescription; set => _response.StatusDescription = value; }
    }
}
