/*
 * Wraps two HTTP listener implementations behind one set of classes: the framework HttpListener
 * and the ozHttpListener types. The static flag useMSHTTPAPI, read once from
 * HttpListener.IsSupported, decides which backend every wrapper uses, and every member branches on
 * it. ozSupportedHttpListener owns the listener, and EndGetContext wraps each accepted context.
 * That context hands out request and response wrappers, and the response hands out a header
 * wrapper. Each wrapper fills only the field for the active backend, so the other field stays null
 * unless a caller sets it through MSBase or MonoBase.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;

namespace ozSupportedHttp
{
	public class ozSupportedHttpListener
	{
		/// <summary>
		/// Evaluated once when the type initializes, so every wrapper in the process uses the same
		/// backend for its whole lifetime.
		/// </summary>
		public static readonly bool useMSHTTPAPI = HttpListener.IsSupported;

		private HttpListener msListener;
		private ozHttpListener.HttpListener monoListener;

		/// <summary>
		/// Creates only the active backend's listener. For example, when IsSupported is true,
		/// msListener is built and monoListener stays null, so MonoBase returns null.
		/// </summary>
		public ozSupportedHttpListener()
		{
			if (useMSHTTPAPI)
				msListener = new HttpListener();
			else
				monoListener = new ozHttpListener.HttpListener();
		}

		public HttpListener MSBase { get => msListener; set => msListener = value; }
		public ozHttpListener.HttpListener MonoBase { get => monoListener; set => monoListener = value; }
		/// <summary>
		/// The getter returns the active backend's listener as object. The setter uses an 'as'
		/// cast, so passing the other backend's type, or any unrelated object, stores null without
		/// raising an error.
		/// </summary>
		public object Base
		{
			get
			{
				if (useMSHTTPAPI)
					return msListener;
				else
					return monoListener;
			}
			set
			{
				if (useMSHTTPAPI)
					msListener = value as HttpListener;
				else
					monoListener = value as ozHttpListener.HttpListener;
			}
		}
		/// <summary>
		/// Answers from the static flag alone, so it gives the same type even when the stored
		/// listener is null.
		/// </summary>
		public Type getListenerType
		{
			get
			{
				if (useMSHTTPAPI)
					return typeof(HttpListener);
				else
					return typeof(ozHttpListener.HttpListener);
			}
		}
		/// <summary>
		/// Start, Stop and Close forward to the active listener and throw NullReferenceException if
		/// that field was cleared through Base, MSBase or MonoBase.
		/// </summary>
		public void Start()
		{
			if (useMSHTTPAPI)
				msListener.Start();
			else
				monoListener.Start();
		}

		public void Stop()
		{
			if (useMSHTTPAPI)
				msListener.Stop();
			else
				monoListener.Stop();
		}

		public void Close()
		{
			if (useMSHTTPAPI)
				msListener.Close();
			else
				monoListener.Close();
		}

		/// <summary>
		/// Returns the backend's own live prefix collection, so adding entries here configures the
		/// underlying listener directly.
		/// </summary>
		public System.Collections.Generic.ICollection<string> Prefixes
		{
			get
			{
				if (useMSHTTPAPI)
					return msListener.Prefixes;
				else
					return monoListener.Prefixes;
			}
		}

		/// <summary>
		/// Starts an asynchronous accept on the active backend. The returned IAsyncResult must be
		/// passed to EndGetContext on this same wrapper, because each backend can only complete its
		/// own operations.
		/// </summary>
		public IAsyncResult BeginGetContext(AsyncCallback callback, object state)
		{
			if (useMSHTTPAPI)
				return msListener.BeginGetContext(callback, state);
			else
				return monoListener.BeginGetContext(callback, state);
		}

		/// <summary>
		/// Builds a fresh context wrapper for each accepted request. Only the field for the active
		/// backend is filled; for example, with the framework backend, MonoBase on the result is
		/// null.
		/// </summary>
		public ozSupportedHttpListenerContext EndGetContext(IAsyncResult asyncResult)
		{
			ozSupportedHttpListenerContext supportedContext = new ozSupportedHttpListenerContext();
			if (useMSHTTPAPI)
				supportedContext.MSBase = msListener.EndGetContext(asyncResult);
			else
				supportedContext.MonoBase = monoListener.EndGetContext(asyncResult);

			return supportedContext;
		}

		public bool IsListening
		{
			get
			{
				if (useMSHTTPAPI)
					return msListener.IsListening;
				else
					return monoListener.IsListening;
			}
		}
	}

	public class ozSupportedHttpListenerContext
	{
		/// <summary>
		/// Public flag that starts false; nothing in this class reads or changes it.
		/// </summary>
		public bool served = false;
		private System.Net.HttpListenerContext msListenerContext;
		private ozHttpListener.HttpListenerContext monoListenerContext;

		/// <summary>
		/// One request wrapper and one response wrapper are kept per context and reused on every
		/// access rather than created per call.
		/// </summary>
		private ozSupportedHttpListenerRequest request = new ozSupportedHttpListenerRequest();
		private ozSupportedHttpListenerResponse response = new ozSupportedHttpListenerResponse();

		/// <summary>
		/// In framework mode the getter returns the framework context. In the other mode it returns
		/// the ozHttpListener context when set, and otherwise falls back to whatever MSBase holds,
		/// which may be null.
		/// </summary>
		public object Base
		{
			get
			{
				if (ozSupportedHttpListener.useMSHTTPAPI)
					return msListenerContext;
				else
				{
					if (monoListenerContext != null)
					{
						return monoListenerContext;
					}
					else
					{
						return msListenerContext;
					}
				}
			}
			set
			{
				if (ozSupportedHttpListener.useMSHTTPAPI)
					msListenerContext = value as System.Net.HttpListenerContext;
				else
					monoListenerContext = value as ozHttpListener.HttpListenerContext;
			}
		}
		public System.Net.HttpListenerContext MSBase { get => msListenerContext; set => msListenerContext = value; }
		public ozHttpListener.HttpListenerContext MonoBase { get => monoListenerContext; set => monoListenerContext = value; }
		/// <summary>
		/// Repoints the shared request wrapper at the current context's request on every read, then
		/// returns that same instance. The context for the active backend must already be set, as
		/// EndGetContext does, or the access throws NullReferenceException.
		/// </summary>
		public ozSupportedHttpListenerRequest Request
		{
			get
			{
				if (ozSupportedHttpListener.useMSHTTPAPI)
					request.MSBase = msListenerContext.Request;
				else
					request.MonoBase = monoListenerContext.Request;
				return request;
			}
		}
		/// <summary>
		/// Works like Request: the single response wrapper is refreshed from the active context
		/// each time and returned. Repeated reads therefore give the same object.
		/// </summary>
		public ozSupportedHttpListenerResponse Response
		{
			get
			{
				if (ozSupportedHttpListener.useMSHTTPAPI)
					response.MSBase = msListenerContext.Response;
				else
					response.MonoBase = monoListenerContext.Response;
				return response;
			}
		}
	}

	public class ozSupportedHttpListenerRequest
	{
		private System.Net.HttpListenerRequest msRequest;
		private ozHttpListener.HttpListenerRequest monoRequest;

		/// <summary>
		/// As in the listener wrapper, the setter's 'as' cast silently stores null when given an
		/// object of the wrong type.
		/// </summary>
		public object Base
		{
			get
			{
				if (ozSupportedHttpListener.useMSHTTPAPI)
					return msRequest;
				else
					return monoRequest;
			}
			set
			{
				if (ozSupportedHttpListener.useMSHTTPAPI)
					msRequest = value as System.Net.HttpListenerRequest;
				else
					monoRequest = value as ozHttpListener.HttpListenerRequest;
			}
		}
		public System.Net.HttpListenerRequest MSBase { get => msRequest; set => msRequest = value; }
		public ozHttpListener.HttpListenerRequest MonoBase { get => monoRequest; set => monoRequest = value; }

		/// <summary>
		/// Every read-only property below picks a backend with the static flag and forwards to that
		/// request object's property of the same name. The chosen field must be non-null, or the
		/// read throws.
		/// </summary>
		public System.Text.Encoding ContentEncoding => ozSupportedHttpListener.useMSHTTPAPI ? msRequest.ContentEncoding : monoRequest.ContentEncoding;
		public long ContentLength64 => ozSupportedHttpListener.useMSHTTPAPI ? msRequest.ContentLength64 : monoRequest.ContentLength64;
		public string ContentType => ozSupportedHttpListener.useMSHTTPAPI ? msRequest.ContentType : monoRequest.ContentType;
		public Stream InputStream => ozSupportedHttpListener.useMSHTTPAPI ? msRequest.InputStream : monoRequest.InputStream;
		public Version ProtocolVersion => ozSupportedHttpListener.useMSHTTPAPI ? msRequest.ProtocolVersion : monoRequest.ProtocolVersion;
		public Uri Url => ozSupportedHttpListener.useMSHTTPAPI ? msRequest.Url : monoRequest.Url;
		public Uri UrlReferrer => ozSupportedHttpListener.useMSHTTPAPI ? msRequest.UrlReferrer : monoRequest.UrlReferrer;
		public string UserAgent => ozSupportedHttpListener.useMSHTTPAPI ? msRequest.UserAgent : monoRequest.UserAgent;
		public string UserHostAddress => ozSupportedHttpListener.useMSHTTPAPI ? msRequest.UserHostAddress : monoRequest.UserHostAddress;
		public string UserHostName => ozSupportedHttpListener.useMSHTTPAPI ? msRequest.UserHostName : monoRequest.UserHostName;
		public System.Net.IPEndPoint LocalEndPoint => ozSupportedHttpListener.useMSHTTPAPI ? msRequest.LocalEndPoint : monoRequest.LocalEndPoint;
		public NameValueCollection QueryString => ozSupportedHttpListener.useMSHTTPAPI ? msRequest.QueryString : monoRequest.QueryString;
		public string RawUrl => ozSupportedHttpListener.useMSHTTPAPI ? msRequest.RawUrl : monoRequest.RawUrl;
		public System.Net.IPEndPoint RemoteEndPoint => ozSupportedHttpListener.useMSHTTPAPI ? msRequest.RemoteEndPoint : monoRequest.RemoteEndPoint;
		public NameValueCollection Headers => ozSupportedHttpListener.useMSHTTPAPI ? msRequest.Headers : monoRequest.Headers;
		public string HttpMethod => ozSupportedHttpListener.useMSHTTPAPI ? msRequest.HttpMethod : monoRequest.HttpMethod;
		public CookieCollection Cookies => ozSupportedHttpListener.useMSHTTPAPI ? msRequest.Cookies : monoRequest.Cookies;
		public bool HasEntityBody => ozSupportedHttpListener.useMSHTTPAPI ? msRequest.HasEntityBody : monoRequest.HasEntityBody;
	}

	public class ozSupportedHttpListenerResponse
	{
		private System.Net.HttpListenerResponse msResponse;
		private ozHttpListener.HttpListenerResponse monoResponse;

		public object Base
		{
			get
			{
				if (ozSupportedHttpListener.useMSHTTPAPI)
					return msResponse;
				else
					return monoResponse;
			}
			set
			{
				if (ozSupportedHttpListener.useMSHTTPAPI)
					msResponse = value as System.Net.HttpListenerResponse;
				else
					monoResponse = value as ozHttpListener.HttpListenerResponse;
			}
		}
		public System.Net.HttpListenerResponse MSBase { get => msResponse; set => msResponse = value; }
		public ozHttpListener.HttpListenerResponse MonoBase { get => monoResponse; set => monoResponse = value; }

		/// <summary>
		/// A single header wrapper is reused across reads of Headers and is repointed on each get.
		/// </summary>
		private ozSupportedWebHeaderCollection headers = new ozSupportedWebHeaderCollection();

		/// <summary>
		/// The settable properties below read and write the active backend's response. Values go
		/// straight to the backend, so any validation or exceptions come from that implementation.
		/// </summary>
		public System.Text.Encoding ContentEncoding
		{
			get
			{
				if (ozSupportedHttpListener.useMSHTTPAPI)
					return msResponse.ContentEncoding;
				else
					return monoResponse.ContentEncoding;
			}
			set
			{
				if (ozSupportedHttpListener.useMSHTTPAPI)
					msResponse.ContentEncoding = value;
				else
					monoResponse.ContentEncoding = value;
			}
		}
		public long ContentLength64
		{
			get
			{
				if (ozSupportedHttpListener.useMSHTTPAPI)
					return msResponse.ContentLength64;
				else
					return monoResponse.ContentLength64;
			}
			set
			{
				if (ozSupportedHttpListener.useMSHTTPAPI)
					msResponse.ContentLength64 = value;
				else
					monoResponse.ContentLength64 = value;
			}
		}
		public string ContentType
		{
			get
			{
				if (ozSupportedHttpListener.useMSHTTPAPI)
					return msResponse.ContentType;
				else
					return monoResponse.ContentType;
			}
			set
			{
				if (ozSupportedHttpListener.useMSHTTPAPI)
					msResponse.ContentType = value;
				else
					monoResponse.ContentType = value;
			}
		}
		public Stream OutputStream
		{
			get
			{
				if (ozSupportedHttpListener.useMSHTTPAPI)
					return msResponse.OutputStream;
				else
					return monoResponse.OutputStream;
			}
		}
		public Version ProtocolVersion
		{
			get
			{
				if (ozSupportedHttpListener.useMSHTTPAPI)
					return msResponse.ProtocolVersion;
				else
					return monoResponse.ProtocolVersion;
			}
			set
			{
				if (ozSupportedHttpListener.useMSHTTPAPI)
					msResponse.ProtocolVersion = value;
				else
					monoResponse.ProtocolVersion = value;
			}
		}
		public bool SendChunked
		{
			get
			{
				if (ozSupportedHttpListener.useMSHTTPAPI)
					return msResponse.SendChunked;
				else
					return monoResponse.SendChunked;
			}
			set
			{
				if (ozSupportedHttpListener.useMSHTTPAPI)
					msResponse.SendChunked = value;
				else
					monoResponse.SendChunked = value;
			}
		}
		public int StatusCode
		{
			get
			{
				if (ozSupportedHttpListener.useMSHTTPAPI)
					return msResponse.StatusCode;
				else
					return monoResponse.StatusCode;
			}
			set
			{
				if (ozSupportedHttpListener.useMSHTTPAPI)
					msResponse.StatusCode = value;
				else
					monoResponse.StatusCode = value;
			}
		}
		public string StatusDescription
		{
			get
			{
				if (ozSupportedHttpListener.useMSHTTPAPI)
					return msResponse.StatusDescription;
				else
					return monoResponse.StatusDescription;
			}
			set
			{
				if (ozSupportedHttpListener.useMSHTTPAPI)
					msResponse.StatusDescription = value;
				else
					monoResponse.StatusDescription = value;
			}
		}
		public CookieCollection Cookies
		{
			get
			{
				if (ozSupportedHttpListener.useMSHTTPAPI)
					return msResponse.Cookies;
				else
					return monoResponse.Cookies;
			}
			set
			{
				if (ozSupportedHttpListener.useMSHTTPAPI)
					msResponse.Cookies = value;
				else
					monoResponse.Cookies = value;
			}
		}

		/// <summary>
		/// Abort and Close forward to the backend. With the framework HttpListenerResponse, Abort
		/// drops the connection without finishing the response, while Close sends the response and
		/// releases it.
		/// </summary>
		public void Abort()
		{
			if (ozSupportedHttpListener.useMSHTTPAPI)
				msResponse.Abort();
			else
				monoResponse.Abort();
		}

		public void Close()
		{
			if (ozSupportedHttpListener.useMSHTTPAPI)
				msResponse.Close();
			else
				monoResponse.Close();
		}

		/// <summary>
		/// Adds the header on the underlying response directly, bypassing the cached header
		/// wrapper.
		/// </summary>
		public void AddHeader(string name, string value)
		{
			if (ozSupportedHttpListener.useMSHTTPAPI)
				msResponse.AddHeader(name, value);
			else
				monoResponse.AddHeader(name, value);
		}

		/// <summary>
		/// The getter repoints the cached wrapper at the backend's live header collection, so Add
		/// on the returned wrapper changes the response. The setter reads only the field that
		/// matches the active backend from the given wrapper. A null argument throws, and a wrapper
		/// filled only for the other backend assigns null.
		/// </summary>
		public ozSupportedWebHeaderCollection Headers { get
			{
				if (ozSupportedHttpListener.useMSHTTPAPI)
					headers.MSBase = msResponse.Headers;
				else
					headers.MonoBase = monoResponse.Headers;
				return headers;
			}
			set
			{
				if (ozSupportedHttpListener.useMSHTTPAPI)
					msResponse.Headers = value.MSBase;
				else
					monoResponse.Headers = value.MonoBase;
			}
		}
	}

	public class ozSupportedWebHeaderCollection
	{
		private System.Net.WebHeaderCollection msWebHeaderCollection;
		private ozHttpListener.WebHeaderCollection monoWebHeaderCollection;

		public object Base
		{
			get
			{
				if (ozSupportedHttpListener.useMSHTTPAPI)
					return msWebHeaderCollection;
				else
					return monoWebHeaderCollection;
			}
			set
			{
				if (ozSupportedHttpListener.useMSHTTPAPI)
					msWebHeaderCollection = value as System.Net.WebHeaderCollection;
				else
					monoWebHeaderCollection = value as ozHttpListener.WebHeaderCollection;
			}
		}
		public System.Net.WebHeaderCollection MSBase { get => msWebHeaderCollection; set => msWebHeaderCollection = value; }
		public ozHttpListener.WebHeaderCollection MonoBase { get => monoWebHeaderCollection; set => monoWebHeaderCollection = value; }

		/// <summary>
		/// Forwards to the active backend's collection, which must already be set, for example by
		/// reading ozSupportedWebHeaderCollection through the response's Headers getter.
		/// </summary>
		public void Add(string name, string value)
		{
			if (ozSupportedHttpListener.useMSHTTPAPI)
				msWebHeaderCollection.Add(name, value);
			else
				monoWebHeaderCollection.Add(name, value);
		}
		/// <summary>
		/// Writes one "name: value" line per key, each ending in CRLF. For example, keys
		/// Content-Type=text/html and Server=x give "Content-Type: text/html\r\nServer: x\r\n". An
		/// empty collection gives an empty string. The collection for the active backend must be
		/// set, or enumerating its Keys throws.
		/// </summary>
		public override string ToString()
		{
			System.Text.StringBuilder tos = new System.Text.StringBuilder();
			if (ozSupportedHttpListener.useMSHTTPAPI)
			{
				foreach (string key in MSBase.Keys)
				{
					tos.Append(key + ": " + MSBase[key] + "\r\n");
				}
			}
			else
			{
				foreach (string key in MonoBase.Keys)
				{
					// The ozHttpListener collection is indexed through a cast to
					// NameValueCollection, so each key's value is fetched by string key through
					// that type's indexer.
					tos.Append(key + ": " + ((NameValueCollection)(MonoBase))[key] + "\r\n");
				}
			}
			return tos.ToString();
		}
	}
}
