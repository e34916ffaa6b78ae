/*
 * Declares the request side of a listener context: client certificates, body and header data,
 * cookies, addresses and URL parts. Certificates can be fetched either blocking or through a
 * Begin/End pair. The query string, raw URL and Url have setters, so handlers can change where a
 * request points before later code reads it.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Ozeki
{
    /// <summary>
    /// The request of an IOzHttpListenerContext.
    /// </summary>
    public interface IOzHttpListenerRequest
    {
        /// <summary>
        /// Each Begin call must be completed with EndGetClientCertificate on the returned
        /// IAsyncResult; GetClientCertificate is the blocking form.
        /// </summary>
        IAsyncResult BeginGetClientCertificate(AsyncCallback requestCallback, Object state);
        X509Certificate2 EndGetClientCertificate(IAsyncResult asyncResult);
        X509Certificate2 GetClientCertificate();

        /// <summary> The underlying request object and its type. </summary>
        object ToRequestObjectObject(out Type type);

        string[] AcceptTypes { get; }
        int ClientCertificateError { get; }
        Encoding ContentEncoding { get; }
        /// <summary>
        /// A long, so lengths beyond int's limit of 2147483647 bytes fit.
        /// </summary>
        long ContentLength64 { get; }
        string ContentType { get; }
        CookieCollection Cookies { get; }
        bool CookieExists(string name);
        bool HasEntityBody { get; }
        NameValueCollection Headers { get; }
        string HttpMethod { get; }
        Stream InputStream { get; }
        /// <summary> A fresh copy of the body, readable as many times as needed. </summary>
        Stream InputStreamCopy { get; }
        bool IsAuthenticated { get; }
        bool IsLocal { get; }
        bool IsSecureConnection { get; }
        /// <summary>
        /// A WebSocket request asks for a protocol upgrade rather than an ordinary response.
        /// </summary>
        bool IsWebSocketRequest { get; }
        bool KeepAlive { get; }
        IPEndPoint LocalEndPoint { get; }
        Version ProtocolVersion { get; }
        NameValueCollection QueryString { get; set; }
        string RawUrl { get; set; }
        IPEndPoint RemoteEndPoint { get; }
        Guid RequestTraceIdentifier { get; }
        Uri Url { get; set; }
        Uri UrlReferrer { get; }
        string UserAgent { get; }
        string UserHostAddress { get; }
        string UserHostName { get; }
        string[] UserLanguages { get; }
        string ServiceName { get; }
    }
}
