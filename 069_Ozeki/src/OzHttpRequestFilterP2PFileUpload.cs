/*
 * Handles the HTTP endpoints of the P2P file exchange. Requests under /upload carry an action and
 * need Basic credentials matching the configured upload login. They then download, upload or
 * delete a file stored in a per-station subfolder of the upload directory. Requests under
 * /conversation_id serve a file without credentials. Every file path must resolve inside the
 * upload directory, uploads are checked against the per-file limit, and the oldest stored files
 * may be deleted first to stay under the directory limit. Failures are logged to the feature's log
 * source and mostly answered with 404.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Linq.Expressions;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Collections.Concurrent;

namespace Ozeki
{
	public class OzHttpRequestFilterP2PFileUpload: OzHttpRequestFilter
	{
		public const string STATION_ID = "stationId";
		/// <summary>
		/// Key under which the parsed query holds the station ID; it includes the /upload/? path
		/// prefix together with the parameter name.
		/// </summary>
		private const string StationIDKey = "/upload/?" + STATION_ID;

		public override string Name
		{
			get
			{
				return "P2P fileupload";
			}
		}

		/// <summary>
		/// Bytes per gigabyte, used to convert the configured GB limits.
		/// </summary>
		private const long Giga = 1024L * 1024L * 1024L;
		/// <summary>
		/// Returns false for any other URL so the request is left to other filters; for the two
		/// handled prefixes the handler's result is returned.
		/// </summary>
		public override bool ProcessHttpRequest(IOzHttpListenerContext context)
		{
			if(context.Request.RawUrl.StartsWith("/upload"))
			{
				return ProcessUploadRequest(context);
			}
			else if(context.Request.RawUrl.StartsWith("/conversation_id"))
			{
				return ProcessDownloadRequest(context);
			}
			return false;
		}

		/// <summary>
		/// Every exception becomes a logged error and a 404, and the request counts as handled.
		/// </summary>
		private bool ProcessUploadRequest(IOzHttpListenerContext context)
		{
			try
			{
				CyneTraStrings.QueryStringToDictionary(context.Request.RawUrl, out var parsedParameters, Encoding.UTF8);
				// A request without an action is not handled here (false). A failed authentication
				// has already been answered with 404 and is reported as handled.
				if(!IsValidUploadRequest(context, parsedParameters, out var requestHandled, out var action))
				{
					return requestHandled;
				}

				switch(action)
				{
					case "download":
						Download(parsedParameters, context);
						return true;
					case "upload":
						Upload(parsedParameters, context);
						return true;
					case "delete":
						Delete(parsedParameters, context);
						return true;
					default:
						OzLogger.Log(OzFeatureP2PFileExchangeServer.Instance.LogSource, LogLevel.Warning, "Invalid action received. Client: " + context.Request.RemoteEndPoint.ToString()  + " Request: " + context.Request.RawUrl.ToString());
						OzHttpRequestFilterStaticContent.Response_404(context);
						return true;
				}
			}
			catch(System.Exception ex)
			{
				OzLogger.Log(OzFeatureP2PFileExchangeServer.Instance.LogSource, LogLevel.Error, "Error in P2P File Exchange server.  Client: " + context.Request.RemoteEndPoint.ToString() + " Request: " + context.Request.RawUrl.ToString() + " Message: " + ex.Message);
				OzHttpRequestFilterStaticContent.Response_404(context);
				return true;
			}
		}

		/// <summary>
		/// Checks for an action parameter, then for Basic credentials, then compares them with the
		/// configured upload login.
		/// </summary>
		private bool IsValidUploadRequest(IOzHttpListenerContext context, Dictionary<string, string> parsedParameters, out bool requestHandled, out string action)
		{
			if(!parsedParameters.ContainsKey("action"))
			{
				requestHandled = false;
				action = "";
				return false;
			}

			if(!parsedParameters.TryGetValue("action", out action))
			{
				requestHandled = false;
				return false;
			}

			if(!getBasicAuthentication(context, out var username, out var password))
			{
				OzLogger.Log(OzFeatureP2PFileExchangeServer.Instance.LogSource, LogLevel.Warning, "Error durig authentication. Could not find username/password in access URL. Client: " + context.Request.RemoteEndPoint.ToString() + " Request: " + context.Request.RawUrl.ToString());
				OzHttpRequestFilterStaticContent.Response_404(context);
				requestHandled = true;
				return false;
			}
			if(!isAuthenticated(username, password))
			{
				OzLogger.Log(OzFeatureP2PFileExchangeServer.Instance.LogSource, LogLevel.Warning, "Authentication failed. Client: " + context.Request.RemoteEndPoint.ToString()+ " Request: " + context.Request.RawUrl.ToString());
				OzHttpRequestFilterStaticContent.Response_404(context);
				requestHandled = true;
				return false;
			}

			requestHandled = false;
			return true;
		}

		/// <summary>
		/// Credential-free path that needs both the conversation ID, read under the
		/// "/conversation_id" key, and a file name. If either is missing it returns false without
		/// writing a response; otherwise Download answers.
		/// </summary>
		private bool ProcessDownloadRequest(IOzHttpListenerContext context)
		{
			CyneTraStrings.QueryStringToDictionary(context.Request.RawUrl, out var parsedParameters, Encoding.UTF8);
			return parsedParameters.TryGetValue("/conversation_id", out var id) &&
				parsedParameters.TryGetValue("file", out var fileName) &&
				Download(id, fileName, context);
		}

		/// <summary>
		/// Plain equality against the values of the feature's cached config.
		/// </summary>
		private static bool isAuthenticated(string username, string password)
		{
			var configuredUsername = OzFeatureP2PFileExchangeServer.Instance.FileExchangeConfig.UploadUsername;
			var configuredPassword = OzFeatureP2PFileExchangeServer.Instance.FileExchangeConfig.UploadPassword;
			return username == configuredUsername && password == configuredPassword;
		}


		/// <summary>
		/// Reads the Authorization header, Base64-decodes the part after "Basic " as ISO-8859-1 and
		/// splits at the first colon. The password may therefore contain colons: "user:pa:ss" gives
		/// user and pa:ss.
		/// </summary>
		private bool getBasicAuthentication(IOzHttpListenerContext context, out string username, out string password)
		{
			var headerValue = context.Request.Headers["Authorization"];
			if(headerValue != null && headerValue.StartsWith("Basic"))
			{
				var encodedString = headerValue.Substring("Basic ".Length).Trim();
				var userPass = Encoding.GetEncoding("iso-8859-1").GetString(Convert.FromBase64String(encodedString));
				var seperatorIndex = userPass.IndexOf(':');

				username = userPass.Substring(0, seperatorIndex);
				password = userPass.Substring(seperatorIndex + 1);

				return true;
			}

			username = null;
			password = null;
			return false;
		}

		/// <summary>
		/// Once the directory exceeds MaxDirSize, deletes files oldest first until the current size
		/// plus the incoming body fits. For example, with a 100 GB limit, 101 GB stored and 2 GB
		/// incoming, files are deleted until at most 98 GB remain. At least one file is deleted
		/// whenever the limit is exceeded, and a failed delete does not reduce the size.
		/// </summary>
		private void Cleanup(IOzHttpListenerContext context)
		{
			var files = new List<FileInfo>();
			var size = ZenbeNex.DirectorySize(new DirectoryInfo(OzFeatureP2PFileExchangeServer.Instance.FileExchangeConfig.UploadDirectory), true, files);
			if(size / (double)Giga > OzFeatureP2PFileExchangeServer.Instance.FileExchangeConfig.MaxDirSize)
			{
				var allowedMax = OzFeatureP2PFileExchangeServer.Instance.FileExchangeConfig.MaxDirSize * Giga;
				var orderedFiles = files.OrderBy(x => x.LastWriteTime).ToList();
				var fileCount = orderedFiles.Count;
				int index = 0;
				var contentLength = context.Request.ContentLength64;
				// The index advances in finally so a file that cannot be deleted does not stop the
				// loop; the count bound ends it once every file has been tried.
				do
				{
					try
					{
						var fileSize = orderedFiles[index].Length;
						orderedFiles[index].Delete();
						size -= fileSize;
					}
					catch
					{
					}
					finally
					{
						++index;
					}
				}
				while(size + contentLength > allowedMax && index < fileCount);
			}
		}

		/// <summary>
		/// Deletes the named file in the station's folder. A missing parameter still gets an empty
		/// success response, and an unknown or out-of-directory path gets 404. Exceptions are
		/// logged and answered with an empty response.
		/// </summary>
		private void Delete(Dictionary<string, string> dictionary, IOzHttpListenerContext context)
		{
			OzLogger.Log(OzFeatureP2PFileExchangeServer.Instance.LogSource, LogLevel.Info, "Delete (" + context.Request.RemoteEndPoint.ToString() + "): " + context.Request.RawUrl.ToString());
			try
			{
				if(dictionary.TryGetValue(StationIDKey, out var stationID) &&
					dictionary.TryGetValue("filename", out var fileName)
				)
				{
					if (!TryGetUploadPath(stationID, fileName, out var path))
					{
						OzHttpRequestFilterStaticContent.Response_404(context);
						return;
					}
					if (File.Exists(path))
						File.Delete(path);
					else
					{
						OzHttpRequestFilterStaticContent.Response_404(context);
						return;
					}
				}
				OzHttpRequestQueue.WriteEmptyResponse(context);
			}
			catch(Exception ex)
			{
				OzLoggerAdvanced.LogException(ex, "An error occured ");
				OzHttpRequestQueue.WriteEmptyResponse(context);
			}
		}

		/// <summary>
		/// Authenticated download; when the station ID or filename is missing, nothing is written
		/// here.
		/// </summary>
		private void Download(Dictionary<string, string> dictionary, IOzHttpListenerContext context)
		{
			OzLogger.Log(OzFeatureP2PFileExchangeServer.Instance.LogSource, LogLevel.Info, "Download (" + context.Request.RemoteEndPoint.ToString() + "): " + context.Request.RawUrl.ToString());

			if(dictionary.TryGetValue(StationIDKey, out var stationID) &&
				dictionary.TryGetValue("filename", out var fileName)
			)
			{
				Download(stationID, fileName, context);
			}
		}

		/// <summary>
		/// Serves the file only if its path stays inside the upload directory, the file exists and
		/// the static content writer succeeds. Otherwise it answers 404 and returns false.
		/// </summary>
		private bool Download(string stationID, string fileName, IOzHttpListenerContext context)
		{
			OzLogger.Log(OzFeatureP2PFileExchangeServer.Instance.LogSource, LogLevel.Info, "Local download (" + context.Request.RemoteEndPoint.ToString() + "): " + context.Request.RawUrl.ToString());
			if (TryGetUploadPath(stationID, fileName, out var path) && File.Exists(path) && OzHttpRequestFilterStaticContent.ResponseFromFileResource(context, path))
			{
				return true;
			}

			OzHttpRequestFilterStaticContent.Response_404(context);
			return false;
		}

		/// <summary>
		/// Saves the file under stationId/hash. The steps run in order: ensure the upload directory
		/// exists, reject oversized bodies with 413, free space with Cleanup, validate the path,
		/// then save.
		/// </summary>
		private void Upload(Dictionary<string, string> dictionary, IOzHttpListenerContext context)
		{
			OzLogger.Log(OzFeatureP2PFileExchangeServer.Instance.LogSource, LogLevel.Info, "Upload (" + context.Request.RemoteEndPoint.ToString() + "): " + context.Request.RawUrl.ToString());
			if(!dictionary.TryGetValue(StationIDKey, out var stationID) ||
				!dictionary.TryGetValue("hash", out var hash)
			)
			{
				return;
			}

			try
			{
				ZenbeNex.CreateDirIfNe(OzFeatureP2PFileExchangeServer.Instance.FileExchangeConfig.UploadDirectory);

				if(CheckFileSize(context, out var length))
				{
					OzLogger.Log(OzFeatureP2PFileExchangeServer.Instance.LogSource, LogLevel.Info, "Upload not accepted. File size problem: " + CyneTraStrings.ReadableFileSize(length) + ". (" + context.Request.RemoteEndPoint.ToString() + "): " + context.Request.RawUrl.ToString());
					OzHttpRequestQueue.WriteEmptyResponse(413, context);
					return;
				}
				// Cleanup runs before the save so the incoming length is counted against the
				// directory limit.
				Cleanup(context);

				if(!TryGetUploadPath(stationID, hash, out var path))
				{
					OzLogger.Log(OzFeatureP2PFileExchangeServer.Instance.LogSource, LogLevel.Warning, "Upload not accepted. Invalid file location. Request (" + context.Request.RemoteEndPoint.ToString() + "): " + context.Request.RawUrl.ToString());
					OzHttpRequestFilterStaticContent.Response_404(context);
					return;
				}
				var dir = Path.GetDirectoryName(path);
				ZenbeNex.CreateDirIfNe(dir);
				string error = null;
				// Save errors are caught here so their message is logged with the request and
				// answered with 404.
				try { OzHttpRequestFilterFileUpload.SaveFile(path, context.Request); } catch (Exception e) { error = e.Message; }
				if(error != null)
				{
					OzLogger.Log(OzFeatureP2PFileExchangeServer.Instance.LogSource, LogLevel.Error, "Upload failed. Reason: " + error + ". Request (" + context.Request.RemoteEndPoint.ToString() + "): " + context.Request.RawUrl.ToString());
					OzHttpRequestFilterStaticContent.Response_404(context);
					return;
				}

				string size = ZenbeNex.FileSize(path);
				OzLogger.Log(OzFeatureP2PFileExchangeServer.Instance.LogSource, LogLevel.Info, "Uploaded file saved at "+ path + " (" + size + "). Request (" + context.Request.RemoteEndPoint.ToString() + "): " + context.Request.RawUrl.ToString());
				OzHttpRequestQueue.WriteEmptyResponse(context);
			}
			catch(Exception ex)
			{
				OzLogger.Log(OzFeatureP2PFileExchangeServer.Instance.LogSource, LogLevel.Error, "Upload failed. Reason: " + ex.Message + ". Request (" + context.Request.RemoteEndPoint.ToString() + "): " + context.Request.RawUrl.ToString());
				OzHttpRequestFilterStaticContent.Response_404(context);
			}
		}

		/// <summary>
		/// Resolves baseDir/stationID/fileName to a full path and accepts it only if it starts with
		/// the base directory plus a separator. With base /data/up, "a" and "../../etc/x" resolve
		/// to /data/etc/x and are refused. The trailing separator also keeps /data/up2 from
		/// matching. An empty upload directory setting means the current directory.
		/// </summary>
		private static bool TryGetUploadPath(string stationID, string fileName, out string path)
		{
			var uploadDir = OzFeatureP2PFileExchangeServer.Instance.FileExchangeConfig.UploadDirectory;
			var baseDir = Path.GetFullPath(string.IsNullOrEmpty(uploadDir) ? "." : uploadDir);
			var basePrefix = Path.EndsInDirectorySeparator(baseDir) ? baseDir : baseDir + Path.DirectorySeparatorChar;
			path = Path.GetFullPath(Path.Combine(baseDir, stationID, fileName));
			return path.StartsWith(basePrefix, StringComparison.Ordinal);
		}

		/// <summary>
		/// Returns true when the declared body length exceeds the per-file limit, e.g. 1.5 GB
		/// against a 1 GB limit. Lengths below 256 bytes return false before the limit is compared.
		/// </summary>
		private bool CheckFileSize(IOzHttpListenerContext context, out long length)
		{
			length = context.Request.ContentLength64;

			if(length < 256) //make sure no empty files are uploaded
				return false;

			return (double)length / (double)Giga > OzFeatureP2PFileExchangeServer.Instance.FileExchangeConfig.MaxUploadedFileSize;
		}
		/// <summary>
		/// Lazily created with double-checked locking on sync, so only one filter instance is ever
		/// inserted and shared.
		/// </summary>
		public static OzHttpRequestFilterP2PFileUpload Instance
		{
			get
			{
				if(_instance == null)
				{
					lock(sync)
					{
						if(_instance == null)
							_instance = new OzHttpRequestFilterP2PFileUpload();
					}
				}
				return _instance;
			}
		}
		private static readonly object sync = new object();
		private static OzHttpRequestFilterP2PFileUpload _instance = null;
		private OzHttpRequestFilterP2PFileUpload()
		{
		}
	}
}
