/*
 * Downloads a file attached to a chat message from an upload server, then decrypts it next to the
 * conversation's other uploads. Each public entry point finds the server config, reads the stored
 * and hashed file names from the decoded system message, and builds two paths in a fixed order:
 * index 0 for the encrypted download and index 1 for the decrypted result. It then starts an
 * asynchronous HTTP download with this object as its progress monitor. The HTTP client later calls
 * Completed or Failed, which decrypt with RSA or AES and raise OnDownloadCompleted or
 * OnDownloadFailed. Every failure path raises OnDownloadFailed before returning, so callers only
 * need to listen to events.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using Ozeki.VoIP;

namespace Ozeki
{
    public class OzP2P_FileDownloadClient : IOzProgressMonitor
    {
        public const string SUFFIX_ENCRYPTED_FILE = "_ENC";
        /// <summary>
        /// Read only by DownloadFileFromUploadServer_v10_3_123, which expects an OzDownloadDetails
        /// here. It must be set before that call; otherwise the cast yields null and the resulting
        /// exception becomes a generic failure event.
        /// </summary>
        public object StateObject;
        /// <summary>
        /// Assigned once in the constructor. Most log lines go here, but the decryption and
        /// server-delete messages log to OzFeatureP2P.Instance.LogSource instead.
        /// </summary>
        private OzLogSource LogSource;

        //=========================================================================
        // method - downloads file from upload server
        //=========================================================================

        public void DownloadFileFromUploadServer_v10_3_123(OzMessage message)
        {
            try
            {
                // The conversation and the already decoded system message come from StateObject
                // rather than from the message itself, unlike the other entry point.
                OzDownloadDetails p = StateObject as OzDownloadDetails;
                OzConversation conv = p.conv;
                OzConfigOfUploadServer conf;
                // The helper returns true and sets conf to null when no usable server is found,
                // having already raised the failure event. That is why conf is checked again on
                // the next line.
                if (!getUploadServerConfigForDomain(conv.Domain, out conf)) return;
                if (conf == null) return;
                string fileNameHash;
                string fileNameStored;
                if (!readFileNameFromSystemMessage(message, p.sysmsg, out fileNameHash, out fileNameStored)) return;
                List<string> filePaths = createFilePaths(conv.ID, fileNameHash, fileNameStored);
                // Null means a name resolved outside the uploads or conversation directory; the
                // failure event has already been raised.
                if (filePaths == null) return;
                NameValueCollection queryString = createDownloadQueryString(p.sysmsg, message, fileNameHash);
                OzFileDownloadStateObj stateObj = new OzFileDownloadStateObj(message, p.sysmsg, filePaths);
                startAsyncDownload(conf, queryString, filePaths, stateObj);
            }
            catch (Exception ex)
            {
                // Only the fixed text reaches OnDownloadFailed listeners; ex.Message goes to the
                // log only.
                callOnDownloadFailed("File download failed unexpectedly.", ex.Message);
            }
        }

        public void DownloadFileFromUploadServer(OzMessage message)
        {
            try
            {
                // The conversation ID comes from the message's "Conversation" tag and becomes a
                // subdirectory name under the uploads directory.
                string conversationID = message.Tags.GetTag("Conversation");
                OzConfigOfUploadServer conf;
                // The server is chosen by the recipient address. As with the domain variant, true
                // with a null conf means the lookup failed and was already reported.
                if (!getUploadServerConfig(message.ToConnectionAndStation, out conf)) return;
                if (conf == null) return;
                OzMessageSystem sysMessage;
                if (!getSystemMessage(message, out sysMessage)) return;
                string fileNameHash;
                string fileNameStored;
                if (!readFileNameFromSystemMessage(message, sysMessage, out fileNameHash, out fileNameStored)) return;
                List<string> filePaths = createFilePaths(conversationID, fileNameHash, fileNameStored);
                if (filePaths == null) return;
                NameValueCollection queryString = createDownloadQueryString(sysMessage, message, fileNameHash);
                OzFileDownloadStateObj stateObj = new OzFileDownloadStateObj(message, sysMessage, filePaths);
                startAsyncDownload(conf, queryString, filePaths, stateObj);
            }
            catch (Exception ex)
            {
                callOnDownloadFailed("File download failed unexpectedly.", ex.Message);
            }
        }

        /// <summary>
        /// HASHFILENAME is the name the server knows the encrypted file by, and StoredName is the
        /// local name for the decrypted copy. When StoredName is absent, the hash name is used for
        /// both, so the two paths share a base name before uniquing.
        /// </summary>
        private bool readFileNameFromSystemMessage(OzMessage message, OzMessageSystem sysMessage, out string fileNameHash, out string fileNameStored)
        {
            sysMessage.Params.TryGetValue("HASHFILENAME", out fileNameHash);
            if (!sysMessage.Params.TryGetValue("StoredName", out fileNameStored)) fileNameStored = fileNameHash;
            if (String.IsNullOrEmpty(fileNameHash))
            {
                string errorMsg = "File download failed, could not find encrypted file name in message. ";
                OzLogger.Log(LogSource, LogLevel.Debug, errorMsg + message.Text);
                this.OnDownloadFailed?.Raise(this, new OzEventArgs<string>(errorMsg));
                return false;
            }
            if (String.IsNullOrEmpty(fileNameStored))
            {
                string errorMsg = "File download failed, could not find decrypted file name in message.";
                OzLogger.Log(LogSource, LogLevel.Debug, errorMsg + message.Text);
                this.OnDownloadFailed?.Raise(this, new OzEventArgs<string>(errorMsg));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the two paths in the order that getFilePaths later relies on: encrypted first,
        /// decrypted second.
        /// </summary>
        private List<string> createFilePaths(string conversationID, string encryptedFileName, string decryptedFileName)
        {
            string uploadsDir = OzConversation.ConversationUploadsDir;
            string conversationDir = Path.Combine(uploadsDir, conversationID);
            string encryptedFilePath = Path.Combine(conversationDir, encryptedFileName);
            string decryptedFilePath = Path.Combine(conversationDir, decryptedFileName);
            // Both names come from the message, so each combined path is checked against both the
            // uploads root and the conversation directory. A name such as "../x" resolves into the
            // uploads root but outside the conversation directory, and it is rejected by the
            // second check.
            if (!isInsideDirectory(uploadsDir, encryptedFilePath) || !isInsideDirectory(conversationDir, encryptedFilePath)
                || !isInsideDirectory(uploadsDir, decryptedFilePath) || !isInsideDirectory(conversationDir, decryptedFilePath))
            {
                callOnDownloadFailed("File download failed, invalid file name in message.");
                return null;
            }

            // Uniquing happens only after the containment checks, so those checks see the names
            // exactly as the message sent them.
            encryptedFilePath = OzHttpRequestFilterFileUpload.UniqueFileNameFirstPossible(encryptedFilePath);

            decryptedFilePath = OzHttpRequestFilterFileUpload.UniqueFileNameFirstPossible(decryptedFilePath);
            
            List<string> filePaths = new List<string>();
            filePaths.Add(encryptedFilePath);
            filePaths.Add(decryptedFilePath);
            OzLogger.Log(LogSource, LogLevel.Debug, "Downloading encrypted file to: " + encryptedFilePath);
            OzLogger.Log(LogSource, LogLevel.Debug, "Decrypting file to: " + decryptedFilePath);

            // Both paths share the conversation directory, so creating the encrypted path's parent
            // is enough for the download to write its file.
            Directory.CreateDirectory(Path.GetDirectoryName(encryptedFilePath));
            return filePaths;
        }

        /// <summary>
        /// Both sides are made absolute with GetFullPath, which collapses ".." segments, and the
        /// base gets a trailing separator before the prefix test. Example: base "/u/c" becomes
        /// "/u/c/", so "/u/cx/f" does not match; "/u/c/f" does. The comparison ignores case, and an
        /// empty base means the current directory.
        /// </summary>
        private static bool isInsideDirectory(string baseDir, string path)
        {
            string fullBase = Path.GetFullPath(String.IsNullOrEmpty(baseDir) ? "." : baseDir);
            if (!fullBase.EndsWith(Path.DirectorySeparatorChar.ToString()))
                fullBase += Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
        }

        private bool getSystemMessage(OzMessage message, out OzMessageSystem sysMessage)
        {
            // Decode returns null when the message is not a system message, and that is reported
            // as a failure here.
            sysMessage = OzMessageSystem.Decode(message);
            if (sysMessage == null)
            {
                callOnDownloadFailed("Cannot download file. Message is not a system message.");
                return false;
            }
            return true;
        }

        private NameValueCollection createDownloadQueryString(OzMessageSystem sysMessage, OzMessage message, string fileNameHash)
        {
            // Upper-casing makes "rsa" and "RSA" equivalent. A missing EncryptionMethod parameter
            // counts as RSA.
            string encryptionMethod = getEncryptionMethod(sysMessage).ToUpperInvariant();
            // Order matters: the centralized-distribution flag overrides the encryption method.
            // Without the flag, RSA uses the station ID of this computer, and any other method,
            // including AES, identifies the file by the message's unique ID.
            if (OzFeatureP2P.CenteralizedMessageDistribution)
                return createDownloadQueryString_v10_3_123(message, fileNameHash); // v10_3_123
            if (encryptionMethod == "RSA")
                return createDownloadQueryString_v1_0_0(fileNameHash); // v1_0_0
            return createDownloadQueryString_v10_3_7(message, fileNameHash); // v10_3_7, default
        }

        private NameValueCollection createDownloadQueryString_v1_0_0(string fileNameHash)
        {
            // build query string
            return new NameValueCollection
            {
                ["stationId"] = OzFeatureMyComputer.StationID,
                ["action"] = "download",
                ["filename"] = fileNameHash
            };
        }

        private NameValueCollection createDownloadQueryString_v10_3_7(OzMessage message, string fileNameHash)
        {
            // build query string
            return new NameValueCollection
            {
                ["stationId"] = OzP2P_FileUploadClient.GetUniqueID(message),
                ["action"] = "download",
                ["filename"] = fileNameHash
            };
        }

        /// <summary>
        /// The message ID itself is sent in the stationId parameter, so the server looks the file
        /// up per message.
        /// </summary>
        private NameValueCollection createDownloadQueryString_v10_3_123(OzMessage message, string fileNameHash)
        {
            // build query string
            return new NameValueCollection
            {
                ["stationId"] = message.ID,
                ["action"] = "download",
                ["filename"] = fileNameHash
            };
        }

        /// <summary>
        /// The download runs asynchronously: this call returns right away, and the result arrives
        /// through Completed, Failed and ProgressUpdated_Download, because ProgressMonitor is this
        /// object.
        /// </summary>
        private void startAsyncDownload(OzConfigOfUploadServer conf, NameValueCollection queryString, List<string> filePaths, OzFileDownloadStateObj stateObj)
        {
            OzLogger.Log(LogSource, LogLevel.Debug, "Downloading from: " + conf.UploadServerURL + "?" + CyneTraStrings.NameValueCollectionToQueryString(queryString));
            // start download
            OzHttpDownloadParams httpParams = new OzHttpDownloadParams();
            httpParams.Async = true;
            // The URL is built the same way as the logged one above. removeFileFromServer later
            // relies on the literal "action=download" appearing in this string.
            httpParams.Url = conf.UploadServerURL + "?" + CyneTraStrings.NameValueCollectionToQueryString(queryString);
            httpParams.HttpBasicUsername = conf.UploadServerUsername;
            httpParams.HttpBasicPassword = conf.UploadServerPassword;
            httpParams.ProgressMonitor = this;
            // The HTTP response body is written to the encrypted path, index 0. Decryption later
            // reads it from there.
            httpParams.ResponseFilePath = filePaths[0];
            // Carries the message, system message and both paths through the asynchronous call, so
            // Completed can recover them from httpParams.StateObject.
            httpParams.StateObject = stateObj;
            httpParams.DisableCertificateValidation = false; // server certificate must be trusted by the system
            OzHttpClient.HttpDownloadFile(httpParams);
            // The started event is raised after HttpDownloadFile returns. Listeners receive the
            // same params object, including its URL and credentials.
            callOnDownloadStarted(httpParams);
        }

        //=========================================================================
        // private methods - decrypt content of the downloaded file
        //=========================================================================

        private bool decrypt(OzMessage message, OzMessageSystem sysMessage, string encryptedFilePath, string decryptedFilePath)
        {
            // Uses the same defaulting and upper-casing as the query-string choice, so a message
            // without EncryptionMethod is downloaded and decrypted as RSA.
            string encryptionMethod = getEncryptionMethod(sysMessage).ToUpperInvariant();
            switch (encryptionMethod)
            {
                case "RSA":
                    return decryptUsingRSA(encryptedFilePath, decryptedFilePath);
                case "AES":
                    // get AES symmetric key (and decode key if necessary)
                    byte[] symmetricKey;
                    if (!getSymmetricKey(sysMessage, out symmetricKey))
                        return false;
                    return decryptUsingAES(symmetricKey, encryptedFilePath, decryptedFilePath);
                default:
                    // Any method other than RSA or AES stops here; the encrypted file stays on
                    // disk.
                    callOnDownloadFailed("The encryption method '" + encryptionMethod + "' does not supported.");
                    return false;
            }
        }

        /// <summary>
        /// Neither branch deletes anything until decryption succeeds, so on failure the encrypted
        /// file remains for inspection and the decrypted path may be partial.
        /// </summary>
        private bool decryptUsingAES(byte[] symmetricKey, string encryptedFilePath, string decryptedFilePath)
        {
            logFileSize("File download completed", encryptedFilePath);
            OzLogger.Log(OzFeatureP2P.Instance.LogSource, LogLevel.Info, "Decrypting file (AES). " + encryptedFilePath);
            // The AES routine takes no progress callback here, so a single 0% "Decrypting"
            // progress event is sent up front. Nothing else is reported until completion.
            ProgressUpdated_Decryption(0L, 0L, 0.0);
            RawProgress p = new RawProgress();
            if (!OzAES.AESDecryptFile(encryptedFilePath, decryptedFilePath, symmetricKey, ref p))
            {
                callOnDownloadFailed("Cannot decrypt file: " + encryptedFilePath);
                return false;
            }
            logFileSize("File decrypted successfully", decryptedFilePath);
            // The encrypted copy is removed only after the decrypted file has been logged, so one
            // successful download leaves just the decrypted file.
            File.Delete(encryptedFilePath);
            return true;
        }

        private bool getSymmetricKey(OzMessageSystem sysMessage, out byte[] symmetricKey)
        {
            string encodedSymmetricKey;
            if (!sysMessage.Params.TryGetValue("AESKey", out encodedSymmetricKey))
            {
                callOnDownloadFailed("Decryption error. Message does not contain the AES key.");
                symmetricKey = null;
                return false;
            }
            // Convert.FromBase64String throws FormatException for malformed text. That exception
            // propagates to Completed's catch, which reports it as an unexpected error.
            symmetricKey = Convert.FromBase64String(encodedSymmetricKey);
            return true;
        }

        private bool decryptUsingRSA(string encryptedFilePath, string decryptedFilePath)
        {
            logFileSize("File download completed", encryptedFilePath);
            OzLogger.Log(OzFeatureP2P.Instance.LogSource, LogLevel.Info, "Decrypting file (RSA). " + encryptedFilePath);
            // Decrypts with the local RSA private key and passes ProgressUpdated_Decryption as the
            // callback, so decryption progress reaches OnProgress listeners.
            if (!OzFeatureEncryption.DecryptFile(encryptedFilePath, decryptedFilePath, OzFeatureEncryption.RSAKey.PrivateKey, ProgressUpdated_Decryption))
            {
                callOnDownloadFailed("Cannot decrypt file: " + encryptedFilePath);
                return false;
            }
            logFileSize("File decrypted successfully", decryptedFilePath);
            File.Delete(encryptedFilePath);
            return true;
        }

        private string getEncryptionMethod(OzMessageSystem sysMessage)
        {
            string encMethod;
            if (!sysMessage.Params.TryGetValue("EncryptionMethod", out encMethod))
            {
                // default is RSA
                return "RSA";
            }
            return encMethod;
        }

        /// <summary>
        /// Relies on the order set in createFilePaths: index 0 is the encrypted download and index
        /// 1 is the decrypted target. Any count other than two is treated as a configuration error.
        /// </summary>
        private bool getFilePaths(List<string> filePaths, out string encryptedFilePath, out string decryptedFilePath)
        {
            encryptedFilePath = null;
            decryptedFilePath = null;
            if (filePaths.Count != 2)
            {
                string errorMsg = "Decryption error. File path settings error.";
                OzLogger.Log(LogSource, LogLevel.Debug, errorMsg);
                this.OnDownloadFailed?.Raise(this, new OzEventArgs<string>(errorMsg));
                return false;
            }
            encryptedFilePath = filePaths[0];
            decryptedFilePath = filePaths[1];
            // The decrypted name is uniqued again at completion time, so the path used for
            // decryption and reported in OnDownloadCompleted can differ from the one logged when
            // the download started.
            decryptedFilePath = OzHttpRequestFilterFileUpload.UniqueFileNameFirstPossible(decryptedFilePath);
            string downloadDir = Path.GetDirectoryName(decryptedFilePath);
            string errorDetails;
            if (!ZenbeNex.CreateDirIfNe(downloadDir, out errorDetails))
            {
                string errorMsg = "Could not create download directory: " + downloadDir + ". " + errorDetails;
                OzLogger.Log(LogSource, LogLevel.Debug, errorMsg);
                this.OnDownloadFailed?.Raise(this, new OzEventArgs<string>(errorMsg));
                return false;
            }
            // A successful HTTP result is not enough on its own; the downloaded file must actually
            // exist at index 0 before decryption is attempted.
            if (!File.Exists(encryptedFilePath))
            {
                string errorMsg = "Cannot find encrypted file: " + encryptedFilePath;
                OzLogger.Log(LogSource, LogLevel.Debug, errorMsg);
                this.OnDownloadFailed?.Raise(this, new OzEventArgs<string>(errorMsg));
                return false;
            }
            return true;
        }

        private void logFileSize(string prefix, string filePath)
        {
            string fileSize = ZenbeNex.FileSize(filePath);
            string msg = prefix + " (" + fileSize + ")" + " to " + filePath;
            OzLogger.Log(LogSource, LogLevel.Info, msg);
        }

        private void removeFileFromServer(OzHttpDownloadParams httpParams)
        {
            // Replace changes every occurrence of "action=download" in the URL. The request is
            // synchronous and reuses the original credentials, and a failure is only logged.
            string url = httpParams.Url.Replace("action=download", "action=delete");
            // send request (server deletes local temp file)
            OzHttpDownloadParams httpParams2 = new OzHttpDownloadParams();
            httpParams2.Async = false;
            httpParams2.Url = url;
            httpParams2.HttpBasicUsername = httpParams.HttpBasicUsername;
            httpParams2.HttpBasicPassword = httpParams.HttpBasicPassword;
            OzLogger.Log(OzFeatureP2P.Instance.LogSource, LogLevel.Debug, "File remove request sent to server (" + httpParams.ResponseFilePath + ").");
            if (!OzHttpClient.HttpGET(httpParams2)) OzLogger.Log(OzFeatureP2P.Instance.LogSource, LogLevel.Error, "File remove request error (" + httpParams2.Error + ").");
        }

        //=========================================================================
        // IOzProgressMonitor implementation - managing download progress
        //=========================================================================

        public void Started(object stateObject) { }

        public void Completed(object stateObject)
        {
            // The HTTP client passes its params object back as the state. The message and paths
            // sit one level deeper, in its StateObject.
            OzHttpDownloadParams httpParams = stateObject as OzHttpDownloadParams;
            try
            {
                OzFileDownloadStateObj p = httpParams.StateObject as OzFileDownloadStateObj;
                // check for error
                if (reportFinalPorgress(httpParams.Error))
                    return;
                // get file names
                string encryptedFilePath, decryptedFilePath;
                if (!getFilePaths(p.FilePaths, out encryptedFilePath, out decryptedFilePath))
                    return;
                // decrypt
                if (!decrypt(p.Message, p.MessageSystem, encryptedFilePath, decryptedFilePath))
                    return;
                // report done
                OnDownloadCompleted?.Raise(this, new OzEventArgs<string>(decryptedFilePath));
            }
            catch (Exception ex)
            {
                // This catches anything thrown during path checks or decryption, such as a bad
                // Base64 key or a null state object. It sends 0% progress with the error text as
                // well as the failure event.
                string errorMsg = "Unexpected error after file is downloaded. " + ex.Message;
                OzLogger.Log(LogSource, LogLevel.Error, errorMsg);
                OnProgress?.Raise(this, new OzEventArgs<int, string, string>(0, "", errorMsg));
                this.OnDownloadFailed?.Raise(this, new OzEventArgs<string>(errorMsg));
            }
        }

        private bool reportFinalPorgress(string error)
        {
            if (!String.IsNullOrEmpty(error))
            {
                string errorMsg = "Cannot download file. " + error;
                OzLogger.Log(LogSource, LogLevel.Error, errorMsg);
                // A progress event with 0% and the error in the third field lets progress
                // listeners show the failure without also handling OnDownloadFailed.
                OnProgress?.Raise(this, new OzEventArgs<int, string, string>(0, "", errorMsg));
                this.OnDownloadFailed?.Raise(this, new OzEventArgs<string>(errorMsg));
                return true;
            }
            OnProgress?.Raise(this, new OzEventArgs<int, string, string>(100, "", ""));
            return false;
        }

        public void Failed(object stateObject)
        {
            OzHttpDownloadParams httpParams = stateObject as OzHttpDownloadParams;
            OzLogger.Log(LogSource, LogLevel.Debug, "File download error. " + httpParams.Error);
            // Unlike the other failure paths, the raw HTTP error text is passed on without a fixed
            // prefix.
            this.OnDownloadFailed?.Raise(this, new OzEventArgs<string>(httpParams.Error));
        }

        /// <summary>
        /// Arguments are percent, a progress text such as sizes or "45%", and a third string that
        /// is either the stage name ("Downloading", "Decrypting") or an error message.
        /// </summary>
        public event EventHandler<OzEventArgs<int, string, string>> OnProgress;

        public void ProgressUpdated_Download(int percent, long completedData, long totalData, object stateObject)
        {
            OzHttpDownloadParams httpParams = stateObject as OzHttpDownloadParams;
            OzLogger.Log(LogSource, LogLevel.Info, "Download progress (" + httpParams.ResponseFilePath + "): " + percent.ToString() + "%");
            // Both byte counts are formatted in KB units, giving a "done / total" text.
            string totalDataStr = CyneTraStrings.ReadableFileSize(totalData, CyneTraStrings.SizeUnit.KB);
            string progress = CyneTraStrings.ReadableFileSize(completedData, CyneTraStrings.SizeUnit.KB) + " / " + totalDataStr;
            OnProgress?.Raise(this, new OzEventArgs<int, string, string>(percent, progress, "Downloading"));
        }

        private void ProgressUpdated_Decryption(long progress, long size, double proportion)
        {
            // The proportion is truncated, not rounded: 0.456 gives 45 and the text "45%".
            int percent = (int)(proportion * 100.0);
            string prog = percent.ToString() + "%";
            OnProgress?.Raise(this, new OzEventArgs<int, string, string>(percent, prog, "Decrypting"));
        }

        public event EventHandler<OzEventArgs<OzHttpDownloadParams>> OnDownloadStarted;

        public event EventHandler<OzEventArgs<string>> OnDownloadCompleted;

        public event EventHandler<OzEventArgs<string>> OnDownloadFailed;

        private void callOnDownloadStarted(OzHttpDownloadParams downloadParams)
        {
            this.OnDownloadStarted?.Raise(this, new OzEventArgs<OzHttpDownloadParams>(downloadParams));
        }

        /// <summary>
        /// Details are appended to the log line only; listeners get errorMsg alone. For example,
        /// ("X", "boom") logs "X boom" and raises "X".
        /// </summary>
        private void callOnDownloadFailed(string errorMsg, string errorDetails = "")
        {
            if (!String.IsNullOrEmpty(errorDetails)) errorDetails = " " + errorDetails;
            OzLogger.Log(LogSource, LogLevel.Error, errorMsg + errorDetails);
            this.OnDownloadFailed?.Raise(this, new OzEventArgs<string>(errorMsg));
        }

        private bool getUploadServerConfig(string toAddress, out OzConfigOfUploadServer conf)
        {
            // Only the domain part of the address is checked for emptiness; the full address is
            // used for the lookup.
            if (String.IsNullOrEmpty(CyneTraStrings.GetDomain(toAddress)))
            {
                string errorMsg = "Cannot download file: domain is empty.";
                this.OnDownloadFailed?.Raise(this, new OzEventArgs<string>(errorMsg));
                OzLogger.Log(LogSource, LogLevel.Error, errorMsg);
                conf = null;
                return false;
            }
            // find server for this message when received
            conf = OzP2P_FileUploadClient.FindUploadConfigForRecipient(toAddress);
            if (conf == null || String.IsNullOrEmpty(conf.UploadServerURL))
            {
                string errorMsg = "File download failed, could not find upload server config for " + toAddress;
                OzLogger.Log(LogSource, LogLevel.Warning, errorMsg);
                this.OnDownloadFailed?.Raise(this, new OzEventArgs<string>(errorMsg));
                conf = null;
            }
            // Reaches true both on success and after a failed lookup. Callers must treat a null
            // conf as "already reported, stop".
            return true;
        }

        private bool getUploadServerConfigForDomain(string domain, out OzConfigOfUploadServer conf)
        {
            if (String.IsNullOrEmpty(domain))
            {
                string errorMsg = "Cannot download file: domain is empty.";
                this.OnDownloadFailed?.Raise(this, new OzEventArgs<string>(errorMsg));
                OzLogger.Log(LogSource, LogLevel.Error, errorMsg);
                conf = null;
                return false;
            }
            // find server for this message when received
            string errorDetails;
            // The lookup's own error details are added to the message here, which the
            // recipient-based variant does not do.
            if (!OzP2P_FileUploadClient.FindUploadConfigForDomain(domain, out conf, out errorDetails))
            {
                string errorMsg = "File download failed, could not find upload server config for " 
                    + domain + ". " + errorDetails;
                OzLogger.Log(LogSource, LogLevel.Warning, errorMsg);
                this.OnDownloadFailed?.Raise(this, new OzEventArgs<string>(errorMsg));
                conf = null;
            }
            else if (conf == null || String.IsNullOrEmpty(conf.UploadServerURL))
            {
                string errorMsg = "File download failed, could not find upload server config for " + domain;
                OzLogger.Log(LogSource, LogLevel.Warning, errorMsg);
                this.OnDownloadFailed?.Raise(this, new OzEventArgs<string>(errorMsg));
                conf = null;
            }
            // As with getUploadServerConfig, false means only an empty domain. A failed lookup
            // returns true with conf set to null.
            return true;
        }

        // Constructor

        public OzP2P_FileDownloadClient()
        {
            // Needs OzFeatureP2PFileExchangeClient.Instance to exist before any download client is
            // built.
            this.LogSource = OzFeatureP2PFileExchangeClient.Instance.LogSourceDownload;
        }

        /// <summary>
        /// Holds no resources, so there is nothing to release; event subscribers are not cleared.
        /// </summary>
        public void Dispose() { }
    }
}
