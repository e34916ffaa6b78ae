/*
 * Declares the response side of a listener context: headers, cookies, status, the body stream and
 * redirects. A response ends in one of three ways: Close, Close with a final byte body, or Abort.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace Ozeki
{
    /// <summary>
    /// The response of an IOzHttpListenerContext.
    /// </summary>
    public interface IOzHttpListenerResponse
    {
        void Abort();
        void AddHeader(string name, string value);
        void AppendCookie(Cookie cookie);
        void AppendHeader(string name, string value);
        void Close();
        void Close(byte[] responseEntity, bool willBlock);
        void Redirect(string url);
        void SetCookie(Cookie cookie);

        Encoding ContentEncoding { get; set; }
        long ContentLength64 { get; set; }
        string ContentType { get; set; }
        CookieCollection Cookies { get; set; }
        IOzWebHeaderCollection Headers { get; }
        bool KeepAlive { get; set; }
        Stream OutputStream { get; }
        Version ProtocolVersion { get; set; }
        string RedirectLocation { get; set; }
        /// <summary>
        /// SendChunked and ContentLength64 are the two ways of framing the body: in chunks, or with
        /// its length declared in advance.
        /// </summary>
        bool SendChunked { get; set; }
        int StatusCode { get; set; }
        string StatusDescription { get; set; }

        /// <summary> True once the response has been closed or aborted. </summary>
        bool IsClosed { get; }
    }
}
