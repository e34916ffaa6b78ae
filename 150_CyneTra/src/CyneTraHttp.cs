/*
 * Static helpers for a server built on ozSupportedHttp listener contexts. They serve files from a
 * base directory, write an HTML text response, download a URL as text and parse a query string
 * into a dictionary. The public file entry points strip ".." and reject paths that resolve outside
 * the base directory. They then hand off to a private ServeFile that reads the whole file, sets a
 * content type from its extension and writes it to the response. The file and download helpers
 * report most failures through an errorMessage string rather than by throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using ozSupportedHttp;

namespace CyneTra
{
	public class CyneTraHttp
	{
		/// <summary>
		/// The file path is the plain concatenation basedir + filename, so one of them must supply
		/// the separator between them.
		/// </summary>
		public static void ServeFileC(ozSupportedHttpListenerContext context, string basedir, string filename)
		{
			// Removing ".." turns "a/../b" into "a//b", and IsInsideBaseDir then checks the
			// resolved absolute path.
			filename = filename.Replace("..", "");
			if (!IsInsideBaseDir(basedir, basedir + filename))
				return;
			ServeFile(context, basedir + filename);
		}
		public static void ServeFile(ozSupportedHttpListenerContext context, string basedir, string filename)
		{
			filename = filename.Replace("..", "");
			if (!IsInsideBaseDir(basedir, basedir + filename))
				return;
			ServeFile(context, basedir + filename);
		}
		/// <summary>
		/// Both paths are made absolute; relative paths resolve against the current directory, and
		/// an empty basedir means the current directory. The file must start with the root plus a
		/// trailing separator, so a base "/www" does not admit "/www2/x". Case is ignored, and any
		/// exception while resolving counts as outside.
		/// </summary>
		private static bool IsInsideBaseDir(string basedir, string path)
		{
			try
			{
				var root = Path.GetFullPath(string.IsNullOrEmpty(basedir) ? "." : basedir.Replace("/", CyneTraStrings.FileSep));
				if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
					root += Path.DirectorySeparatorChar;
				var full = Path.GetFullPath(path.Replace("/", CyneTraStrings.FileSep));
				return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
			}
			catch (Exception)
			{
				return false;
			}
		}
		/// <summary>
		/// Sets context.served after the attempt whatever the outcome; errorMessage tells whether
		/// serving worked.
		/// </summary>
		public static void ServeFileWithError(ozSupportedHttpListenerContext context, string filename, out string errorMessage)
		{
			ServeFile(context, filename, out errorMessage);
			context.served = true;
		}
		/// <summary>
		/// For callers that do not need the error text.
		/// </summary>
		private static void ServeFile(ozSupportedHttpListenerContext context, string filename)
		{
			string errorMessage;
			ServeFile(context, filename, out errorMessage);
		}
		private static void ServeFile(ozSupportedHttpListenerContext context, string filename, out string errorMessage)
		{
			errorMessage = "";

			if (filename == null)
			{
				errorMessage = "Cannot serve file. The filename is not specified.";
				return;
			}

			if (context == null)
			{
				errorMessage = "Cannot serve file. The Http listener context is null.";
				return;
			}

			var localfilename = filename.Replace("/", CyneTraStrings.FileSep);
			// A missing file only sets errorMessage; no status code is written here.
			if (!File.Exists(localfilename))
			{
				errorMessage = "Cannot serve file. Cannot find file: " + localfilename;
				return;
			}

			Exception exception = null;
			var buf = new byte[0];
			var status = true;

			// Read all bytes from file
			try
			{
				// FileShare.Read lets other readers open the file at the same time; the buffer is
				// sized from the stream length.
				using (var reader = new BinaryReader(File.Open(localfilename, FileMode.Open, FileAccess.Read, FileShare.Read)))
				{
					buf = new byte[reader.BaseStream.Length];
					reader.Read(buf, 0, (int)reader.BaseStream.Length);
				}
			}
			catch (Exception e)
			{
				exception = e;
				status = false;
				errorMessage = "Cannot serve file. Exception during file read: " + exception.Message;
			}

			// A false status means the read threw, so exception is non-null in the 404 branch.
			if (status)
			{
				// set content type
				var filetype = localfilename.Substring(localfilename.LastIndexOf('.') + 1);
				switch (filetype)
				{
					case "js":
						context.Response.ContentType = "text/javascript";
						break;
					case "css":
						context.Response.ContentType = "text/css";
						break;
					case "swf":
						context.Response.ContentType = "application/x-shockwave-flash";
						break;
					case "htm":
						context.Response.ContentType = "text/html";
						break;
					case "html":
						context.Response.ContentType = "text/html";
						break;
					case "txt":
						context.Response.ContentType = "text/plain";
						break;
					case "gif":
						context.Response.ContentType = "image/gif";
						break; 
					case "jpg":
					case "jpeg":
						context.Response.ContentType = "image/jpeg";
						break;
					case "png":
						context.Response.ContentType = "image/png";
						break;
					default:
						// An unknown extension only records the error; the bytes are still written
						// below with whatever ContentType the response already had.
						errorMessage = "Cannot serve file. Cannot set content type, because of unknown file extension.";
						break;
				}

				// try to write buffer
				try
				{
					context.Response.ContentLength64 = buf.Length;
					context.Response.OutputStream.Write(buf, 0, buf.Length);

				}
				catch (Exception e)
				{
					errorMessage = "Cannot serve file. Could not write data to webbrowser. Connection might have been closed. " + e.Message;
				}
			}
			else
			{
				// status false
				// try to write 404 error
				try
				{
					context.Response.StatusCode = 404;
					// A failure setting the status is caught and reported only through
					// errorMessage.
					context.Response.StatusDescription = exception.Message;
				}
				catch (Exception e)
				{
					errorMessage = "Cannot serve file. Could not write HTTP 404 eror. Connection might have been closed. " + e.Message;
				}

			} // if status

		}	// ServeFile
		
		/// <summary>
		/// Picks the encoding from the ContentType, or else from an encoding="utf-8" declaration in
		/// the text, with Encoding.Default as the fallback. The "charset=utf-8" check is
		/// case-sensitive. With no ContentType it uses UTF-8 and then sets a matching text/html
		/// ContentType. It closes the output stream, so nothing can be written afterwards.
		/// </summary>
		public static void ServeHtmlText(ozSupportedHttpListenerContext context, StringBuilder resp)
		{
			var encoding = Encoding.Default;	// if we don't find encoding attributes anywhere..

			if (context.Response.ContentType == null)
			{
				encoding = Encoding.UTF8;
			}
			else if (context.Response.ContentType.Contains("charset=ucs2"))	// this is our own charset hack for partial unicode support
			{
				encoding = Encoding.Unicode;
			}
			else if (context.Response.ContentType.Contains("charset=utf-8") || resp.ToString().ToLowerInvariant().IndexOf("encoding=\"utf-8\"") > -1)
			{
				encoding = Encoding.UTF8;
			}

			// An empty builder is sent as a single space, so the body is never zero-length.
			var buf = encoding.GetBytes(resp.Length > 0 ? resp.ToString() : " ");
			context.Response.ContentLength64 = buf.Length;
			if (context.Response.ContentType == null)
			{
				context.Response.ContentType = "text/html; charset=utf-8";
			}
			context.Response.OutputStream.Write(buf, 0, buf.Length);
			context.Response.OutputStream.Close();
		}


		/// <summary>
		/// Issues a GET with a 60-second overall timeout and 10 seconds per read or write. It
		/// returns the body decoded by StreamReader, which is UTF-8 unless a byte-order mark says
		/// otherwise. On failure it returns "" with errorMessage set.
		/// </summary>
		public static string OzDownload(string url, out string errorMessage)
		{
			errorMessage = "";
			var content = "";
			try
			{
				var myHttpWebRequest = (HttpWebRequest)WebRequest.Create(url);
				myHttpWebRequest.Method = "GET";
				myHttpWebRequest.Timeout = 60000;
				myHttpWebRequest.ReadWriteTimeout = 10000;
				var myHttpWebResponse = (HttpWebResponse)myHttpWebRequest.GetResponse();

				// Error statuses make GetResponse throw and arrive through the catch; this branch
				// covers other non-200 codes such as 204.
				if (myHttpWebResponse.StatusCode != HttpStatusCode.OK)
				{
					errorMessage = "HTTP Request not accepted. HTTP status code: " + myHttpWebResponse.StatusCode.ToString() + " (" + myHttpWebResponse.StatusDescription + ")";
				}
				else
				{
					var receiveStream = myHttpWebResponse.GetResponseStream();
					if (receiveStream == null)
						throw new Exception("Response stream is null.");
					using (var readStream = new StreamReader(receiveStream))
					{
						content = readStream.ReadToEnd();
					}
				}

			}
			catch (Exception e)
			{
				errorMessage = e.Message;
			}

			return content;
		}

		/// <summary>
		/// Splits on '&amp;', then on the first '=' only, so "a=b=c" gives key "a" and value "b=c".
		/// Only values are URL-decoded. A part without '=' becomes a key with an empty value, and
		/// the first of any repeated keys wins. An empty string yields one entry with key "", and
		/// null input throws.
		/// </summary>
		public static Dictionary<string, string> QueryStringParse(string querystring)
		{
			if (querystring.StartsWith("?"))
			{
				querystring = querystring.Substring(1, querystring.Length - 1);
			}

			var q = new Dictionary<string, string>();

			var keyandvals = querystring.Split('&');
			foreach (var kandv in keyandvals)
			{
				var key = kandv;
				var val = "";

				if (kandv.Contains("="))
				{
					var s = kandv.Split(new[] { '=' }, 2);
					key = s[0];
					val = CyneTraStrings.UrlDecode(s[1]);
				}

				if (!q.ContainsKey(key))
				{
					q.Add(key, val);
				}
			}
			return q;
		}
	}
}
