using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace ozHttpListener
{
	/// <summary>
	/// Portable HTTP listener used where the system HttpListener is not supported: it listens on
	/// the port of its first prefix ("http://host:port/path/") with a TcpListener and serves one
	/// request per connection.
	/// </summary>
	public class HttpListener
	{
		private readonly List<string> prefixes = new List<string>();
		private TcpListener tcpListener;

		public ICollection<string> Prefixes => prefixes;
		public bool IsListening { get; private set; }

		public void Start()
		{
			if (IsListening)
				return;
			if (prefixes.Count == 0)
				throw new InvalidOperationException("No prefix is set.");
			Uri uri = new Uri(prefixes[0].Replace("://*", "://0.0.0.0").Replace("://+", "://0.0.0.0"));
			IPAddress address;
			if (!IPAddress.TryParse(uri.Host, out address))
				address = uri.IsLoopback ? IPAddress.Loopback : IPAddress.Any;
			tcpListener = new TcpListener(address, uri.Port);
			tcpListener.Start();
			IsListening = true;
		}

		public void Stop()
		{
			IsListening = false;
			if (tcpListener != null)
				tcpListener.Stop();
		}

		public void Close()
		{
			Stop();
		}

		/// <summary>
		/// Accepts the next connection and reads its request; the callback gets an IAsyncResult
		/// whose AsyncState is the state passed here.
		/// </summary>
		public IAsyncResult BeginGetContext(AsyncCallback callback, object state)
		{
			Task<HttpListenerContext> task = Task.Factory.StartNew(s => Accept(), state);
			if (callback != null)
				task.ContinueWith(t => callback(t));
			return task;
		}

		public HttpListenerContext EndGetContext(IAsyncResult asyncResult)
		{
			try
			{
				return ((Task<HttpListenerContext>)asyncResult).Result;
			}
			catch (AggregateException e)
			{
				throw e.InnerException;
			}
		}

		private HttpListenerContext Accept()
		{
			TcpClient client = tcpListener.AcceptTcpClient();
			return new HttpListenerContext(client);
		}
	}
}
