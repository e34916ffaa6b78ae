using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using SocketHttpListener.Net;

namespace Ozeki
{
    /// <summary>
    /// Wraps a SocketHttpListener request; Url, RawUrl and QueryString can be overridden locally
    /// without touching the underlying request.
    /// </summary>
    public class OzHttpListenerRequestMono : IOzHttpListenerRequest
    {
        private HttpListenerRequest _request;

        /// <summary>
        /// Cached copy of the whole request body, filled the first time InputStreamCopy is read.
        /// </summary>
        private MemoryStream _stream;

        /// <summary>
        /// The local override fields stay null until set or first read, and then take precedence
        /// over the request's own values.
        /// </summary>
        private NameValueCollection _QueryString;
        private string _rawURL;
        private Uri _Url;

        public OzHttpListenerRequestMono(HttpListenerRequest request)
        {
            _request = request;
        }

        /// <summary> Begins an asynchronous request for the client's X.509 v.3 certificate. </summary>
        public IAsyncResult BeginGetClientCertificate(AsyncCallback requestCallback, Object state)
        {
            // The result must be handed to EndGetClientCertificate on this wrapper.
            return _request.BeginGetClientCertificate(requestCallback, state);
        }

        /// <summary> Ends an asynchronous request for the client's X.509 v.3 certificate. </summary>
        public X509Certificate2 EndGetClientCertificate(IAsyncResult asyncResult)
        {
            return _request.EndGetClientCertificate(asyncResult);
        }

        /// <summary> Gets the client's X.509 v.3 certificate. </summary>
        public X509Certificate2 GetClientCertificate()
        {
            return _request.GetClientCertificate();
        }

        /// <summary> Gets the HttpListenerRequest underlying the OzHttpListenerRequestMono. </summary>
        public object ToRequestObjectObject(out Type type)
        {
            type = _request.GetType();
            return _request;
        }

        /// <summary> Gets the media types that are acceptable for the response data. </summary>
        public string[] AcceptTypes => _request.AcceptTypes;

        /// <summary> Gets the error code that is supplied with a client certificate. </summary>
        public int ClientCertificateError => _request.ClientCertificateError;

        /// <summary> Gets the content encoding that can be used with data sent with the request. </summary>
        public Encoding ContentEncoding => _request.ContentEncoding;

        /// <summary>
        /// Gets the length of the body data included in the request.
        /// </summary>
        public long ContentLength64 => _request.ContentLength64;

        /// <summary>
        /// Gets the MIME type of the body data included in the request.
        /// </summary>
        public string ContentType => _request.ContentType;

        /// <summary> Gets the cookies sent with the request. </summary>
        public CookieCollection Cookies => _request.Cookies;

        /// <summary>Gets a value indicating whether there is a cookie of the specified name in the request.</summary>
        public bool CookieExists(string name)
        {
            // Matching is by exact, case-sensitive name; the first match wins.
            CookieCollection cookieCollection = Cookies;
            int cookieCount = cookieCollection.Count;
            for (int i = 0; i < cookieCount; ++i)
            {
                var cookie = cookieCollection[i];
                if (cookie.Name == name)
                    return true;
            }
            return false;
        }

        /// <summary> Gets a value indicating whether the request has associated body data. </summary>
        public bool HasEntityBody => _request.HasEntityBody;

        /// <summary> Gets the collection of header name/value pairs sent in the request. </summary>
        public NameValueCollection Headers => _request.Headers;

        /// <summary> Gets the HTTP method specified by the client. </summary>
        public string HttpMethod => _request.HttpMethod;

        /// <summary> Gets a stream that contains the body data sent by the client. </summary>
        public Stream InputStream => _request.InputStream;

