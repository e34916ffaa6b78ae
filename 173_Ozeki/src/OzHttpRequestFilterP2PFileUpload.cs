/*
 * Serves peer-to-peer file exchange over HTTP. URLs starting with /upload carry an action (upload,
 * download or delete) and must pass Basic authentication against the configured upload
 * credentials, while URLs starting with /conversation_id serve a stored file with no credential
 * check. Files live under UploadDirectory in one subdirectory per station id, and every resolved
 * path is checked to stay inside that directory before it is read, written or deleted. Before an
 * upload is saved, the oldest files are deleted if the directory is over its configured size
 * limit. One shared instance is exposed through Instance, and it keeps no per-request state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Ozeki
{
    public class OzHttpRequestFilterP2PFileUpload : OzHttpRequestFilter
    {
        public const string STATION_ID = @"stationId";

        private static readonly object sync = new Object();
        private static OzHttpRequestFilterP2PFileUpload _instance;

        /// <summary>
        /// Key used to read the station id from the parsed upload URL; it includes the path and '?'
        /// because the whole raw URL, not just its query part, is handed to the parser.
        /// </summary>
        private const string StationIDKey = @"/upload/?stationId";
        /// <summary>
        /// Bytes per gigabyte (2^30); MaxDirSize and MaxUploadedFileSize in the configuration are
        /// compared in these units.
        /// </summary>
        private const long Giga = 1024L*1024*1024;

        public override string Name { get { return "P2P fileupload"; } }

        /// <summary>
        /// Returns whether this filter answered the request. /upload requests go through action
        /// dispatch and /conversation_id requests are served as plain downloads; any other URL
        /// returns false without writing a response.
        /// </summary>
        public override bool ProcessHttpRequest(IOzHttpListenerContext context)
        {
            if (context.Request.RawUrl.StartsWith("/upload"))
                return ProcessUploadRequest(context);
            return context.Request.RawUrl.StartsWith("/conversation_id")
                   && ProcessDownloadRequest(context);
        }

        /// <summary>
        /// Parses the query, validates the action and credentials, then dispatches. Once validation
        /// passes it always returns true, because every branch writes a response, including an
        /// unknown action and any exception (both answered with 404).
        /// </summary>
        private bool ProcessUploadRequest(IOzHttpListenerContext context)
        {
            try
            {
                Dictionary<string, string> parsedParameters;

                CyneTraStrings.QueryStringToDictionary(context.Request.RawUrl, out parsedParameters, Encoding.UTF8);

                bool requestHandled;
                string action;
                // When validation fails, requestHandled tells whether a 404 was already written;
                // with no action parameter it is false and nothing has been sent.
                if (!IsValidUploadRequest(context, parsedParameters, out requestHandled, out action))
                    return requestHandled;

                switch (action)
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
                        OzLogger.Log(OzFeatureP2PFileExchangeServer.Instance.LogSource,
                                     LogLevel.Standard,
                                     "Invalid action received. Client: " + context.Request.RemoteEndPoint +
                                     " Request: " +
                                     context.Request.RawUrl);
                        OzHttpRequestFilterStaticContent.Response_404(context);
                        return true;
                }
            }
            catch (Exception ex)
            {
                // Any exception from parsing, authentication or the action handlers ends here, for
                // example a decoded credential string without a colon, and is logged and answered
                // with 404.
                OzLogger.Log(OzFeatureP2PFileExchangeServer.Instance.LogSource,
                             LogLevel.Error,
                             "Error in P2P File Exchange server. " +
                             " Client: " + context.Request.RemoteEndPoint + 
                             " Request: " + context.Request.RawUrl + 
                             " Message: " + ex.Message);
                OzHttpRequestFilterStaticContent.Response_404(context);
                return true;
            }
        }

        /// <summary>
        /// Checks that an action is present and that the Basic credentials match the configured
        /// ones. Missing action: returns false with requestHandled false and nothing written.
        /// Missing or wrong credentials: a 404 (not a 401) is written and requestHandled is true.
        /// On success, action holds the requested action.
        /// </summary>
        private bool IsValidUploadRequest(IOzHttpListenerContext context, Dictionary<string, string> parsedParameters, out bool requestHandled, out string action)
        {
            if (!parsedParameters.ContainsKey(@"action"))
            {
                requestHandled = false;
                action = "";
                return false;
            }
            if (!parsedParameters.TryGetValue(@"action", out action))
            {
                requestHandled = false;
                return false;
            }

            string username, password;
            if (!getBasicAuthentication(context, out username, out password))
            {
                OzLogger.Log(OzFeatureP2PFileExchangeServer.Instance.LogSource,
                             LogLevel.Standard,
                             "Error durig authentication. Could not find username/password in access URL. Client: " +
                             context.Request.RemoteEndPoint +
                             " Request: " +
                             context.Request.RawUrl);
                OzHttpRequestFilterStaticContent.Response_404(context);
                requestHandled = true;
                return false;
            }

            if (!isAuthenticated(username, password))
            {
                OzLogger.Log(OzFeatureP2PFileExchangeServer.Instance.LogSource,
                             LogLevel.Standard,
                             "Authentication failed. Client: " +
                             context.Request.RemoteEndPoint +
                             " Request: " +
                             context.Request.RawUrl);
                OzHttpRequestFilterStaticContent.Response_404(context);
                requestHandled = true;
                return false;
            }
            requestHandled = false;
            return true;
        }

        /// <summary>
        /// Download path with no credential check: the station id sits under the '/conversation_id'
        /// key and the file name under 'file'. If either is missing, it returns false without
        /// writing anything; otherwise it returns the path-based Download result, which has already
        /// written a 404 when the file cannot be served.
        /// </summary>
        private bool ProcessDownloadRequest(IOzHttpListenerContext context)
        {
            Dictionary<string, string> parsedParameters;

            CyneTraStrings.QueryStringToDictionary(context.Request.RawUrl, out parsedParameters, Encoding.UTF8);

            string stationID, fileName;
            if (!parsedParameters.TryGetValue(@"/conversation_id", out stationID) ||
                !parsedParameters.TryGetValue(@"file", out fileName))
                return false;

            return Download(stationID, fileName, context);
        }

        /// <summary>
        /// Both values must equal the configured UploadUsername and UploadPassword by ordinary
        /// string equality.
        /// </summary>
        private static bool isAuthenticated(string username, string password)
        {
            var refUsername = OzFeatureP2PFileExchangeServer.Instance.FileExchangeConfig.UploadUsername;
            var refPassword = OzFeatureP2PFileExchangeServer.Instance.FileExchangeConfig.UploadPassword;
            return username == refUsername && password == refPassword;
        }

        /// <summary>
        /// Reads the Authorization header. When it starts with 'Basic', the rest is base64-decoded
        /// as ISO-8859-1 and split at the first colon, so 'user:pa:ss' gives username 'user' and
        /// password 'pa:ss'. Without the header, both outputs are null and it returns false.
        /// </summary>
        private bool getBasicAuthentication(IOzHttpListenerContext context, out string username, out string password)
        {
            var authStr = context.Request.Headers[@"Authorization"];
            if (authStr!=null && authStr.StartsWith("Basic"))
            {
                // Extract credentials
                string base64Credentials = authStr.Substring("Basic ".Length).Trim();
                string credentials = Encoding.GetEncoding("iso-8859-1").GetString(Convert.FromBase64String(base64Credentials));

                var separatorIdx = credentials.IndexOf(':');
                username = credentials.Substring(0, separatorIdx);
                password = credentials.Substring(separatorIdx + 1);
                return true;
            }
            else
            {
                username = null;
                password = null;
                return false;
            }
        }

        /// <summary>
        /// Lazily created singleton using double-checked locking on sync, so that concurrent first
        /// calls build only one instance.
        /// </summary>
        public static OzHttpRequestFilterP2PFileUpload Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (sync)
                    {
                        if (_instance == null)
                            _instance = new OzHttpRequestFilterP2PFileUpload();
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Private, so that Instance is the only way to obtain the filter.
        /// </summary>
        private OzHttpRequestFilterP2PFileUpload()
        {
        }

        /// <summary>
        /// Frees space before an upload. The directory size, taken recursively while collecting
        /// every file, is compared with MaxDirSize in GB. Only when it is exceeded are files
        /// deleted, oldest LastWriteTime first, until the current size plus the incoming body fits
        /// or every file has been tried. Example: with a 2 GB limit, 2.5 GB stored and 0.3 GB
        /// incoming, files go until at least 0.8 GB is removed. The do-while always deletes at
        /// least one file once the limit is exceeded.
        /// </summary>
        private void Cleanup(IOzHttpListenerContext context)
        {
            //delete old files if directory size got to big:
            var collectedFileInfo = new List<FileInfo>();
            var currentDirSize = ZenbeNex.DirectorySize(new DirectoryInfo(OzFeatureP2PFileExchangeServer.Instance.FileExchangeConfig.UploadDirectory), true, collectedFileInfo);
            var currentDirSizeInGB = currentDirSize / (double)Giga;
            if (currentDirSizeInGB > OzFeatureP2PFileExchangeServer.Instance.FileExchangeConfig.MaxDirSize)
            {
                var maxDirSizeInByte = OzFeatureP2PFileExchangeServer.Instance.FileExchangeConfig.MaxDirSize * Giga;
                var fileInfoList = collectedFileInfo.OrderBy(x => x.LastWriteTime).ToList();
                var upperIndex = fileInfoList.Count;
                int fileIdx = 0;
                // The incoming body length is reserved, so the upload itself fits under the limit
                // after cleanup.
                long paddingSize = context.Request.ContentLength64;
                do
                {
                    // A file that cannot be deleted is skipped: finally still advances the index,
                    // but its size is not subtracted, so the loop moves on to newer files.
                    try
                    {
                        var fileSize = fileInfoList[fileIdx].Length;
                        fileInfoList[fileIdx].Delete();
                        currentDirSize -= fileSize;
                    }
                    catch { }
                    finally
                    {
                        fileIdx++;
                    }
                } while (currentDirSize + paddingSize > maxDirSizeInByte && fileIdx < upperIndex);
            }
        }

        /// <summary>
        /// Deletes UploadDirectory/stationId/filename. A path outside the upload directory or a
        /// missing file gets a 404. If either parameter is absent, or the delete throws, an empty
        /// success response is written.
        /// </summary>
        private void Delete(Dictionary<string, string> dictionary, IOzHttpListenerContext context)
        {
            OzLogger.Log(OzFeatureP2PFileExchangeServer.Instance.LogSource,
                         LogLevel.Trace,
                         "Delete (" + context.Request.RemoteEndPoint + "): " + context.Request.RawUrl);
            try
            {
                string stationID, fileName;
                if (dictionary.TryGetValue(@StationIDKey, out stationID) && dictionary.TryGetValue(@"filename", out fileName))
                {
                    var filePath = Path.Combine(Path.Combine(OzFeatureP2PFileExchangeServer.Instance.FileExchangeConfig.UploadDirectory, stationID), fileName);
                    if (IsInsideUploadDirectory(filePath) && File.Exists(filePath))
                    {
                        File.Delete(filePath);
                    }
                    else
                    {
                        OzHttpRequestFilterStaticContent.Response_404(context);
                        return;
                    }
                }

                OzHttpRequestQueue.WriteEmptyResponse(context);
            }
            catch (Exception ex)
            {
                OzLoggerAdvanced.LogException(ex, "An error occured ");
                OzHttpRequestQueue.WriteEmptyResponse(context);
            }
        }

        /// <summary>
        /// Reads the station id and filename and hands them to the path-based overload; if either
        /// parameter is missing, no response is written here.
        /// </summary>
        private void Download(Dictionary<string, string> dictionary, IOzHttpListenerContext context)
        {
            //@stationId={0}&filename={1}
            OzLogger.Log(OzFeatureP2PFileExchangeServer.Instance.LogSource,
                        LogLevel.Trace,
                        "Download (" + context.Request.RemoteEndPoint + "): " + context.Request.RawUrl);

            string stationID, fileName;
            if (dictionary.TryGetValue(@StationIDKey, out stationID) && dictionary.TryGetValue(@"filename", out fileName))
            {
                Download(stationID, fileName, context);
            }
        }

        /// <summary>
        /// Serves UploadDirectory/stationID/fileName. Returns true only when the path stays inside
        /// the upload directory, the file exists and the static-content responder sends it; in
        /// every other case a 404 is written and false is returned.
        /// </summary>
        private bool Download(string stationID, string fileName, IOzHttpListenerContext context)
        {
            OzLogger.Log(OzFeatureP2PFileExchangeServer.Instance.LogSource,
                         LogLevel.Trace,
                         "Local download (" + context.Request.RemoteEndPoint + "): " + context.Request.RawUrl);

            string filePath = Path.Combine(Path.Combine(OzFeatureP2PFileExchangeServer.Instance.FileExchangeConfig.UploadDirectory, stationID), fileName);
            if (IsInsideUploadDirectory(filePath) && File.Exists(filePath) && OzHttpRequestFilterStaticContent.ResponseFromFileResource(context, filePath))
                return true;

            OzHttpRequestFilterStaticContent.Response_404(context);
            return false;
        }

        /// <summary>
        /// Both the base and the target are resolved to absolute paths, and the target must start
        /// with the base plus a trailing separator. The separator keeps '/data/up2/x' from matching
        /// the base '/data/up', and a '../' in a station id or file name that resolves outside
        /// fails the test. An empty base means the current directory. The comparison ignores case,
        /// and any resolution error, such as invalid characters, counts as outside.
        /// </summary>
        private static bool IsInsideUploadDirectory(string path)
        {
            try
            {
                var baseDir = OzFeatureP2PFileExchangeServer.Instance.FileExchangeConfig.UploadDirectory;
                var fullBase = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
                if (!fullBase.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    fullBase += Path.DirectorySeparatorChar;
                var fullPath = Path.GetFullPath(path);
                return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Stores the request body as UploadDirectory/stationId/hash. Order: require station id and
        /// hash (otherwise return with no response), ensure the base directory exists, reject
        /// oversized bodies with 413, run Cleanup so the new file fits, verify the target path,
        /// create the station directory, save, then answer with an empty response. Save errors and
        /// any other exception are logged and answered with 404.
        /// </summary>
        private void Upload(Dictionary<string, string> dictionary, IOzHttpListenerContext context)
        {
            OzLogger.Log(OzFeatureP2PFileExchangeServer.Instance.LogSource,
                         LogLevel.Trace, 
                         "Upload ("+context.Request.RemoteEndPoint+"): " + context.Request.RawUrl);

            string stationID, hash;

            if (!dictionary.TryGetValue(@StationIDKey, out stationID) ||
                !dictionary.TryGetValue(@"hash", out hash)
            ) return;
            try
            {
                ZenbeNex.CreateDirIfNe(OzFeatureP2PFileExchangeServer.Instance.FileExchangeConfig.UploadDirectory);
                long len;
                if (CheckFileSize(context, out len))
                {
                    OzLogger.Log(OzFeatureP2PFileExchangeServer.Instance.LogSource,
                                 LogLevel.Trace,
                                 "Upload not accepted. File size problem: " + CyneTraStrings.ReadableFileSize(len) + ". (" + context.Request.RemoteEndPoint + "): " + context.Request.RawUrl);
                    OzHttpRequestQueue.WriteEmptyResponse(413, context);
                    return;
                }

                // Runs only after the size check has passed, so a rejected upload never causes
                // deletions.
                Cleanup(context);

                string fileName = Path.Combine(OzFeatureP2PFileExchangeServer.Instance.FileExchangeConfig.UploadDirectory, stationID);
                string path = Path.Combine(fileName, hash);
                if (!IsInsideUploadDirectory(path))
                {
                    OzLogger.Log(OzFeatureP2PFileExchangeServer.Instance.LogSource,
                                 LogLevel.Error,
                                 "Upload failed. Reason: invalid target path. Request (" + context.Request.RemoteEndPoint + "): " + context.Request.RawUrl);
                    OzHttpRequestFilterStaticContent.Response_404(context);
                    return;
                }
                ZenbeNex.CreateDirIfNe(fileName);

                string failureReason = null;
                // Save failures are captured on their own, so the log names the save as the
                // failing step; the outer catch covers the remaining steps.
                try { OzHttpRequestFilterFileUpload.SaveFile(path, context.Request); } catch (Exception e) { failureReason = e.Message; }
                if (failureReason != null)
                {
                    OzLogger.Log(OzFeatureP2PFileExchangeServer.Instance.LogSource,
                                 LogLevel.Error,
                                 "Upload failed. Reason: " + failureReason+". Request ("+context.Request.RemoteEndPoint+"): "+context.Request.RawUrl);
                    OzHttpRequestFilterStaticContent.Response_404(context);
                    return;
                }
                // Size is read back from disk for the log entry only.
                var fileSize = ZenbeNex.FileSize(path);

                OzLogger.Log(OzFeatureP2PFileExchangeServer.Instance.LogSource,
                             LogLevel.Trace,
                             "Uploaded file saved at " + path + " (" + fileSize + "). Request (" + context.Request.RemoteEndPoint + "): " + context.Request.RawUrl);
                OzHttpRequestQueue.WriteEmptyResponse(context);
            }
            catch (Exception ex)
            {
                OzLogger.Log(OzFeatureP2PFileExchangeServer.Instance.LogSource,
                             LogLevel.Error,
                             "Upload failed. Reason: " + ex.Message+". Request ("+context.Request.RemoteEndPoint+"): "+context.Request.RawUrl);
                OzHttpRequestFilterStaticContent.Response_404(context);
            }
        }

        /// <summary>
        /// Returns true when the upload must be rejected: the declared length is at least 256 bytes
        /// and, in GB, exceeds MaxUploadedFileSize. Example: with a limit of 1, a 1.5 GB body gives
        /// 1.5 &gt; 1 and a 413. Bodies under 256 bytes always pass, and length is handed back for
        /// the log message.
        /// </summary>
        private bool CheckFileSize(IOzHttpListenerContext context, out long length)
        {
            length = context.Request.ContentLength64;
            return (length >= 256 && length / (double)Giga > OzFeatureP2PFileExchangeServer.Instance.FileExchangeConfig.MaxUploadedFileSize);
        }
    }
}
