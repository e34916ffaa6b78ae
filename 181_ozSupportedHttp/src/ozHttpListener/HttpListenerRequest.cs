/*
 * Parses one HTTP request from a connection stream in the constructor: the request line first,
 * then header lines up to the first empty one, then exactly as many body bytes as Content-Length
 * names, held in a memory stream. ReadLine takes one byte at a time so none of the body is
 * consumed while reading the head. After parsing, the URL is rebuilt from the Host header and the
 * raw path, and the query string is decoded from it. The remaining properties are worked out from
 * the headers on every read.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Web;

namespace ozHttpListener
{
	/// <summary>
	/// A request parsed from the connection: request line, headers, and the body of
	/// Content-Length bytes.
	/// </summary>
	public class HttpListenerRequest
	{
		public string HttpMethod { get; private set; }
		public string RawUrl { get; private set; }
		public Version ProtocolVersion { get; private set; }
		/// <summary>
		/// Names are matched in any letter case, and a header sent twice reads back as both values
		/// joined by a comma.
		/// </summary>
		public NameValueCollection Headers { get; } = new WebHeaderCollection();
		public NameValueCollection QueryString { get; private set; }
		public CookieCollection Cookies { get; } = new CookieCollection();
		public Stream InputStream { get; private set; }
		public IPEndPoint LocalEndPoint { get; private set; }
		public IPEndPoint RemoteEndPoint { get; private set; }
		public Uri Url { get; private set; }

		public long ContentLength64 { get; private set; }
		/// <summary>
		/// This is true only when Content-Length parsed to a positive number.
		/// </summary>
		public bool HasEntityBody => ContentLength64 > 0;
		public string ContentType => Headers["Content-Type"];
		public string UserAgent => Headers["User-Agent"];
		public string UserHostName => Headers["Host"];
		public string UserHostAddress => LocalEndPoint?.ToString();
		public Uri UrlReferrer => Headers["Referer"] == null ? null : new Uri(Headers["Referer"], UriKind.RelativeOrAbsolute);

		public Encoding ContentEncoding
		{
			get
			{
				string type = ContentType ?? "";
				// For "text/plain; charset=\"utf-8\"" the text after "charset=" is trimmed of
				// quotes, spaces and semicolons to utf-8. An unknown name throws ArgumentException
				// and falls through to Encoding.Default.
				int i = type.IndexOf("charset=", StringComparison.OrdinalIgnoreCase);
				if (i >= 0)
				{
					try { return Encoding.GetEncoding(type.Substring(i + 8).Trim('"', ' ', ';')); }
					catch (ArgumentException) { }
				}
				return Encoding.Default;
			}
		}

		internal HttpListenerRequest(Stream stream, TcpClient client)
		{
			LocalEndPoint = client.Client.LocalEndPoint as IPEndPoint;
			RemoteEndPoint = client.Client.RemoteEndPoint as IPEndPoint;

			// Parts are split on single spaces. At the end of the stream ReadLine gives "", which
			// splits into one part and so throws.
			string[] requestLine = ReadLine(stream).Split(' ');
			if (requestLine.Length < 3)
				throw new ProtocolViolationException("Invalid request line.");
			HttpMethod = requestLine[0];
			RawUrl = requestLine[1];
			// Any version not ending in "1.0" counts as 1.1, e.g. "HTTP/2.0".
			ProtocolVersion = requestLine[2].EndsWith("1.0") ? HttpVersion.Version10 : HttpVersion.Version11;

			string line;
			// Stops at the blank line or at the end of the stream. Lines with no colon, or with a
			// colon first, are skipped.
			while ((line = ReadLine(stream)).Length > 0)
			{
				int colon = line.IndexOf(':');
				if (colon > 0)
					Headers.Add(line.Substring(0, colon).Trim(), line.Substring(colon + 1).Trim());
			}

			long length;
			// A missing or unparsable Content-Length leaves length at 0, so no body is read.
			long.TryParse(Headers["Content-Length"], out length);
			ContentLength64 = length;
			byte[] body = new byte[length];
			int read = 0;
			// Keeps reading until length bytes have arrived or the stream ends. A short body keeps
			// only the bytes that were read.
			while (read < length)
			{
				int n = stream.Read(body, read, (int)length - read);
				if (n <= 0)
					break;
				read += n;
			}
			// Wraps only the first read bytes and leaves the buffer writable and publicly visible.
			InputStream = new MemoryStream(body, 0, read, true, true);

			string host = UserHostName ?? (LocalEndPoint == null ? "localhost" : LocalEndPoint.ToString());
			// Host "h:8080" with RawUrl "/a?x=1" gives query "?x=1", so QueryString holds x = 1.
			Url = new Uri("http://" + host + RawUrl);
			QueryString = HttpUtility.ParseQueryString(Url.Query);
		}

		/// <summary>
		/// Reads one CRLF-terminated line byte by byte, so the body that follows stays in the stream.
		/// </summary>
		private static string ReadLine(Stream stream)
		{
			StringBuilder sb = new StringBuilder();
			int b;
			// Stops at LF and drops every CR. Each byte becomes one char, so multi-byte UTF-8 is
			// not decoded.
			while ((b = stream.ReadByte()) >= 0 && b != '\n')
			{
				if (b != '\r')
					sb.Append((char)b);
			}
			return sb.ToString();
		}
	}
}