        /// <summary> Gets a fresh copy of the body data sent by the client. </summary>
        public Stream InputStreamCopy
        {
            get
            {
                // Ensure HttpListenerRequest is exhausted of its stream
                if (_stream == null)
                {
                    // The first read pulls the whole body into memory, so large uploads are held
                    // in full for the life of this wrapper.
                    _stream = new MemoryStream();
                    _request.InputStream.CopyTo(_stream);
                    _stream.Seek(0, SeekOrigin.Begin);
                }
                // Make sure this stream is accessible
                MemoryStream s = new MemoryStream();
                // Each call returns a new stream at position 0, so callers can read or dispose
                // their copy without affecting the cache or each other.
                _stream.CopyTo(s);
                // Rewinding the cache after each copy lets the next call copy the full body again.
                _stream.Seek(0, SeekOrigin.Begin);
                s.Seek(0, SeekOrigin.Begin);
                return s;
            }
        }

        /// <summary> Gets a value indicating whether the client sending this request has been authenticated. </summary>
        public bool IsAuthenticated => _request.IsAuthenticated;

        /// <summary> Gets a value that indicates whether the request is sent from the local computer. </summary>
        public bool IsLocal => _request.IsLocal;

        /// <summary> Gets a value indicating whether the TCP connection used to send the request is using the Secure Sockets Layer (SSL) protocol. </summary>
        public bool IsSecureConnection => _request.IsSecureConnection;

        /// <summary> Gets a value indicating whether the request is a WebSocket connection request. </summary>
        public bool IsWebSocketRequest => _request.IsWebSocketRequest;

        /// <summary> Gets a value indicating whether the client requests a persistent connection. </summary>
        public bool KeepAlive => _request.KeepAlive;

        /// <summary> Gets the server IP address and port number to which the request is directed. </summary>
        public IPEndPoint LocalEndPoint => _request.LocalEndPoint;

        /// <summary> Returns the HTTP protocol version used by the request. </summary>
        public Version ProtocolVersion => _request.ProtocolVersion;

        /// <summary> Gets the query string included in the request. </summary>
        public NameValueCollection QueryString
        {
            // The first read caches the request's collection, so changes made through this
            // reference alter the request's own collection.
            get => _QueryString ?? (_QueryString = _request.QueryString);
            set => _QueryString = value;
        }

        /// <summary> Gets the raw url string included in the request. </summary>
        public string RawUrl
        {
            get =>_rawURL ?? (_rawURL = _request.RawUrl);
            set
            {
                _rawURL = value;
                string rawUrl = Url.OriginalString.Substring(0, Url.OriginalString.Length - Url.PathAndQuery.Length);
                _Url = new Uri(rawUrl + (value.StartsWith("/") ? "" : "/") + value);
            }
        }

        /// <summary> Gets the client IP address and port number from which the request originated. </summary>
        public IPEndPoint RemoteEndPoint => _request.RemoteEndPoint;

        /// <summary> Gets the request identifier of the incoming HTTP request. </summary>
        public Guid RequestTraceIdentifier => _request.RequestTraceIdentifier;

        /// <summary> Gets the URL information (without the HTTP protocol) requested by the client. </summary>
        public Uri Url
        {
            // Url is read before it is cached, and the RawUrl setter depends on this getter, so
            // setting RawUrl needs a usable request URL.
            get => _Url ?? (_Url = _request.Url);
            set => _Url = value;
        }

        /// <summary> Gets the Uniform Resource Identifier (URI) of the resource that referred the client to the server. </summary>
        public Uri UrlReferrer => _request.UrlReferrer;

        /// <summary> Gets the user agent presented by the client. </summary>
        public string UserAgent => _request.UserAgent;

        /// <summary> Gets the server IP address and port number to which the request is directed. </summary>
        public string UserHostAddress => _request.UserHostAddress;

        /// <summary> Gets the DNS name and, if provided, the port number specified by the client. </summary>
        public string UserHostName => _request.UserHostName;

        /// <summary> Gets the natural languages that are acceptable as a response, based on data sent with the request. </summary>
        public string[] UserLanguages => _request.UserLanguages;
        
        public string ServiceName => _request.ServiceName;
    }
}
