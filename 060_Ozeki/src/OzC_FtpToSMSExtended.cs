/*
 * Keeps a set of local message folders in step with folders on a remote FTP, FTPS or SFTP server,
 * driven by a timer. On each tick, Synchronize first connects the SFTP client if that protocol is
 * chosen. It then mirrors the local inbox up to the server, moves server outbox files into the
 * local outbox and the server sent folder, and mirrors the server sent, failed and delivered
 * folders down to local copies. The configured protocol routes every list, download, upload, lock,
 * unlock, delete and size call either to FtpWebRequest or to the shared SSH.NET client. Incoming
 * messages and delivery status callbacks are written as local files by ProcessSendResult, and
 * PollSend hands local outbox files to sendFile.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Timers;
using Timer = System.Timers.Timer;
using Renci.SshNet;
using Renci.SshNet.Common;
using Renci.SshNet.Sftp;

namespace Ozeki
{
    /// <summary>
    /// A message connection that stores traffic as files in local folders and keeps those folders
    /// in step with an FTP, FTPS or SFTP server. The sync timer is created at init, started by
    /// ScheduleFtpReader, stopped by PerformDisconnect and released in SafeDispose.
    /// </summary>
    [OzA_NiceTypeName("FTP", ShortName = "FTP")]
    [OzA_Icon("OzFTP_TypeIcon.svg", Mini16x16 = "OzFTP_TypeIconMini.svg")]
    [OzA_FormHeader(DescriptionLabel = "FTP messaging makes it possible for you to download/upload messages to be sent/received to/from FTP servers", GroupBoxWidth = "500px")]
    [OzA_Description(Description = "Setup this FTP client to send SMS messages stored on FTP servers or to upload incoming messages to FTP servers. On the FTP server you will need to create two directories: one for sending messages, and one for receiving messages. You can use FTP, FTP Over SSL/TLS, and SSH FTP protocols. ", DescriptionTitle = "Application interfaces", Order = 50)]
    [System.Runtime.Serialization.DataContract(Name = "OzC_FtpToSMSExtended", Namespace = "Ozeki")]
    public class OzC_FtpToSMSExtended : OzC_TxtFiles
    {
        /// <summary>
        /// Extensions are compared in lower case with their leading dot. The empty entry lets files
        /// with no extension through, because FileInfo.Extension is "" for them.
        /// </summary>
        private static string[] _supportedFileFormats = new[] { "", ".sms", ".sml", ".csv", ".xml", ".xlsx", ".sap", ".atf", ".kal" };

        /// <summary>
        /// Only exists while the protocol is SFTP; ConfigureSFTP creates it or disposes it. It is
        /// built unconnected, then connected and disconnected around each Synchronize pass, and
        /// every SFTP helper uses it.
        /// </summary>
        private SftpClient _sftpClient;
        /// <summary>
        /// Has no interval until ScheduleFtpReader sets one from the config and starts it.
        /// </summary>
        private Timer _timer;
        /// <summary>
        /// Set for the length of a Synchronize pass, so a call that arrives during a pass returns
        /// at once instead of starting a second pass.
        /// </summary>
        private bool _isSync = false;

        #region requestStatus
        /// <summary>
        /// The message is written as a file into the local sent folder. The false flag marks it as
        /// an outgoing result, not an incoming message.
        /// </summary>
        public override void ProcessSubmitAccepted(OzMessageDeliveryTask task)
        {
            string path = ConfigOfImpl.LocalStoragePathSent;
            ProcessSendResult(task, path,false);
        }

        /// <summary>
        /// A rejected submit is written as a file into the local failed folder, using the same
        /// writer as the other status callbacks.
        /// </summary>
        public override void ProcessSubmitRejected(OzMessageDeliveryTask task)
        {
            string path = ConfigOfImpl.LocalStoragePathFailed;
            ProcessSendResult(task, path, false);
        }

        /// <summary>
        /// A delivery report is written as a file into the local delivered folder.
        /// </summary>
        public override void ProcessDelivered(OzMessageDeliveryTask task)
        {
            string path = ConfigOfImpl.LocalStoragePathDelivered;
            ProcessSendResult(task, path, false);
        }
        #endregion

        /// <summary>
        /// Cast with "as", so it is null when Config holds another type; Synchronize checks for
        /// that before using the protocol.
        /// </summary>
        private OzConf_FtpToSMSExtended ConfigOfImpl
        {
            get { return this.Config as OzConf_FtpToSMSExtended; }
        }

        /// <summary>
        /// The default base folder sits on the same drive root as the data directory. For example,
        /// with a data directory on C:\ the inbox base becomes C:\ combined with Ozeki and the file
        /// name made from this connection's name. The same relative part is also passed to
        /// setBaseDir as the default file name.
        /// </summary>
        protected override void CreateDefaultConfig()
        {
            var c = Config = new OzConf_FtpToSMSExtended();
            var drive = Path.GetPathRoot(ZenbeNex.DataDir);
            var path = Path.Combine("Ozeki", CyneTraStrings.ToFileName(this.Name));
            var defaultInbox = Path.Combine(drive, path);
            var defaultFileName = path;

            ConfigOfImpl.setBaseDir(defaultInbox, defaultFileName);
        }

        /// <summary>
        /// Base settings are applied first, then the SFTP client is rebuilt for the new address and
        /// credentials. The timer is rescheduled last, and that triggers a sync pass at once with
        /// the new values.
        /// </summary>
        protected override void ConfigUpdated(OzConf_C conf)
        {
            base.ConfigUpdated(conf);
            ConfigureSFTP();
            ScheduleFtpReader();
        }

        /// <summary>
        /// For SFTP a new client is created from the current settings. For any other protocol an
        /// existing client is disposed and cleared, so SFTP helpers can no longer reach it.
        /// </summary>
        private void ConfigureSFTP()
        {
            if (ConfigOfImpl.FTPExtendedFileProtocol == OzFTPExtendedFileProtocol.SFTP)
                ConfigureSftpClient();
            else
            {
                if (_sftpClient != null)
                {
                    _sftpClient.Dispose();
                    _sftpClient = null;
                }
            }
        }

        /// <summary>
        /// Order matters: the client is set up before any folder work, and all local and remote
        /// folders exist before the timer starts. ScheduleFtpReader runs a first sync pass at once,
        /// on this thread, before DoConnect is reached. The remote folders are made by FTP MKD
        /// requests whatever protocol is configured.
        /// </summary>
        protected override void PerformConnect()
        {
            ConfigureSFTP();

            LocalCreateDir();
            CreateDirWithFtpOrFtps(ConfigOfImpl.FTPStoragePathInbox);
            CreateDirWithFtpOrFtps(ConfigOfImpl.FTPStoragePathOutbox);
            CreateDirWithFtpOrFtps(ConfigOfImpl.FTPStoragePathSent);
            CreateDirWithFtpOrFtps(ConfigOfImpl.FTPStoragePathFailed);
            CreateDirWithFtpOrFtps(ConfigOfImpl.FTPStoragePathDelivered);

            ScheduleFtpReader();

            DoConnect();
        }

        /// <summary>
        /// Only stops the timer; the timer and its handler stay in place so a later PerformConnect
        /// can start it again.
        /// </summary>
        protected override void PerformDisconnect()
        {
            if (_timer != null)
            {
                _timer.Stop();
            }
            base.PerformDisconnect();
        }

        /// <summary>
        /// Creates each of the five local folders that the sync passes and the file writers read
        /// from and write to.
        /// </summary>
        private void LocalCreateDir()
        {
            ZenbeNex.CreateDir(ConfigOfImpl.LocalStoragePathDelivered);
            ZenbeNex.CreateDir(ConfigOfImpl.LocalStoragePathFailed);
            ZenbeNex.CreateDir(ConfigOfImpl.LocalStoragePathInbox);
            ZenbeNex.CreateDir(ConfigOfImpl.LocalStoragePathOutbox);
            ZenbeNex.CreateDir(ConfigOfImpl.LocalStoragePathSent);
        }

        /// <summary>
        /// The validation callback is set on ServicePointManager, which is process-wide, so it
        /// applies to every FtpWebRequest with SSL in the process. The timer is only created and
        /// wired here; it runs no pass until ScheduleFtpReader gives it an interval and starts it.
        /// </summary>
        protected sealed override void PerformInitLoadedOrCreated3(OzCreateAction createAction)
        {
            ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CertificateValidation);
            _timer = new Timer();
            _timer.Elapsed += Timer_OnElapsed;
        }

        /// <summary>
        /// The handler is detached before the timer is disposed, and the SFTP client is
        /// disconnected before it is disposed; both fields are then cleared so no later call reuses
        /// them.
        /// </summary>
        protected override void SafeDispose()
        {
            if (_timer != null)
            {
                _timer.Stop();
                _timer.Elapsed -= Timer_OnElapsed;
                _timer.Dispose();
                _timer = null;
            }

            if (_sftpClient != null)
            {
                _sftpClient.Disconnect();
                _sftpClient.Dispose();
                _sftpClient = null;
            }

            base.SafeDispose();
        }

        #region FTP & SFTP

        /// <summary>
        /// Copies the protocol-specific result into a fresh list. An unknown protocol yields an
        /// empty list, which callers read as an empty server folder.
        /// </summary>
        private IEnumerable<string> GetFileList(string ftpDirectory)
        {
            List<string> fileList = new List<string>();

            switch (ConfigOfImpl.FTPExtendedFileProtocol)
            {
                case OzFTPExtendedFileProtocol.FTP:
                case OzFTPExtendedFileProtocol.FTPS:
                    var e1 = GetFileListWithFtpOrFtps(ftpDirectory);
                    fileList.AddRange(e1);
                    break;
                case OzFTPExtendedFileProtocol.SFTP:
                    var e2 = GetFileListWithSftp(ftpDirectory);
                    fileList.AddRange(e2);
                    break;
                default:
            break;
            }
            return fileList;
        }

        /// <summary>
        /// Lists names with NLST. Errors are logged and give an empty or partial list, and an empty
        /// list makes SynchronizeInbox re-upload every local file.
        /// </summary>
        private IEnumerable<string> GetFileListWithFtpOrFtps(string ftpDirectory)
        {
            var ftpDirPath = "ftp://" + (ConfigOfImpl.ServerAddress + ":" + ConfigOfImpl.Port + "/" + ftpDirectory).Replace("//", "/").Replace("\\", "/");
            var strFileList = new List<string>();
            try
            {
                var requestDir = (FtpWebRequest)WebRequest.Create(new Uri(ftpDirPath));
                requestDir.Credentials = new NetworkCredential(ConfigOfImpl.Username, ConfigOfImpl.Password);
                requestDir.Method = "NLST";
                requestDir.KeepAlive = false;

                // For FTPS, SSL is switched on and, if configured, the certificate from
                // GetCertificate is attached as the client certificate; every FTP helper below
                // repeats this block.
                if (ConfigOfImpl.FTPExtendedFileProtocol == OzFTPExtendedFileProtocol.FTPS)
                {
                    requestDir.EnableSsl = true;
                    if (ConfigOfImpl.UseCertificate)
                    {
                        var cert = GetCertificate(); 
                        requestDir.ClientCertificates = new X509CertificateCollection(new X509Certificate[] { cert });
                    }
                }

                using (var ftpWebResponse = OzWebRequestExecutor.Instance.ExecuteRequest(requestDir))
                using (var res = new StreamReader(ftpWebResponse.GetResponseStream()))
                {
                    var line = res.ReadLine();
                    while (line != null)
                    {
                        // Some servers answer NLST with paths, so only the part after the last "/"
                        // is kept. For "out/a.sms" that is "a.sms"; a line with no "/" gives
                        // LastIndexOf -1, so Substring(0) keeps it whole.
                        strFileList.Add(line.Substring(line.LastIndexOf('/') + 1));
                        line = res.ReadLine();
                    }
                }
            }
            catch (InvalidOperationException)
            {
                // no files, ignore it
            }
            catch (Exception ex)
            {
                // Lines already read before the error stay in the returned list.
                OzLogger.Log(this.LogSource, LogLevel.ERROR, "GetFileList(" + ftpDirPath + "): " + ex.Message);
            }
            return strFileList;
        }

        /// <summary>
        /// Needs a connected client, which Synchronize provides. If the client is null or
        /// unconnected, the exception is logged and an empty list is returned.
        /// </summary>
        private IEnumerable<string> GetFileListWithSftp(string ftpDirectory)
        {
            List<string> fileList = new List<string>();
            try
            {
                foreach (SftpFile file in _sftpClient.ListDirectory(ftpDirectory))
                {
                    // The "." and ".." entries that SFTP listings include are dropped. Other
                    // entries, subfolders among them, are kept by name.
                    if (file.Name != "." && file.Name != "..")
                    {
                        fileList.Add(file.Name);
                    }
                }
            }
            catch (Exception ex)
            {
                OzLogger.Log(this.LogSource, LogLevel.ERROR, "GetFileList(" + ftpDirectory + "): " + ex.Message);
            }
            return fileList;
        }

        private void CreateDirWithFtpOrFtps(string ftpDirectory)
        {
            string[] paths = ftpDirectory.Replace("\\", "/").Replace("//", "/").Split('/');
            var ftpDir = string.Format(@"ftp://{0}", ConfigOfImpl.ServerAddress + ":" + ConfigOfImpl.Port);
            var username = ConfigOfImpl.Username;
            var password = ConfigOfImpl.Password;
            foreach (var path in paths)
            {
                try
                {
                    ftpDir += "/" + path;
                    var requestDir = (FtpWebRequest)WebRequest.Create(new Uri(ftpDir));
                    requestDir.Method = "MKD";
                    requestDir.UseBinary = true;
                    requestDir.Credentials = new NetworkCredential(username, password);
                    requestDir.KeepAlive = false;
                    requestDir.Proxy = null;
                    // A folder is made before the folders in it.
                    requestDir.GetResponse().Close();
                }
                catch (Exception ex)
                {
                    // A folder that already exists makes MKD fail. The failure is logged as a
                    // warning and the loop goes on, so reconnecting with existing folders still
                    // reaches the deeper levels.
                    OzLogger.Log(this.LogSource, LogLevel.WARN, "Error while creating directory on FTP server. Dir: '" + path + "'. " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Returns null on failure, so callers can tell a failed download from an empty file, and
        /// an empty string for an unknown protocol.
        /// </summary>
        private string Download(string ftpDirectory, string fileName)
        {
            switch (ConfigOfImpl.FTPExtendedFileProtocol)
            {
                case OzFTPExtendedFileProtocol.FTP:
                case OzFTPExtendedFileProtocol.FTPS:
                    return DownloadWithFtpOrFtps(ftpDirectory, fileName);
                case OzFTPExtendedFileProtocol.SFTP:
                    return DownloadWithSftp(ftpDirectory, fileName);
                default:
                    break;
            }

            return string.Empty;
        }

        /// <summary>
        /// Only "//" is collapsed in this URI; backslashes stay as they are. UseBinary false asks
        /// for an ASCII transfer, and the text is decoded with the configured file encoding.
        /// </summary>
        private string DownloadWithFtpOrFtps(string ftpDirectory, string fileName)
        {
            string ftpFilePath = "ftp://" + (ConfigOfImpl.ServerAddress + ":" + ConfigOfImpl.Port + "/" + ftpDirectory + "/" + fileName).Replace("//", "/");
            try
            {
                var requestFileDownload = (FtpWebRequest)WebRequest.Create(new Uri(ftpFilePath));
                requestFileDownload.Credentials = new NetworkCredential(ConfigOfImpl.Username, ConfigOfImpl.Password);
                requestFileDownload.Method = "RETR";
                requestFileDownload.KeepAlive = false;
                requestFileDownload.UseBinary = false;

                if (ConfigOfImpl.FTPExtendedFileProtocol == OzFTPExtendedFileProtocol.FTPS)
                {
                    requestFileDownload.EnableSsl = true;
                    if (ConfigOfImpl.UseCertificate)
                    {
                        var cert = GetCertificate();
                        requestFileDownload.ClientCertificates = new X509CertificateCollection(new X509Certificate[] { cert });
                    }
                }

                FtpWebResponse response = (FtpWebResponse)OzWebRequestExecutor.Instance.ExecuteRequest(requestFileDownload);
                var reader = new StreamReader(response.GetResponseStream(), GetFileEncoding());

                int fragmentCount = response.ResponseUri.Segments.Length;

                return reader.ReadToEnd();
            }
            catch (Exception ex)
            {
                // Returning null rather than an empty string lets ProcessFile and
                // SynchronizeSentFailedDelivered skip the file and try again on the next pass.
                OzLogger.Log(this.LogSource, LogLevel.ERROR, "Download(" + ftpFilePath + "): " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// The remote path is joined with Path.Combine, which uses the local platform's separator.
        /// </summary>
        private string DownloadWithSftp(string ftpDirectory, string fileName)
        {
            try
            {
                var path = Path.Combine(ftpDirectory, fileName);
                // SSH.NET reads the whole file into memory. The bytes are then decoded with the
                // configured file encoding, the same one used for uploads.
                var result = _sftpClient.ReadAllBytes(path);
                return GetFileEncoding().GetString(result);
            }
            catch (Exception ex)
            {
                OzLogger.Log(this.LogSource, LogLevel.ERROR, "Download(" + ftpDirectory + "): " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Nothing is returned: a failed upload is only logged, so callers go on as if it worked.
        /// </summary>
        private void Upload(string ftpDirectory, string fileName, string fileContent)
        {
            switch (ConfigOfImpl.FTPExtendedFileProtocol)
            {
                case OzFTPExtendedFileProtocol.FTP:
                case OzFTPExtendedFileProtocol.FTPS:
                    UploadWithFtpOrFtps(ftpDirectory, fileName, fileContent);
                    break;
                case OzFTPExtendedFileProtocol.SFTP:
                    UploadWithSftp(ftpDirectory, fileName, fileContent);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Here backslashes become "/" but "//" is not collapsed. STOR sends the text encoded with
        /// the configured file encoding.
        /// </summary>
        private void UploadWithFtpOrFtps(string ftpDirPath, string fileName, string fileContent)
        {
            string ftpFilePath = "ftp://" + (ConfigOfImpl.ServerAddress + ":" + ConfigOfImpl.Port + "/" + ftpDirPath + "/" + fileName).Replace("\\", "/");
            try
            {
                var request = (FtpWebRequest)WebRequest.Create(new Uri(ftpFilePath));
                request.Credentials = new NetworkCredential(ConfigOfImpl.Username, ConfigOfImpl.Password);
                request.Method = "STOR";
                request.KeepAlive = false;
                request.UseBinary = false;

                if (ConfigOfImpl.FTPExtendedFileProtocol == OzFTPExtendedFileProtocol.FTPS)
                {
                    request.EnableSsl = true;
                    if (ConfigOfImpl.UseCertificate)
                    {
                        var cert = GetCertificate();
                        request.ClientCertificates = new X509CertificateCollection(new X509Certificate[] { cert });
                    }
                }

                using (Stream stream = request.GetRequestStream())
                {
                    byte[] byteArray = GetFileEncoding().GetBytes(fileContent);
                    // The content length is the encoded byte count, not the character count. For
                    // example, "é" in UTF-8 is 2 bytes.
                    request.ContentLength = byteArray.Length;
                    stream.Write(byteArray, 0, byteArray.Length);
                }

                // Getting the response after the request stream is closed completes the STOR; the
                // response is closed at once since only the status matters.
                FtpWebResponse response = (FtpWebResponse)OzWebRequestExecutor.Instance.ExecuteRequest(request);
                response.Close();
            }
            catch (Exception ex)
            {
                OzLogger.Log(this.LogSource, LogLevel.ERROR, "Upload(" + ftpFilePath + "): " + ex.Message);
            }
        }

        /// <summary>
        /// Encodes the text with the configured encoding and uploads it from memory. Empty content
        /// produces an empty remote file, which LockFileWithSftp relies on.
        /// </summary>
        private void UploadWithSftp(string ftpDirectory, string fileName, string fileContent)
        {
            try
            {
                var path = Path.Combine(ftpDirectory, fileName);
                var stream = new MemoryStream(GetFileEncoding().GetBytes(fileContent));
                _sftpClient.UploadFile(stream, path, null);
            }
            catch (Exception ex)
            {
                OzLogger.Log(this.LogSource, LogLevel.ERROR, "Upload(" + ftpDirectory + "): " + ex.Message);
            }
        }

        /// <summary>
        /// Creates an empty lock file based on the parameters
        /// The lock file is used to avoid handling uploaded/downloaded files
        /// </summary>
        /// <param name="ftpDirectory"></param>
        /// <param name="fileName"></param>
        private void LockFile(string ftpDirectory, string fileName, string extension)
        {
            // Lock and unlock must use the same protocol branch, because the two branches name the
            // lock file differently.
            switch (ConfigOfImpl.FTPExtendedFileProtocol)
            {
                case OzFTPExtendedFileProtocol.FTP:
                case OzFTPExtendedFileProtocol.FTPS:
                    LockFileWithFtpOrFtps(ftpDirectory, fileName, extension);
                    break;
                case OzFTPExtendedFileProtocol.SFTP:
                    LockFileWithSftp(ftpDirectory, fileName, extension);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The lock name appends the extension to the full file name. For example, "a.sms" with
        /// "sending" becomes "a.sms.sending". No data is written to the request stream before the
        /// response is taken.
        /// </summary>
        private void LockFileWithFtpOrFtps(string ftpDirectory, string fileName, string extension)
        {
            string ftpFilePath = "ftp://" + (ConfigOfImpl.ServerAddress + ":" + ConfigOfImpl.Port + "/" + ftpDirectory + "/" + fileName + "." + extension).Replace("\\", "/");
            try
            {
                var requestFileUpload = (FtpWebRequest)WebRequest.Create(new Uri(ftpFilePath));
                requestFileUpload.Credentials = new NetworkCredential(ConfigOfImpl.Username, ConfigOfImpl.Password);
                requestFileUpload.Method = "STOR";
                requestFileUpload.UseBinary = false;

                if (ConfigOfImpl.FTPExtendedFileProtocol == OzFTPExtendedFileProtocol.FTPS)
                {
                    requestFileUpload.EnableSsl = true;
                    if (ConfigOfImpl.UseCertificate)
                    {
                        var cert = GetCertificate();
                        requestFileUpload.ClientCertificates = new X509CertificateCollection(new X509Certificate[] { cert });
                    }
                }

                using (var response = (FtpWebResponse)OzWebRequestExecutor.Instance.ExecuteRequest(requestFileUpload))
                using (var res = new StreamReader(response.GetResponseStream(), GetFileEncoding()))
                {
                    string fileContent = res.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                OzLogger.Log(this.LogSource, LogLevel.ERROR, string.Format("LockFile({0}): {1}", ftpFilePath, ex.Message));
            }
        }
        /// <summary>
        /// Unlike the FTP branch, this replaces the part after the last dot. For example, "a.sms"
        /// gives "a." and then "a.sending". A name with no dot gives LastIndexOf -1, Substring(0,
        /// 0) is "", and the lock is named just "sending".
        /// </summary>
        private void LockFileWithSftp(string ftpDirectory, string fileName, string extension)
        {
            try
            {
                fileName = fileName.Substring(0, fileName.LastIndexOf('.') + 1);
                fileName += extension;
                // Goes through Upload, which dispatches back to UploadWithSftp, so a failed upload
                // is logged there rather than here.
                Upload(ftpDirectory, fileName, "");
            }
            catch (Exception ex)
            {
                OzLogger.Log(this.LogSource, LogLevel.ERROR, string.Format("LockFile({0}): {1}", ftpDirectory + "\"" + fileName, ex.Message));
            }
        }

        /// <summary>
        /// Removes the marker that LockFile made; callers must pass the same file name and
        /// extension.
        /// </summary>
        private void UnlockFile(string ftpDirectory, string fileName, string extension)
        {
            switch (ConfigOfImpl.FTPExtendedFileProtocol)
            {
                case OzFTPExtendedFileProtocol.FTP:
                case OzFTPExtendedFileProtocol.FTPS:
                    UnlockFileWithFtpOrFtps(ftpDirectory, fileName, extension);
                    break;
                case OzFTPExtendedFileProtocol.SFTP:
                    UnlockFileWithSftp(ftpDirectory, fileName, extension);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Issues DELE on the same name LockFileWithFtpOrFtps built, the file name plus "." plus
        /// the extension.
        /// </summary>
        private void UnlockFileWithFtpOrFtps(string ftpDirectory, string fileName, string extension)
        {
            string ftpFilePath = "ftp://" + (ConfigOfImpl.ServerAddress + ":" + ConfigOfImpl.Port + "/" + ftpDirectory + "/" + fileName + "." + extension).Replace("\\", "/");
            try
            {
                var requestFileUpload = (FtpWebRequest)WebRequest.Create(new Uri(ftpFilePath));
                requestFileUpload.Credentials = new NetworkCredential(ConfigOfImpl.Username, ConfigOfImpl.Password);
                requestFileUpload.Method = "DELE";
                requestFileUpload.UseBinary = false;

                if (ConfigOfImpl.FTPExtendedFileProtocol == OzFTPExtendedFileProtocol.FTPS)
                {
                    requestFileUpload.EnableSsl = true;
                    if (ConfigOfImpl.UseCertificate)
                    {
                        var cert = GetCertificate();
                        requestFileUpload.ClientCertificates = new X509CertificateCollection(new X509Certificate[] { cert });
                    }
                }

                using (var response = (FtpWebResponse)OzWebRequestExecutor.Instance.ExecuteRequest(requestFileUpload))
                using (var reader = new StreamReader(response.GetResponseStream(), GetFileEncoding()))
                {
                    string fileContent = reader.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                OzLogger.Log(this.LogSource, LogLevel.ERROR, string.Format("UnlockFile({0}): {1}", ftpFilePath, ex.Message));
            }
        }
        /// <summary>
        /// Derives the lock name exactly as LockFileWithSftp does, so "a.sms" with "sending"
        /// deletes "a.sending".
        /// </summary>
        private void UnlockFileWithSftp(string ftpDirectory, string fileName, string extension)
        {
            try
            {
                fileName = fileName.Substring(0, fileName.LastIndexOf('.') + 1);
                fileName += extension;
                var path = Path.Combine(ftpDirectory, fileName);
                _sftpClient.Delete(path);
            }
            catch (Exception ex)
            {
                OzLogger.Log(this.LogSource, LogLevel.ERROR, string.Format("LockFile({0}): {1}", ftpDirectory + "\"" + fileName, ex.Message));
            }
        }

        /// <summary>
        /// Removes a remote file; failures are only logged, so callers cannot tell whether it is
        /// gone.
        /// </summary>
        private void Delete(string ftpDirectory, string fileName)
        {
            switch (ConfigOfImpl.FTPExtendedFileProtocol)
            {
                case OzFTPExtendedFileProtocol.FTP:
                case OzFTPExtendedFileProtocol.FTPS:
                    DeleteWithFtpOrFtps(ftpDirectory, fileName);
                    break;
                case OzFTPExtendedFileProtocol.SFTP:
                    DeleteWithSftp(ftpDirectory, fileName);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// DELE needs no body; the empty using block only makes sure the response is disposed.
        /// </summary>
        private void DeleteWithFtpOrFtps(string ftpDirectory, string fileName)
        {
            string ftpFilePath = "ftp://" + (ConfigOfImpl.ServerAddress + ":" + ConfigOfImpl.Port + "/" + ftpDirectory + "/" + fileName).Replace("\\", "/");
            try
            {
                var requestFileDelete = (FtpWebRequest)WebRequest.Create(new Uri(ftpFilePath));
                requestFileDelete.Credentials = new NetworkCredential(ConfigOfImpl.Username, ConfigOfImpl.Password);
                requestFileDelete.Method = "DELE";
                requestFileDelete.KeepAlive = false;
                requestFileDelete.UseBinary = false;

                if (ConfigOfImpl.FTPExtendedFileProtocol == OzFTPExtendedFileProtocol.FTPS)
                {
                    requestFileDelete.EnableSsl = true;
                    if (ConfigOfImpl.UseCertificate)
                    {
                        var cert = GetCertificate();
                        requestFileDelete.ClientCertificates = new X509CertificateCollection(new X509Certificate[] { cert });
                    }
                }

                using (var response = (FtpWebResponse)OzWebRequestExecutor.Instance.ExecuteRequest(requestFileDelete))
                {
                }
            }
            catch (Exception ex)
            {
                OzLogger.Log(this.LogSource, LogLevel.ERROR, string.Format("Delete({0}): {1}", ftpFilePath, ex.Message));
            }
        }

        /// <summary>
        /// Uses DeleteFile, which is meant for files; the unlock path uses the client's general
        /// Delete.
        /// </summary>
        private void DeleteWithSftp(string ftpDirectory, string fileName)
        {
            try
            {
                var path = Path.Combine(ftpDirectory, fileName);
                _sftpClient.DeleteFile(path);
            }
            catch (Exception ex)
            {
                OzLogger.Log(this.LogSource, LogLevel.ERROR, string.Format("Delete({0}): {1}", ftpDirectory, ex.Message));
            }
        }

        /// <summary>
        /// A missing file is not an error, since the existence check skips it; other failures such
        /// as a locked file are logged and skipped.
        /// </summary>
        private void DeleteFromLocalStorage(string localPath, string fileName)
        {
            string path = Path.Combine(localPath, fileName);

            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch (Exception ex)
            {
                OzLogger.Log(this.LogSource, LogLevel.ERROR, string.Format("DeleteFromLocalStorage({0}): {1}", path, ex.Message));
            }
        }

        /// <summary>
        /// -1 stands for an unknown size: an unknown protocol, a missing file or any error.
        /// SynchronizeInbox then skips the size comparison.
        /// </summary>
        private long GetFileSize(string ftpDirectory, string fileName)
        {
            switch (ConfigOfImpl.FTPExtendedFileProtocol)
            {
                case OzFTPExtendedFileProtocol.FTP:
                case OzFTPExtendedFileProtocol.FTPS:
                    return GetFileSizeWithFtpOrFtps(ftpDirectory, fileName);
                case OzFTPExtendedFileProtocol.SFTP:
                    return GetFileSizeWithSftp(ftpDirectory, fileName);
                default:
                    break;
            }

            return -1;
            
        }

        /// <summary>
        /// SIZE asks the server for the file length, and FtpWebResponse exposes it as
        /// ContentLength. Any failure, such as a file that is not on the server, yields -1.
        /// </summary>
        private long GetFileSizeWithFtpOrFtps(string ftpDirectory, string fileName)
        {
            string ftpFilePath = "ftp://" + (ConfigOfImpl.ServerAddress + ":" + ConfigOfImpl.Port + "/" + ftpDirectory + "/" + fileName).Replace("\\", "/");

            try
            {
                var requestFileDelete = (FtpWebRequest)WebRequest.Create(new Uri(ftpFilePath));
                requestFileDelete.Credentials = new NetworkCredential(ConfigOfImpl.Username, ConfigOfImpl.Password);
                requestFileDelete.Method = "SIZE";
                requestFileDelete.KeepAlive = false;
                requestFileDelete.UseBinary = false;

                if (ConfigOfImpl.FTPExtendedFileProtocol == OzFTPExtendedFileProtocol.FTPS)
                {
                    requestFileDelete.EnableSsl = true;
                    if (ConfigOfImpl.UseCertificate)
                    {
                        var cert = GetCertificate();
                        requestFileDelete.ClientCertificates = new X509CertificateCollection(new X509Certificate[] { cert });
                    }
                }

                using (var response = (FtpWebResponse)OzWebRequestExecutor.Instance.ExecuteRequest(requestFileDelete))
                {
                    return response.ContentLength;
                }
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// Reads the size from the file's SFTP attributes; any failure, including an unconnected
        /// client, yields -1.
        /// </summary>
        private long GetFileSizeWithSftp(string ftpDirectory, string fileName)
        {
            try
            {
                var path = Path.Combine(ftpDirectory, fileName);
                return _sftpClient.GetAttributes(path).Size;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// The constructor only stores the address, port and credentials; no network connection is
        /// made until Synchronize calls Connect.
        /// </summary>
        private void ConfigureSftpClient()
        {
            try
            {
                _sftpClient = new SftpClient(ConfigOfImpl.ServerAddress, ConfigOfImpl.Port, ConfigOfImpl.Username, ConfigOfImpl.Password);
            }
            catch (Exception ex)
            {
                OzLogger.Log(this.LogSource, LogLevel.ERROR, "SFTPConfigure: " + ex.Message);
            }
        }
        #endregion

        /// <summary>
        /// Help and system-message handlers get the first chance at the message. Anything they do
        /// not consume is written into the local inbox. The message is Ignored only when writing
        /// the file fails.
        /// </summary>
        public override OzProcResult In(OzMessageDeliveryTask task)
        {
            var textMsg = task.Message.Text;
            if (OzMH_Help.In(this, textMsg, task.Message) == OzProcResult.Processed)
                return OzProcResult.Processed;

            if (OzMH_SystemMessages.In(this, textMsg, task.Message) == OzProcResult.Processed)
                return OzProcResult.Processed;

            if (ProcessSendResult(task, ConfigOfImpl.LocalStoragePathInbox, true))
                return OzProcResult.Processed;

            return OzProcResult.Ignored;
        }

        /// <summary>
        /// Chooses the file writer by the configured format. Formats using FileMode.Create write
        /// one file per message, named from the message ID. List and Csv append, with "inbox.sml"
        /// and "inbox.csv" passed as default names. Xml, Kal and Xlsx have their own writers. A
        /// format not listed writes nothing but still returns true; any exception is logged and
        /// returns false.
        /// </summary>
        bool ProcessSendResult(OzMessageDeliveryTask task, string dir, bool incoming)
        {
            var fileEnc = GetFileEncoding();
            try
            {
                switch (this.ConfigOfImpl.FileFormat)
                {
                    case OzTextFile_ExportFormat.NewLineSeparated:
                    case OzTextFile_ExportFormat.Text:
                        ProcessSendResult_File(task, dir, incoming, fileEnc, FileMode.Create, determineFileNameSimple, CyneTraStrings.ToFileName(task.Message.ID), writeFile_Simple);
                        break;
                    case OzTextFile_ExportFormat.SML:
                        ProcessSendResult_File(task, dir, incoming, fileEnc, FileMode.Create, determineFileNameSimple, CyneTraStrings.ToFileName(task.Message.ID), writeFile_Simple);
                        break;
                    case OzTextFile_ExportFormat.List:
                        ProcessSendResult_File(task, dir, incoming, fileEnc, FileMode.Append, determineFileNameBasedOnTag, "inbox.sml", writeFile_List);
                        break;
                    case OzTextFile_ExportFormat.Csv:
                        ProcessSendResult_File(task, dir, incoming, fileEnc, FileMode.Append, determineFileNameBasedOnTag, "inbox.csv", writeFile_CSV);
                        break;
                    case OzTextFile_ExportFormat.Xml:
                        writeFile_XML(dir, task.Message, incoming);
                        break;
                    case OzTextFile_ExportFormat.Sap:
                        ProcessSendResult_File(task, dir, incoming, fileEnc, FileMode.Create, determineFileNameBasedOnTag, CyneTraStrings.ToFileName(task.Message.ID) + ".sap", writeFile_Sap);
                        break;
                    case OzTextFile_ExportFormat.Atf:
                        ProcessSendResult_File(task, dir, incoming, fileEnc, FileMode.Create, determineFileNameBasedOnTag, CyneTraStrings.ToFileName(task.Message.ID) + ".atf", writeFile_Atf);
                        break;
                    case OzTextFile_ExportFormat.Kal:
                        writeFile_Kal(dir, task.Message, incoming);
                        break;
                    case OzTextFile_ExportFormat.JSON_SIMPLE:
                        ProcessSendResult_File(task, dir, incoming, fileEnc, FileMode.Create, determineFileNameSimple, CyneTraStrings.ToFileName(task.Message.ID), writeFile_Simple);
                        break;
                    case OzTextFile_ExportFormat.Xlsx:
                        WriteFile_XLSX(dir, task.Message, incoming);
                        break;
                }
            }
            catch (Exception ex)
            {
                OzLogger.Log(this.LogSource, LogLevel.ERROR, "Could not process incoming message '" + task.Message.ToString() + "'. " + ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Hands each file in the local outbox to sendFile with the configured format and encoding.
        /// The catch is outside the loop, so an exception for one file stops the rest of this poll.
        /// </summary>
        protected override void PollSend()
        {
            try
            {
                var fileEnc = GetFileEncoding();
                var format = this.ConfigOfImpl.FileFormat;
                DirectoryInfo di = new DirectoryInfo(this.ConfigOfImpl.LocalStoragePathOutbox);
                FileInfo[] fileInfos = di.GetFiles();

                foreach (FileInfo fileInfo in fileInfos)
                {
                    sendFile(fileInfo, format, fileEnc);
                }
            }
            catch (Exception e)
            {
                OzLogger.Log(this.LogSource, LogLevel.ERROR, "Could not process outbox directory '" + this.ConfigOfImpl.LocalStoragePathOutbox + "'. " + e.Message);
            }
        }

        /// <summary>
        /// The encoding name is the display name of the configured enum value. "Default" maps to
        /// the system default, and a name GetEncoding does not know also falls back to the default.
        /// </summary>
        private System.Text.Encoding GetFileEncoding()
        {
            string fileEncodingName = OzA_NiceTypeName.Get(ConfigOfImpl.FTPFileEncoding);
            try
            {
                if (fileEncodingName == "Default")
                {
                    return System.Text.Encoding.Default;
                }
                return System.Text.Encoding.GetEncoding(fileEncodingName);
            }
            catch
            {
                return System.Text.Encoding.Default;
            }
        }
        #region Certificate
        /// <summary>
        /// Registered process-wide in PerformInitLoadedOrCreated3; accepts a server certificate
        /// only when SSL reports no policy errors.
        /// </summary>
        private bool CertificateValidation(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors error)
        {
            return error == SslPolicyErrors.None;
        }

        /// <summary>
        /// Uses only the first attached certificate path. With a password it first loads with the
        /// password, and if that throws it tries once more without one. Without a password a failed
        /// load returns null and nothing is logged. An empty or missing attachment list also
        /// returns null.
        /// </summary>
        private X509Certificate2 GetCertificate()
        {
            bool withPass = false;
            OzAttachmentList lstCertificate = ConfigOfImpl.CertificateFilePath;
            if (lstCertificate == null || lstCertificate.Count == 0)
            {
                return null;
            }
            string certPath = lstCertificate[0];
            try
            {
                if (!string.IsNullOrWhiteSpace(ConfigOfImpl.PasswordCertificate))
                {
                    if (ConfigOfImpl.PasswordCertificate.Length > 0)
                    {
                        withPass = true;
                        return new X509Certificate2(certPath, ConfigOfImpl.PasswordCertificate);
                    }
                }
                return new X509Certificate2(certPath);
            }
            catch
            {
                try
                {
                    if (withPass)
                        return new X509Certificate2(certPath);
                    else
                        return null;
                }
                catch (Exception ex)
                {
                    OzLogger.Log(this.LogSource, LogLevel.ERROR, "Certificate could not loaded: " + ex.Message);
                    return null;
                }
            }
        }

        #endregion

        #region Synchronization

        /// <summary>
        /// Stopping the timer for the whole pass means the next tick comes a full interval after
        /// this pass ends. The steps run in a fixed order: connect the SFTP client, inbox, outbox,
        /// then sent, failed and delivered, then disconnect. An exception escaping any step skips
        /// the steps after it, including the SFTP disconnect, but the flag is still cleared and the
        /// timer restarted.
        /// </summary>
        private void Synchronize()
        {
            if (_isSync)
                return;

            _isSync = true;
            _timer.Stop();

            try
            {
                if (ConfigOfImpl != null && ConfigOfImpl.FTPExtendedFileProtocol == OzFTPExtendedFileProtocol.SFTP && _sftpClient != null)
                {
                    _sftpClient.Connect();
                }

                //Inbox
                SynchronizeInbox();

                //Outbox
                SynchronizeOutbox();

                //Sent, Failed, Delivered
                SynchronizeSentFailedDelivered();

                if (ConfigOfImpl != null && ConfigOfImpl.FTPExtendedFileProtocol == OzFTPExtendedFileProtocol.SFTP && _sftpClient != null)
                {
                    _sftpClient.Disconnect();
                }
            }
            catch (Exception ex)
            {
                OzLogger.Log(this.LogSource, LogLevel.ERROR, "Synchronize: " + ex.Message);
            }

            _isSync = false;
            _timer.Start();
        }

        /// <summary>
        /// The local inbox is the master copy. Only files with a supported extension count. A file
        /// is uploaded if the server lacks it, or replaced if both sizes are known and differ.
        /// Every server file that has no matching local file is then deleted. For example, local
        /// a.sms at 120 bytes against server a.sms at 100 bytes is deleted and uploaded again, and
        /// a server-only b.sms is removed.
        /// </summary>
        private void SynchronizeInbox()
        {
            var serverFiles = new List<string>(GetFileList(ConfigOfImpl.FTPStoragePathInbox));
            var localFiles = new List<FileInfo>(new DirectoryInfo(ConfigOfImpl.LocalStoragePathInbox).EnumerateFiles());
            localFiles.RemoveAll(item => !_supportedFileFormats.Contains(item.Extension.ToLowerInvariant()));
            foreach (var localFile in localFiles)
            {
                var needsUpload = false;
                var localFileLength = localFile.Length;
                var serverFileLength = GetFileSize(ConfigOfImpl.FTPStoragePathInbox, localFile.Name);
                // A -1 size means the size could not be read, so no replacement is forced and only
                // the name check below decides.
                if (serverFileLength != -1 && localFileLength != serverFileLength)
                {
                    needsUpload = true;
                }
                if (serverFiles.Contains(localFile.Name) == false || needsUpload)
                {
                    try
                    {
                        using (var inputStream = localFile.OpenRead())
                        {
                            var length = (int)inputStream.Length;
                            byte[] bytes = new byte[length];
                            var bytesRead = inputStream.Read(bytes, 0, length);

                            var fileName = localFile.Name;
                            var fileContent = GetFileEncoding().GetString(bytes);
                            if (needsUpload)
                            {
                                // The old copy is removed before the new upload when the sizes
                                // differ.
                                Delete(ConfigOfImpl.FTPStoragePathInbox, fileName);
                            }
                            Upload(ConfigOfImpl.FTPStoragePathInbox, fileName, fileContent);
                            // Taken off the server list so the cleanup loop below does not delete
                            // the file that was just uploaded.
                            serverFiles.Remove(localFile.Name);
                        }
                    }
                    catch (Exception ex)
                    {
                        OzLogger.Log(this.LogSource, LogLevel.ERROR, "SynchronizeInboxDirectory(" + localFile + "): " + ex.Message);
                    }
                }
                else
                {
                    serverFiles.Remove(localFile.Name);
                }
            }
            // Whatever is left exists only on the server and is deleted there, so the server inbox
            // ends up matching the filtered local inbox.
            if (serverFiles.Count > 0)
            {
                foreach (var file in serverFiles)
                {
                    Delete(ConfigOfImpl.FTPStoragePathInbox, file);
                }
            }
        }

        /// <summary>
        /// A file is processed unless it has exactly one dot and an unsupported extension. For
        /// example, "a.sms" splits into ["a","sms"] and ".sms" is supported, so it is processed.
        /// "a.txt" is skipped. "a" has one part and "a.b.txt" has three, so both are processed.
        /// </summary>
        private void SynchronizeOutbox()
        {
            var files = GetFileList(ConfigOfImpl.FTPStoragePathOutbox);
            foreach (var file in files)
            {
                var parts = file.Split('.');
                if (parts.Length != 2 || _supportedFileFormats.Contains("." + parts[1].ToLowerInvariant()) == true)
                {
                    ProcessFile(ConfigOfImpl.FTPStoragePathOutbox, file);
                }
            }
        }

        /// <summary>
        /// Here the server is the master copy: the three folder arrays pair up by index. A server
        /// file missing locally is downloaded, and a local file missing on the server is deleted
        /// locally. Local names go into a dictionary keyed by name, so each is matched at most
        /// once.
        /// </summary>
        private void SynchronizeSentFailedDelivered()
        {
            string[] ftpPaths = new string[] {
                ConfigOfImpl.FTPStoragePathSent,
                ConfigOfImpl.FTPStoragePathFailed,
                ConfigOfImpl.FTPStoragePathDelivered
            };
            string[] localPaths = new string[] {
                ConfigOfImpl.LocalStoragePathSent,
                ConfigOfImpl.LocalStoragePathFailed,
                ConfigOfImpl.LocalStoragePathDelivered
            };
            for (int i = 0; i < ftpPaths.Length; ++i)
            {
                var serverFiles = new List<string>(GetFileList(ftpPaths[i]));
                var localFiles = new Dictionary<string, FileInfo>();
                foreach (var localFile in new DirectoryInfo(localPaths[i]).EnumerateFiles())
                {
                    localFiles.Add(localFile.Name, localFile);
                }
                foreach (var file in serverFiles)
                {
                    if (localFiles.ContainsKey(file) == false)
                    {
                        // Server names are checked before use as local paths, so a name like
                        // "..\x" that resolves outside the local folder is logged and skipped.
                        if (!IsInsideFolder(localPaths[i], file))
                        {
                            OzLogger.Log(this.LogSource, LogLevel.ERROR, "SynchronizeSentFailedDelivered(" + file + "): invalid file name.");
                            continue;
                        }
                        var content = Download(ftpPaths[i], file);
                        // A failed download writes no local file, so the next pass tries again.
                        if (content == null)
                        {
                            continue;
                        }
                        try
                        {
                            // File.Create overwrites any existing file.
                            using (var fs = File.Create(Path.Combine(localPaths[i], file)))
                            {
                                byte[] bytes = GetFileEncoding().GetBytes(content);
                                fs.Write(bytes, 0, bytes.Length);
                            }
                        }
                        catch (Exception ex)
                        {
                            OzLogger.Log(this.LogSource, LogLevel.ERROR, "SynchronizeSentFailedDelivered(" + file + "): " + ex.Message);
                        }
                    }
                    else
                    {
                        // Matched names are removed so that only local-only files are left for the
                        // deletion loop below.
                        localFiles.Remove(file);
                    }
                }
                // Any local file still listed has no server counterpart and is deleted, including
                // files written into these folders by the status callbacks.
                if (localFiles.Count > 0)
                {
                    foreach (var file in localFiles)
                    {
                        DeleteFromLocalStorage(localPaths[i], file.Key);
                    }
                }
            }
        }
        #endregion

        #region Timer

        /// <summary>
        /// The configured interval is in seconds and Timer.Interval is in milliseconds, so 60
        /// becomes 60000. An interval of zero or less leaves the timer stopped and only logs. After
        /// a start, one pass runs at once through Timer_OnElapsed on the calling thread, so
        /// PerformConnect and ConfigUpdated wait for it.
        /// </summary>
        private void ScheduleFtpReader()
        {
            try
            {
                if (_timer != null && _timer.Enabled)
                {
                    _timer.Stop();
                }

                int interval = ConfigOfImpl.CheckOutgoingDirectoryEvery;
                if (_timer != null && interval > 0)
                {
                    _timer.Interval = interval * 1000;
                    _timer.Start();

                    if (_timer.Enabled)
                    {
                        OzLogger.Log(this.LogSource, LogLevel.Information, "FTP download period: " + interval + " sec.");
                        OzLogger.Log(this.LogSource, LogLevel.Information, "FTP Address: " + ConfigOfImpl.ServerAddress + ":" + ConfigOfImpl.Port);
                        OzLogger.Log(this.LogSource, LogLevel.Information, "FTP Username: " + ConfigOfImpl.Username);
                        Timer_OnElapsed(_timer, null);
                    }
                    else
                    {
                        OzLogger.Log(this.LogSource, LogLevel.ERROR, "Timer error.");
                    }
                }
                else
                {
                    OzLogger.Log(this.LogSource, LogLevel.Information, "Download period is empty.");
                }
            }
            catch (Exception ex)
            {
                OzLogger.Log(this.LogSource, LogLevel.ERROR, " ScheduleFTPReader: " + ex.Message);
            }
        }

        private static bool IsInsideFolder(string folder, string fileName)
        {
            try
            {
                // The trailing separator is added so that a sibling like "out2" cannot pass the
                // prefix test for "out". An empty folder means the current directory.
                var baseDir = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                var fullPath = Path.GetFullPath(Path.Combine(baseDir, fileName));
                // For example, folder "C:\data\out" with "a.sms" gives "C:\data\out\a.sms", which
                // is inside. "..\x" resolves to "C:\data\x" and an absolute name replaces the
                // base, so both fail. An empty name resolves to the base itself and fails the
                // length test. Invalid path characters throw and return false.
                return fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase) && fullPath.Length > baseDir.Length;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Moves one server outbox file into the local outbox. It places a "sending" lock,
        /// downloads, deletes the server copy, uploads it to the server sent folder and removes the
        /// lock. Only then does it write the content locally. A failed download only removes the
        /// lock, so the file is tried again on the next pass.
        /// </summary>
        private void ProcessFile(string ftpDirectory, string fileName)
        {
            if (!IsInsideFolder(ConfigOfImpl.LocalStoragePathOutbox, fileName))
            {
                OzLogger.Log(this.LogSource, LogLevel.ERROR, "ProcessFile(" + fileName + "): invalid file name.");
                return;
            }

            LockFile(ftpDirectory, fileName, "sending");

            var fileContent = Download(ftpDirectory, fileName);
            if (fileContent == null)
            {
                // A failed download leaves the file in the outbox for the next pass.
                UnlockFile(ftpDirectory, fileName, "sending");
                return;
            }
            // The server outbox copy is deleted before the sent copy is uploaded. From here on the
            // downloaded text in memory is the only source for both the sent upload and the local
            // file.
            Delete(ConfigOfImpl.FTPStoragePathOutbox, fileName);
            Upload(ConfigOfImpl.FTPStoragePathSent, fileName, fileContent);

            UnlockFile(ftpDirectory, fileName, "sending");

            string fullFilePath = Path.Combine(ConfigOfImpl.LocalStoragePathOutbox, fileName);
            // The lock path is written before the message file and deleted after it, marking the
            // message file as incomplete while it is being written.
            string lockFile = CyneTraStrings.Append(fullFilePath, ".lock");
            ZenbeNex.WriteFile(lockFile, ".");
            ZenbeNex.WriteFile(fullFilePath, fileContent);
            ZenbeNex.DeleteFile(lockFile);
        }

        /// <summary>
        /// Elapsed events run on a thread-pool thread. The direct call from ScheduleFtpReader
        /// passes _timer as sender, so it passes the same check. Calls with another sender, or
        /// after the timer is stopped, do nothing. If an exception escapes, the timer is restarted
        /// when it was left stopped, so syncing keeps going.
        /// </summary>
        private void Timer_OnElapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                if (sender == _timer && _timer.Enabled)
                {
                    Synchronize();
                }
            }
            catch (Exception ex)
            {
                OzLogger.Log(this.LogSource, LogLevel.ERROR, " TimerTick: " + ex.Message);
                if (_timer.Enabled == false)
                {
                    _timer.Start();
                }
            }
        }
        #endregion

    }
}
