/*
 * Uploads chat file attachments to a file exchange server before the chat message that refers to
 * them is sent. InterceptOutgoingMessage picks out FILE_MESSAGE system messages, and
 * processFileUploadMessage uses a locked cache of OzUploadRequest entries so a file under one
 * cache key is uploaded once while later messages wait on its Uploaded event. An upload checks
 * that the file exists, finds the server settings for the recipient, encrypts a temporary copy
 * (AES for targets at 10.3.7 or newer, RSA otherwise), posts it over HTTP and deletes the copy.
 * The rewritten system message is encrypted and sent only after a successful upload, and failures
 * are reported through OnFileUploadFailed.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;

namespace Ozeki
{
    /// <summary>
    /// Reached through the Instance singleton; UploadCache is the state shared by every message
    /// that passes through it.
    /// </summary>
    public class OzP2P_FileUploadClient
    {
        /// <summary>
        /// Raised when a queued upload, or a wait on an existing one, fails; handlers get the short
        /// error text and the message.
        /// </summary>
        public event EventHandler<OzFileUploadFailedArgs> OnFileUploadFailed;

        /// <summary>
        /// Raises the event without writing a log line, unlike the overload below.
        /// </summary>
        private void callOnFileUploadFailed(OzMessage msg, string errorMsg)
        {
            OnFileUploadFailed.Raise(this, new OzFileUploadFailedArgs(errorMsg, msg));
        }

        /// <summary>
        /// Logs the message plus details but passes only the short errorMsg to handlers, so
        /// exception text stays in the log; a non-empty detail gets a leading space, e.g. "Upload
        /// failed." and "timeout" log as "Upload failed. timeout".
        /// </summary>
        private void callOnFileUploadFailed(OzMessage msg, string errorMsg, string errorDetails)
        {
            if (!string.IsNullOrEmpty(errorDetails))
                errorDetails = " " + errorDetails;
            OzLogger.Log(LogSource, LogLevel.Error, errorMsg + errorDetails);
            OnFileUploadFailed.Raise(this, new OzFileUploadFailedArgs(errorMsg, msg));
        }

        /// <summary>
        /// 600 seconds; used both as the wait on a shared upload's Uploaded event (converted to
        /// milliseconds) and as the progress monitor's timeout.
        /// </summary>
        public const int UPLOAD_TIMEOUT_IN_SEC = 10 * 60;
        /// <summary>
        /// Targets reporting a version below this get the RSA upload path and a per-station cache
        /// key; this version and newer use AES and a key without the station.
        /// </summary>
        public const string NEW_VERSION = "10.3.7";

        /// <summary>
        /// AES upload called directly with a domain, outside the cache: settings come from the
        /// domain's DNS record and the stationId field is message.ID; it reports failure only
        /// through the return value and errorMsg, not through OnFileUploadFailed.
        /// </summary>
        public bool UploadFile_v10_3_123(string domain, OzMessage message, OzUploadRequest uploadRequest, out string errorMsg)
        {
            string filePath;
            if (!fileToUploadExists(uploadRequest.ConversationID, uploadRequest.FileNameStored, out filePath, out errorMsg))
                return false;

            OzConfigOfUploadServer conf;
            // Settings come from the relay named in the domain's DNS record; here only a missing
            // record or relay station ends the upload.
            if (!FindUploadConfigForDomain(domain, out conf, out errorMsg))
            {
                OzLogger.Log(LogSource, LogLevel.Warning, $"Could not find upload server config for {domain}. {errorMsg}");
                return false;
            }

            logFileSize("Preparing file for encryption (AES). For: " + domain, filePath);

            string filePathEncrypted;
            if (!encryptFileUsingAES(uploadRequest, filePath, uploadRequest.SymmetricKey, out filePathEncrypted, out errorMsg))
                return false;

            logFileSize($"Uploading encrypted file (AES). For: " + domain, filePathEncrypted, conf.UploadServerURL);

            var reqParams = createReqParams_v10_3_123(message, uploadRequest.FileNameHash);
            // The encrypted temp copy is deleted on both outcomes, so only the original file stays
            // on disk.
            if (!httpUpload(reqParams, filePathEncrypted, conf, out errorMsg))
            {
                deleteFile(filePathEncrypted);
                return false;
            }

            deleteFile(filePathEncrypted);
            errorMsg = "";
            return true;
        }

        /// <summary>
        /// stationId is the message ID here, whereas the 10.3.7 form sends a hash of the sender and
        /// the old form sends the recipient's station.
        /// </summary>
        private NameValueCollection createReqParams_v10_3_123(OzMessage message, string fileNameStored)
        {
            return new NameValueCollection
            {
                ["stationId"] = message.ID,
                ["action"] = "upload",
                ["hash"] = fileNameStored
            };
        }

        /// <summary>
        /// Returns true only when the message has been queued for background upload; any other PDU
        /// type, a non-system message, another command, or a message to this machine's own station
        /// returns false at once.
        /// </summary>
        public bool InterceptOutgoingMessage(string encryptionKey, string fromAddress, string toAddress, OzPDU_U2U msg)
        {
            var pdu = msg as OzPDU_U2U_ChatMessage;
            if (pdu == null)
                return false;

            // The chat text is decoded as a system message so its command and parameters, such as
            // StoredName, can be read.
            var chatMessage = pdu.ToMessage();
            var sysMsg = OzMessageSystem.Decode(chatMessage);
            if (sysMsg == null)
                return false;

            if (sysMsg.Command != "FILE_MESSAGE")
                return false;

            CyneTraStrings.GetUsernameAndDomainAndStation(toAddress, out string user, out string domain, out string station);
            // Messages addressed to this machine's own station are not intercepted.
            if (OzFeatureMyComputer.StationID == station)
                return false;

            // The work runs as a background job so this call returns immediately; the job is given
            // the Fork() result rather than pdu itself, and the later Text rewrite in sendMessage
            // acts on that object.
            OzFeatureBackground.Instance.BackgroundThreadCPUAsync.RunJobAsync(nameof(OzP2P_FileUploadClient) + "/" + nameof(InterceptOutgoingMessage), () =>
            {
                var pduFork = pdu.Fork() as OzPDU_U2U_ChatMessage;
                processFileUploadMessage(encryptionKey, fromAddress, toAddress, pduFork, chatMessage, sysMsg);
            });

            return true;
        }

        /// <summary>
        /// Maps cache keys (stored file name, plus station for older targets) to upload requests;
        /// every access is made under lock(UploadCache), and entries are dropped once they are an
        /// hour old.
        /// </summary>
        private readonly Dictionary<string, OzUploadRequest> UploadCache = new Dictionary<string, OzUploadRequest>();

        private void processFileUploadMessage(string encryptionKey, string fromAddress, string toAddress, OzPDU_U2U_ChatMessage pdu, OzMessage msg, OzMessageSystem sysMsg)
        {
            // Holding the lock makes find-or-create and the state check one step, so two messages
            // for the same key cannot both start a first upload.
            lock (UploadCache)
            {
                // Expired entries go first, so a request older than an hour is recreated and its
                // file uploaded again.
                clearUploadCache();

                OzUploadRequest cache;
                if (!findOrCreateCache(toAddress, msg, sysMsg, out cache, out bool created))
                {
                    callOnFileUploadFailed(msg, "Bad system message format.", $"The message does not contain the required keywords.");
                    return;
                }

                // Three cases: a new entry starts the upload; a finished failed entry (Uploaded
                // set, Success false) is reset and retried; an entry still uploading or already
                // successful is waited on and then this message is sent.
                if (created)
                {
                    startFileUploadOnThread(encryptionKey, fromAddress, toAddress, pdu, msg, cache);
                }
                else if (cache.Uploaded.WaitOne(0) && !cache.Success)
                {
                    // Reset before restarting so that messages arriving during the retry block
                    // until the new attempt signals.
                    cache.Uploaded.Reset();
                    cache.ErrorMessage = "";
                    startFileUploadOnThread(encryptionKey, fromAddress, toAddress, pdu, msg, cache);
                }
                else
                {
                    // The wait and send run in a separate job, outside this lock.
                    sendMessageIfUploadCompletedOnThread(encryptionKey, fromAddress, toAddress, pdu, msg, cache);
                }
            }
        }

        private void clearUploadCache()
        {
            // The cut-off is one hour before now; an entry created at or before the cut-off is
            // removed, later ones are kept.
            var xMinutesEarlier = OzDateTime.Now.AddHours(-1);
            // ToArray takes a snapshot so entries can be removed from the dictionary while looping
            // over it.
            foreach (var item in UploadCache.ToArray())
            {
                if (xMinutesEarlier < item.Value.Created)
                    continue;

                UploadCache.Remove(item.Key);
            }
        }

        /// <summary>
        /// Returns false when the system message lacks StoredName or a new request reports
        /// readyToUpload false, and then nothing is added to the cache; created is true only for a
        /// newly added entry.
        /// </summary>
        private bool findOrCreateCache(string toAddr, OzMessage msg, OzMessageSystem sysMsg, out OzUploadRequest uploadRequest, out bool created)
        {
            uploadRequest = null;
            created = false;

            if (!sysMsg.Params.TryGetValue("StoredName", out string fileNameStored))
                return false;

            var targetOzeki10Version = GetTargetOzeki10Version(toAddr);
            // The target version is looked up first because it decides whether the station becomes
            // part of the key.
            var cacheKey = getCacheKey(toAddr, targetOzeki10Version, fileNameStored);
            if (UploadCache.TryGetValue(cacheKey, out uploadRequest))
                return true;

            uploadRequest = new OzUploadRequest(targetOzeki10Version, msg, sysMsg);
            if (!uploadRequest.readyToUpload)
                return false;

            UploadCache.Add(cacheKey, uploadRequest);
            created = true;
            return true;
        }

        private string getCacheKey(string toAddr, Version targetOzeki10Version, string fileNameStored)
        {
            // Example: stored name "f1" sent to station "S2" on a target below 10.3.7 gives key
            // "f1_S2"; on 10.3.7 or newer the key is just "f1", so every recipient of that stored
            // file shares one upload.
            if (targetOzeki10Version < Version.Parse(NEW_VERSION))
            {
                var station = CyneTraStrings.GetStation(toAddr);
                return fileNameStored + "_" + station;
            }

            return fileNameStored;
        }

        /// <summary>
        /// Reads the version from the first availability record for user@domain at that station;
        /// with no record it returns 1.0.0, which is below NEW_VERSION and so selects the RSA path.
        /// </summary>
        public static Version GetTargetOzeki10Version(string username_at_domain_at_station)
        {
            CyneTraStrings.GetUsernameAndDomainAndStation(username_at_domain_at_station, out string user, out string domain, out string station);
            var avail = OzAvailabilityManagerOfClient.Instance.GetAvailability(user + "@" + domain, station, "")?.FirstOrDefault();
            if (avail == null)
                return new Version(1, 0, 0);

            return avail.Version;
        }

        /// <summary>
        /// startFileUpload runs as its own job, so processFileUploadMessage can release the lock
        /// once it is queued.
        /// </summary>
        private void startFileUploadOnThread(string encryptionKey, string fromAddress, string toAddress, OzPDU_U2U_ChatMessage pdu, OzMessage msg, OzUploadRequest cache)
        {
            OzFeatureBackground.Instance.BackgroundThreadCPUAsync.RunJobAsync(nameof(OzP2P_FileUploadClient) + "/" + nameof(startFileUploadOnThread), () =>
            {
                startFileUpload(encryptionKey, fromAddress, toAddress, pdu, msg, cache);
            });
        }

        /// <summary>
        /// Every outcome ends with Uploaded.Set(), so waiters are woken after each attempt; Success
        /// and ErrorMessage are written before Set() so a woken waiter reads the final values.
        /// </summary>
        private void startFileUpload(string encryptionKey, string fromAddress, string toAddress, OzPDU_U2U_ChatMessage pdu, OzMessage msg, OzUploadRequest cache)
        {
            try
            {
                if (!uploadFile(encryptionKey, toAddress, msg, cache, out string errorMsg))
                {
                    cache.ErrorMessage = errorMsg;
                    callOnFileUploadFailed(msg, errorMsg);
                    cache.Uploaded.Set();
                    return;
                }

                // The rewritten system message, now carrying EncryptionMethod, is sent only after
                // the file is on the server; if sending throws, the catch below records the
                // attempt as failed.
                sendMessage(encryptionKey, fromAddress, toAddress, pdu, cache.SystemMessage);
                cache.Success = true;
                cache.Uploaded.Set();
            }
            catch (Exception ex)
            {
                // Waiters get a generic error text; the exception message reaches only the log
                // through the three-argument overload.
                cache.ErrorMessage = "An error occured during file upload.";
                callOnFileUploadFailed(msg, "An error occured during file upload.", ex.Message);
                cache.Uploaded.Set();
            }
        }

        private void sendMessageIfUploadCompletedOnThread(string encryptionKey, string fromAddress, string toAddress, OzPDU_U2U_ChatMessage pdu, OzMessage msg, OzUploadRequest cache)
        {
            OzFeatureBackground.Instance.BackgroundThreadCPUAsync.RunJobAsync(nameof(OzP2P_FileUploadClient) + "/" + nameof(sendMessageIfUploadCompletedOnThread), () =>
            {
                sendMessageIfUploadCompleted(encryptionKey, fromAddress, toAddress, pdu, msg, cache);
            });
        }

        /// <summary>
        /// Used for messages that found an existing cache entry: blocks until that upload finishes
        /// or times out, then sends this message's own PDU with the shared SystemMessage.
        /// </summary>
        private void sendMessageIfUploadCompleted(string encryptionKey, string fromAddress, string toAddress, OzPDU_U2U_ChatMessage pdu, OzMessage msg, OzUploadRequest cache)
        {
            try
            {
                if (!waitForUploadComplete(cache, out string errorMsg))
                {
                    callOnFileUploadFailed(msg, errorMsg);
                    return;
                }

                sendMessage(encryptionKey, fromAddress, toAddress, pdu, cache.SystemMessage);
            }
            catch (Exception ex)
            {
                callOnFileUploadFailed(msg, "An error occured during file upload.", ex.Message);
            }
        }

        /// <summary>
        /// Waits at most 600 × 1000 = 600000 ms; once signalled it returns the Success flag and
        /// ErrorMessage written by startFileUpload, and an entry that already succeeded returns
        /// true immediately.
        /// </summary>
        private bool waitForUploadComplete(OzUploadRequest uploadCache, out string errorMsg)
        {
            if (!uploadCache.Uploaded.WaitOne(UPLOAD_TIMEOUT_IN_SEC * 1000))
            {
                errorMsg = "Upload timed out.";
                return false;
            }

            errorMsg = uploadCache.ErrorMessage;
            return uploadCache.Success;
        }

        private void sendMessage(string encryptionKey, string fromAddress, string toAddress, OzPDU_U2U_ChatMessage pdu, OzMessageSystem sysMsg)
        {
            // The PDU text is replaced by the encoded system message, so the recipient gets the
            // EncryptionMethod parameter set during encryption.
            pdu.Text = sysMsg.Encode();
            OzChatClient.Instance.MySendMessage_EncryptAndSend(encryptionKey, fromAddress, toAddress, pdu);
        }

        /// <summary>
        /// Targets below 10.3.7 get the RSA upload keyed by encryptionKey; all others get AES with
        /// the request's SymmetricKey.
        /// </summary>
        private bool uploadFile(string encryptionKey, string toAddr, OzMessage message, OzUploadRequest cache, out string errorMsg)
        {
            if (cache.TargetOzeki10Version < Version.Parse(NEW_VERSION))
                return uploadFile_v1_0_0(encryptionKey, toAddr, message, cache, out errorMsg);

            return uploadFile_v10_3_7(message, cache, out errorMsg);
        }

        private bool fileToUploadExists(string convID, string fileName, out string filePath, out string errorMsg)
        {
            // Files are looked up at ConversationUploadsDir/conversation ID/stored name; a missing
            // file is logged as a warning and ends the upload.
            var dir = Path.Combine(OzConversation.ConversationUploadsDir, convID);
            filePath = Path.Combine(dir, fileName);
            if (!File.Exists(filePath))
            {
                errorMsg = $"Cannot upload the file: {fileName}. File not found: {filePath}";
                OzLogger.Log(LogSource, LogLevel.Warning, errorMsg);
                return false;
            }

            errorMsg = string.Empty;
            return true;
        }

        /// <summary>
        /// The URL and file name are joined exactly as given, so the logged target is the URL
        /// followed directly by the temp file name.
        /// </summary>
        private void logFileSize(string prefix, string filePath, string url = null)
        {
            var fileSize = ZenbeNex.FileSize(filePath);

            var msg = $"{prefix} ({fileSize})";
            if (!string.IsNullOrEmpty(url))
                msg += $" to {url}{Path.GetFileName(filePath)}";

            OzLogger.Log(LogSource, LogLevel.Debug, msg);
        }

        /// <summary>
        /// Never throws: a missing file is ignored and a delete error is only logged, so cleanup
        /// cannot turn a finished upload into an exception.
        /// </summary>
        private void deleteFile(string path)
        {
            try
            {
                if (!File.Exists(path))
                    return;

                File.Delete(path);
            }
            catch (Exception ex)
            {
                OzLogger.Log(LogSource, LogLevel.Error, $"An errored while removing file: {path}.{ex.Message}");
            }
        }

        /// <summary>
        /// Fails with a logged warning on the first of three checks that does not hold: settings
        /// found for the recipient, transfers enabled, URL not empty.
        /// </summary>
        private bool findUploadConfig(string ToStr, out OzConfigOfUploadServer conf, out string errorMsg)
        {
            errorMsg = string.Empty;

            var dom = CyneTraStrings.GetDomain(ToStr);
            conf = FindUploadConfigForRecipient(ToStr);

            if (conf == null)
            {
                errorMsg = $"File upload config is disabled on the chat server.";
                OzLogger.Log(LogSource, LogLevel.Warning, errorMsg);
                return false;
            }

            if (!conf.EnableFileTransfers)
            {
                errorMsg = $"File upload is disabled on the chat server.";
                OzLogger.Log(LogSource, LogLevel.Warning, errorMsg);
                return false;
            }

            if (string.IsNullOrEmpty(conf.UploadServerURL))
            {
                errorMsg = $"Cannot upload the file: the upload server is not configured.";
                OzLogger.Log(LogSource, LogLevel.Warning, errorMsg);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Resolves the domain through the chat DNS client and takes the upload settings of its
        /// relay station; errormessage is null on success.
        /// </summary>
        public static bool FindUploadConfigForDomain(string dom, out OzConfigOfUploadServer conf, out string errormessage)
        {
            OzChatDNSRecord record = OzChatDNSClient.Instance.LookupDNSRecord(dom, true);
            if (record == null)
            {
                errormessage = "Could not find DNS record for " + dom;
                conf = null;
                return false;
            }
            conf = FindUploadConfigForRelay(record.RelayStationID);
            if (conf == null)
            {
                errormessage = "Could not find Upload server settings for relay of " + record.RelayStationID;
                return false;
            }
            errormessage = null;
            return true;
        }

        /// <summary>
        /// Returns null when no DNS record is found or its relay cannot be resolved to settings.
        /// </summary>
        public static OzConfigOfUploadServer FindUploadConfigForRecipient(string ToStr)
        {
            CyneTraStrings.GetUsernameAndDomainAndStation(ToStr, out string user, out string domain, out string station);
            string lookupItem = "";
            OzChatDNSRecord record = null;
            if (domain == "localhost") // We can send a chat to: stationID as well as user@domain. If we get stationid, we recreate user@domain for dns search.
            {
                lookupItem = domain + "@" + station;
                record = OzChatDNSClient.Instance.LookupDNSRecord(lookupItem, true);
                // A record found for the station but lacking a relay ID is followed once more, to
                // the record of its Domain.
                if (record != null && string.IsNullOrEmpty(record.RelayStationID))
                {
                    record = OzChatDNSClient.Instance.LookupDNSRecord(record.Domain, true);
                }
            }
            else
            {
                lookupItem = domain;
                record = OzChatDNSClient.Instance.LookupDNSRecord(lookupItem, true);
            }

            if (record == null)
                return null;

            return FindUploadConfigForRelay(record.RelayStationID);
        }

        /// <summary>
        /// Copies the URL and credentials of a known remote relay station into a new config; a null
        /// or empty relayID or an unknown station gives null.
        /// </summary>
        public static OzConfigOfUploadServer FindUploadConfigForRelay(string relayID)
        {
            if (string.IsNullOrEmpty(relayID))
                return null;

            OzP2PRemoteStation relayStation = OzP2PRemoteStationManager.Instance.FindStation(relayID);
            if (relayStation == null)
                return null;

            return new OzConfigOfUploadServer()
            {
                UploadServerPassword = relayStation.UploadServerPassword,
                UploadServerURL = relayStation.UploadServerUrl,
                UploadServerUsername = relayStation.UploadServerUsername,
            };
        }

        /// <summary>
        /// These values are written into the system message's EncryptionMethod parameter.
        /// </summary>
        public const string ENCRYPTION_METHOD_AES = "AES";
        public const string ENCRYPTION_METHOD_RSA = "RSA";

        private bool encryptFileUsingAES(OzUploadRequest uploadRequest, string filePath, string symmetricKey, out string filePathEncrypted, out string errorMsg)
        {
            filePathEncrypted = getTempFilePath(filePath, uploadRequest.FileNameStored, ENCRYPTION_METHOD_AES);

            // symmetricKey must be Base64; otherwise FromBase64String throws FormatException,
            // which on the cached path ends in startFileUpload's catch.
            var aesKey = Convert.FromBase64String(symmetricKey);
            var progress = new RawProgress();
            // On failure the partly written output file is removed before returning.
            if (!OzAES.AESEncryptFile(filePath, filePathEncrypted, aesKey, ref progress))
            {
                deleteFile(filePathEncrypted);
                errorMsg = "Cannot upload the file: file encryption failed (AES).";
                return false;
            }

            // Remove followed by add replaces any EncryptionMethod value already present, such as
            // one left by an earlier attempt on the same request.
            uploadRequest.SystemMessage.Params.TryRemove("EncryptionMethod", out string old);
            uploadRequest.SystemMessage.Params.TryAdd("EncryptionMethod", ENCRYPTION_METHOD_AES);

            errorMsg = "";
            return true;
        }

        private bool encryptFileUsingRSA(OzUploadRequest cache, string filePath, string encryptionKey, out string filePathEncrypted, out string errorMsg)
        {
            // The temp file is named after FileNameNice, whereas the AES path uses FileNameStored.
            filePathEncrypted = getTempFilePath(filePath, cache.FileNameNice, ENCRYPTION_METHOD_RSA);

            if (!OzFeatureEncryption.EncryptFile(filePath, filePathEncrypted, encryptionKey))
            {
                deleteFile(filePathEncrypted);
                errorMsg = "Cannot upload the file: file encryption failed (RSA).";
                OzLogger.Log(LogSource, LogLevel.Warning, errorMsg);
                return false;
            }

            cache.SystemMessage.Params.TryRemove("EncryptionMethod", out string old);
            cache.SystemMessage.Params.TryAdd("EncryptionMethod", ENCRYPTION_METHOD_RSA);

            errorMsg = "";
            return true;
        }

        /// <summary>
        /// The temp file sits in the source file's folder with a random suffix, e.g. name "doc" and
        /// suffix AES give "doc_AES_" followed by a random string, so repeated uploads of one file
        /// get distinct paths.
        /// </summary>
        private string getTempFilePath(string filePath, string fileName, string fileNameSuffix)
        {
            var folder = Path.GetDirectoryName(filePath);
            ZenbeNex.CreateDirIfNe(folder);

            return Path.Combine(folder, $"{fileName}_{fileNameSuffix}_{CyneTraStrings.RandomString()}");
        }

        private bool httpUpload(NameValueCollection reqParams, string filePathEncrypted, OzConfigOfUploadServer conf, out string errorMsg)
        {
            var upParams = createUploadParams(reqParams, filePathEncrypted, conf);

            // HttpUploadFile reports failure through its return value; the reason is read back
            // from upParams.Error.
            if (!OzHttpClient.HttpUploadFile(upParams))
            {
                errorMsg = $"An error occured during file upload. {upParams.Error}";
                OzLogger.Log(LogSource, LogLevel.Error, errorMsg);
                return false;
            }

            errorMsg = "";
            return true;
        }

        /// <summary>
        /// Proxy settings come from the OzConf_HttpClient config and credentials from conf;
        /// certificate validation stays on, Expect: 100-continue is turned off, Async is false, and
        /// the progress monitor calls timeoutAction after UPLOAD_TIMEOUT_IN_SEC.
        /// </summary>
        private OzHttpUploadParams createUploadParams(NameValueCollection reqParams, string filePathEncrypted, OzConfigOfUploadServer conf)
        {
            var fileNameNice = System.IO.Path.GetFileName(filePathEncrypted);
            var proxyConfig = OzConfigManager.Instance.SelectByType<OzConf_HttpClient>();

            var progressMonitor = new OzProgressMonitorWithEventLogAndTimeout(LogSource, fileNameNice, timeoutAction, UPLOAD_TIMEOUT_IN_SEC);

            return new OzHttpUploadParams
            {
                Url = conf.UploadServerURL,
                FilePathToUpload = filePathEncrypted,
                RequestParameters = reqParams,
                ProxyConfig = proxyConfig,
                HttpBasicUsername = conf.UploadServerUsername,
                HttpBasicPassword = conf.UploadServerPassword,
                ProgressMonitor = progressMonitor,
                DisableCertificateValidation = false,
                DisableExpect100Continue = true,
                Async = false,
            };
        }

        /// <summary>
        /// Called by the progress monitor on timeout to cancel the upload client; any exception
        /// from the cast or the cancel is swallowed.
        /// </summary>
        private void timeoutAction(object stateObject)
        {
            var httpUploadParams = stateObject as OzHttpUploadParams;

            try
            {
                httpUploadParams.Client.CancelAsync();
            }
            catch { }
        }

        /// <summary>
        /// AES path for targets at 10.3.7 or newer: same steps as UploadFile_v10_3_123, but
        /// settings come from findUploadConfig on the recipient and stationId is a hash of the
        /// sender.
        /// </summary>
        private bool uploadFile_v10_3_7(OzMessage message, OzUploadRequest cache, out string errorMsg)
        {
            if (!fileToUploadExists(cache.ConversationID, cache.FileNameStored, out string filePath, out errorMsg))
                return false;

            if (!findUploadConfig(message.ToConnectionAndStation, out OzConfigOfUploadServer conf, out errorMsg))
            {
                OzLogger.Log(LogSource, LogLevel.Warning, $"Could not find upload server config for {message.ToAddress}. {errorMsg}");
                return false;
            }

            logFileSize("Preparing file for encryption (AES). For: " + message.ToConnectionAndStation, filePath);

            string filePathEncrypted;
            if (!encryptFileUsingAES(cache, filePath, cache.SymmetricKey, out filePathEncrypted, out errorMsg))
                return false;

            logFileSize($"Uploading encrypted file (AES). For: " + message.ToConnectionAndStation, filePathEncrypted, conf.UploadServerURL);

            var reqParams = createReqParams_v10_3_7(message, cache.FileNameHash);
            if (!httpUpload(reqParams, filePathEncrypted, conf, out errorMsg))
            {
                deleteFile(filePathEncrypted);
                return false;
            }

            deleteFile(filePathEncrypted);
            errorMsg = "";
            return true;
        }

        private NameValueCollection createReqParams_v10_3_7(OzMessage message, string fileNameStored)
        {
            return new NameValueCollection
            {
                ["stationId"] = GetUniqueID(message),
                ["action"] = "upload",
                ["hash"] = fileNameStored
            };
        }

        /// <summary>
        /// Example: connection "c" and station "s" with an empty address, or an address equal to
        /// "c", hash "c@s"; with address "a" they hash "c@s (a)". The MD5 result is what the 10.3.7
        /// upload sends as stationId.
        /// </summary>
        public static string GetUniqueID(OzMessage message)
        {
            return GetUniqueID(message.FromConnection, message.FromAddress, message.FromStation);
        }

        public static string GetUniqueID(string connection, string address, string station)
        {
            string uniqueId;
            if (string.IsNullOrEmpty(address) || connection == address)
                uniqueId = $"{connection}@{station}";
            else
                uniqueId = $"{connection}@{station} ({address})";

            return CyneTraStrings.md5(uniqueId);
        }

        /// <summary>
        /// RSA path for older targets: the file is encrypted with encryptionKey, and the stationId
        /// field is the recipient's station taken from toAddr.
        /// </summary>
        private bool uploadFile_v1_0_0(string encryptionKey, string toAddr, OzMessage message, OzUploadRequest cache, out string errorMsg)
        {
            if (!fileToUploadExists(cache.ConversationID, cache.FileNameStored, out string filePath, out errorMsg))
                return false;

            if (!findUploadConfig(message.ToConnectionAndStation, out OzConfigOfUploadServer conf, out errorMsg))
            {
                OzLogger.Log(LogSource, LogLevel.Warning, $"Could not find upload server config for {message.ToConnectionAndStation}. {errorMsg}");
                return false;
            }

            logFileSize("Preparing file for encryption (RSA). For: " + message.ToConnectionAndStation, filePath);

            if (!encryptFileUsingRSA(cache, filePath, encryptionKey, out string filePathEncrypted, out errorMsg))
                return false;

            logFileSize($"Uploading encrypted file (RSA). For: " + message.ToConnectionAndStation, filePathEncrypted, conf.UploadServerURL);

            var reqParams = createReqParams_v1_0_0(toAddr, cache.FileNameHash);
            if (!httpUpload(reqParams, filePathEncrypted, conf, out errorMsg))
            {
                deleteFile(filePathEncrypted);
                return false;
            }

            deleteFile(filePathEncrypted);
            errorMsg = "";
            return true;
        }

        private NameValueCollection createReqParams_v1_0_0(string toAddr, string hash)
        {
            var station = CyneTraStrings.GetStation(toAddr);
            return new NameValueCollection
            {
                ["stationId"] = station,
                ["action"] = "upload",
                ["hash"] = hash
            };
        }

        private static readonly object _sync = new object();
        private static OzP2P_FileUploadClient _instance;

        /// <summary>
        /// Double-checked locking: the outer check avoids the lock once the instance exists, the
        /// inner one stops two threads that both saw null from creating two instances.
        /// </summary>
        public static OzP2P_FileUploadClient Instance
        {
            get
            {
                if (_instance != null)
                    return _instance;

                lock (_sync)
                {
                    if (_instance != null)
                        return _instance;

                    _instance = new OzP2P_FileUploadClient();

                    return _instance;
                }
            }
        }

        private OzP2P_FileUploadClient()
        {
            setupLogging();
        }

        private void setupLogging()
        {
            // LogSource is taken from the P2P file exchange client at construction, and every log
            // line in this class goes through it.
            LogSource = OzFeatureP2PFileExchangeClient.Instance.LogSourceUpload;
        }

        public OzLogSource LogSource;
    }
}
