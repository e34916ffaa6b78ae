/*
 * Buffers a response body in memory and sends the whole response at once in Close: the status
 * line, Content-Type, a Content-Length counted from the buffered bytes, cookies, extra headers and
 * Connection: close, then the body, after which the connection is closed. The closed flag makes
 * Close and Abort one-shot, and Abort drops the connection without sending anything.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace ozHttpListener
{
	/// <summary>
	/// The response is collected in OutputStream and written to the connection, with its status
	/// line and headers, on Close.
	/// </summary>
	public class HttpListenerResponse
	{
		private readonly TcpClient client;
		private bool closed;

		public Encoding ContentEncoding { get; set; }
		public long ContentLength64 { get; set; } = -1;
		public string ContentType { get; set; }
		public Stream OutputStream { get; } = new MemoryStream();
		public Version ProtocolVersion { get; set; }
		public bool SendChunked { get; set; }
		public int StatusCode { get; set; } = 200;
		public string StatusDescription { get; set; } = "OK";
		public CookieCollection Cookies { get; set; } = new CookieCollection();
		public WebHeaderCollection Headers { get; set; } = new WebHeaderCollection();

		internal HttpListenerResponse(TcpClient client, Version version)
		{
			this.client = client;
			ProtocolVersion = version;
		}

		public void AddHeader(string name, string value)
		{
			// Set replaces an earlier value of the same name instead of adding a second line.
			Headers.Set(name, value);
		}

		public void Abort()
		{
			closed = true;
			client.Close();
		}

		public void Close()
		{
			if (closed)
				return;
			// The flag is set before writing, so a later Close does nothing even if this write
			// throws.
			closed = true;
			try
			{
				// The cast relies on OutputStream being the MemoryStream created by this class.
				// ToArray copies just the bytes written.
				byte[] body = ((MemoryStream)OutputStream).ToArray();
				StringBuilder head = new StringBuilder();
				// The Version prints as e.g. "1.1", giving "HTTP/1.1 200 OK".
				head.Append("HTTP/").Append(ProtocolVersion).Append(' ').Append(StatusCode).Append(' ').Append(StatusDescription).Append("\r\n");
				if (ContentType != null)
					head.Append("Content-Type: ").Append(ContentType).Append("\r\n");
				head.Append("Content-Length: ").Append(body.Length).Append("\r\n");
				foreach (Cookie cookie in Cookies)
					head.Append("Set-Cookie: ").Append(cookie).Append("\r\n");
				foreach (string name in Headers.AllKeys)
					head.Append(name).Append(": ").Append(Headers[name]).Append("\r\n");
				head.Append("Connection: close\r\n\r\n");
				NetworkStream stream = client.GetStream();
				byte[] headBytes = Encoding.ASCII.GetBytes(head.ToString());
				stream.Write(headBytes, 0, headBytes.Length);
				stream.Write(body, 0, body.Length);
				stream.Flush();
			}
			finally
			{
				// Runs even when a write throws, so the connection is always closed.
				client.Close();
			}
		}
	}
}
