/*
 * Keeps a persistent queue of download items and fetches them one at a time. Adding an item gives
 * it the next position and starts the queue unless a download is already running. Each run picks
 * the item with the most remaining tries and the lowest position. It then fetches the item as a
 * file with progress monitoring, as a GET or as a POST. Success removes the item and hands the
 * data to the item for parsing, while failure uses up a try and removes the item once none are
 * left; either outcome clears the in-progress flag and starts the next item, and a one-minute
 * heartbeat cancels a file transfer that reports no progress.
 */
using Ozeki.Base;

using Ozeki.Common;

using Ozeki.Db;

using Ozeki.LockedSQL.Shared;

using System;

using System.Collections.Concurrent;

using System.Collections.Generic;


using System.IO;

using System.Linq;





namespace Ozeki
{
    /// <summary>
    /// Button labelled Restart that cancels the current transfer and then resumes the queue before
    /// the base click handling runs.
    /// </summary>
    public class OzGPC_DownloadRestart : OzGPC_Button
    {
        public OzGPC_DownloadRestart()
            : base("Restart")
        {
        }

        public override OzEventPropagation CallOnClick(OzAjaxUpdateArgs e)
        {
            restartDownload();
            return base.CallOnClick(e);
        }

        /// <summary>
        /// Cancel comes first so the running client is stopped; Resume then clears the in-progress
        /// flag whatever state the cancelled transfer is in and picks the next queued item.
        /// </summary>
        private void restartDownload()
        {
            OzDownloadManager.Instance.CancelCurrentDownloadInProgress();
            OzDownloadManager.Instance.Resume();
        }
    }

    /// <summary>
    /// Can download additional app store resources.
    /// </summary>
    public class OzDownloadManager : OzItemManager<OzDownloadItem>, IOzDownloadProvider
    {
        /// <summary>
        /// Header name sent with every request made here; its value is the master version formatted
        /// with three components.
        /// </summary>
        public const string REQUEST_HEADER_OZEKI_INSTALLER = "Ozeki-Installer";

        /// <summary>
        /// Heartbeat entry of the stall monitor; null while unscheduled, which lets startMonitoring
        /// and stopMonitoring be called repeatedly without scheduling twice.
        /// </summary>
        private OzHeartBeatEntry hbeMon;
        /// <summary>
        /// Set by progress, completion and failure events and cleared by each heartbeat check; a
        /// check that finds it still false cancels the transfer.
        /// </summary>
        private bool changeHappened = false;
        

        private static readonly object _sync = new object();
        private static OzDownloadManager _instance;
        private OzLogSource[] _combinedLogSource;

        /// <summary>
        /// True while an item is being fetched; read without the lock for a quick exit, then
        /// re-checked inside _downloadLock.
        /// </summary>
        private bool _downloadInProgress;
        private object _downloadLock;
        /// <summary>
        /// The item being fetched; the completion, failure and progress handlers act on this field,
        /// not on a parameter.
        /// </summary>
        private OzDownloadItem _downloadItem;
        private DateTime startedTimeStamp;
        private DateTime progressTimeStamp;

        public event EventHandler<OzEventArgs<OzDownloadItem>> OnDownloadStarted;
        public void CallOnDownloadStarted(OzDownloadItem downloadItem)
        {
            OnDownloadStarted.Raise(this, new OzEventArgs<OzDownloadItem>(downloadItem));
        }
        public event EventHandler<OzEventArgs<OzDownloadItem>> OnDownloadComplete;
        public void CallOnDownloaded(OzDownloadItem downloadItem)
        {
            OnDownloadComplete.Raise(this, new OzEventArgs<OzDownloadItem>(downloadItem));
        }
        public event EventHandler<OzEventArgs<OzDownloadItem, string>> OnDownloadFailed;
        public void CallOnDownloadFailed(OzDownloadItem part, string errorMessage)
        {
            // Logged before the event is raised, so the failure is recorded even if a handler
            // throws.
            OzLogger.Log(_combinedLogSource, LogLevel.Error, "Download failed (" + errorMessage + "): " + part.Url);
            OnDownloadFailed.Raise(this, new OzEventArgs<OzDownloadItem, string>(part, errorMessage));
        }

        void startMonitoring()
        {
            if (hbeMon != null)
                return;
            hbeMon = OzFeatureBackground.Instance.BackgroundThreadDisk.Schedule("OzDownloadManager/Monitoring", checkProgress, TimeSpan.FromMinutes(1), false);
        }
        void stopMonitoring()
        {
            if (hbeMon == null)
                return;
            OzFeatureBackground.Instance.BackgroundThreadDisk.Unschedule(hbeMon);
            hbeMon = null;
        }
        void touchProgress()
        {
            changeHappened = true;
        }
        /// <summary>
        /// Runs once a minute while monitoring: if no progress, completion or failure event arrived
        /// since the previous run, the transfer is treated as hung and cancelled; the flag is then
        /// reset so each minute is judged on its own.
        /// </summary>
        void checkProgress()
        {
            bool hanging = changeHappened == false;
            if (hanging)
            {
                OzLogger.Log(_combinedLogSource, LogLevel.Info, "No progress for a period of 1 minute. Canceling download.");
                CancelCurrentDownloadInProgress();
            }
            changeHappened = false;
        }
        /// <summary>
        /// A null monitor subscribes nothing and starts no heartbeat.
        /// </summary>
        void subscribeForProgressEvents(OzProgressMonitorWithTimeout progressMonitor)
        {
            if (progressMonitor == null)
                return;
            startMonitoring();
            progressMonitor.OnFailed += ProgressMonitor_OnFailed;
            progressMonitor.OnCompleted += ProgressMonitor_OnCompleted;
            progressMonitor.OnProgressUpdate += ProgressMonitor_OnProgressUpdate;
        }
        /// <summary>
        /// Monitoring is stopped here so no heartbeat check fires after the transfer has returned.
        /// </summary>
        void unsubscribeFromProgressEvents(OzProgressMonitorWithTimeout progressMonitor)
        {
            progressMonitor.OnFailed -= ProgressMonitor_OnFailed;
            progressMonitor.OnCompleted -= ProgressMonitor_OnCompleted;
            progressMonitor.OnProgressUpdate -= ProgressMonitor_OnProgressUpdate;
            stopMonitoring();
        }
        void ProgressMonitor_OnProgressUpdate(object sender, OzPorgressArgs e)
        {
            changeHappened = true;
            _downloadItem.CallOnPercentChanged(e.Percent);
        }
        void ProgressMonitor_OnCompleted(object sender, OzPorgressArgs e)
        {
            changeHappened = true;
            _downloadItem.CallOnPercentChanged(e.Percent);
        }
        /// <summary>
        /// A failure only counts as activity so the heartbeat does not cancel; the failure itself
        /// is handled through the HttpGetBytes result in downloadFile.
        /// </summary>
        void ProgressMonitor_OnFailed(object sender, OzPorgressArgs e)
        {
            changeHappened = true;
        }

        /// <summary>
        /// Reaches the running client through the item's DownloadParams, which downloadFile sets
        /// only for the length of its transfer, so GET and POST transfers and an idle queue return
        /// early. Any exception while cancelling is swallowed, and monitoring is stopped in every
        /// case.
        /// </summary>
        public void CancelCurrentDownloadInProgress()
        {
            try
            {
                if (_downloadItem == null)
                    return;
                if (_downloadItem.DownloadParams == null)
                    return;
                var httpDownloadParams = _downloadItem.DownloadParams;
                if (httpDownloadParams == null)
                    return;
                OzLogger.Log(_combinedLogSource, LogLevel.Debug, "Download cancel request.");
                // The client is cancelled and its Semafor is set; timeoutAction does the same two
                // steps when the progress monitor reports a timeout.
                httpDownloadParams.Client.CancelAsync();
                httpDownloadParams.Client.Semafor.Set();
                OzLogger.Log(_combinedLogSource, LogLevel.Debug, "Download cancelled.");
            }
            catch (Exception)
            {
            }
            stopMonitoring();
        }

        /// <summary>
        /// Timeout callback given to the progress monitor in downloadFile; the state object is
        /// expected to be the transfer's OzHttpDownloadParams, and errors while cancelling are
        /// swallowed.
        /// </summary>
        private void timeoutAction(Object stateObject)
        {
            OzHttpDownloadParams httpDownloadParams = stateObject as OzHttpDownloadParams;
            if (httpDownloadParams.Client != null)
            {
                try
                {
                    OzLogger.Log(_combinedLogSource, LogLevel.Debug, "Progressmonitor reported timeout.");
                    httpDownloadParams.Client.CancelAsync();
                    httpDownloadParams.Client.Semafor.Set();
                    OzLogger.Log(_combinedLogSource, LogLevel.Debug, "Asynchrounous timeout cancelled.");
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Double-checked locking; the first access builds the manager, and its constructor starts
        /// the queue.
        /// </summary>
        public static OzDownloadManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzDownloadManager();
                        };
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Logging is set up before Start because starting a download logs through
        /// _combinedLogSource.
        /// </summary>
        private OzDownloadManager() :
            base()
        {
            MakePersistent("AppData", "AppStore", "Download", "DownloadItem_");
            setupLogging();
            Start();
        }

        public void Start()
        {
            // The lock object must exist before the first start attempt, since locking on null
            // throws.
            _downloadLock = new object();

            StartDownloadIfNoDownloadIsInProgress();
        }
        public void Resume()
        {
            _downloadInProgress = false;
            StartDownloadIfNoDownloadIsInProgress();
        }

        /// <summary>
        /// Adds an item to the download queue.
        /// </summary>
        /// <param name="item">Item to download.</param>
        public void Download(OzDownloadItem item)
        {
            Add(item);
        }
        /// <summary>
        /// Rejects an item whose Url and PostData both match a queued item, returning false with
        /// the message in errorMessage. Otherwise the position is 1 for an empty queue or one above
        /// the highest existing position, e.g. positions 1, 2 and 5 give 6.
        /// </summary>
        public override bool MasterAdd(OzDownloadItem item, OzUpdateEventType eventMode, out string errorMessage)
        {
            var sameItem = Select().Where(di => di.Url == item.Url && di.PostData == item.PostData).First();
            if (sameItem != null)
            {
                errorMessage = "Download with the same URL and post data is already in progress. Download not registerd. " + item.Url;
                OzLogger.Log(_combinedLogSource, LogLevel.Info, errorMessage);
                return false;
            }
            if (this.Count == 0)
            {
                item.Position = 1;
            }
            else
            {
                int maxPosition = Select().Query().Select(x => x.Position).Max();
                item.Position = maxPosition + 1;
            }
            return base.MasterAdd(item, eventMode, out errorMessage);
        }

        /// <summary>
        /// Logs the item, may start its download and only then lets the base raise the added
        /// notification.
        /// </summary>
        protected override void CallOnItemAdded(OzDownloadItem item)
        {
            OzLogger.Log(_combinedLogSource, LogLevel.Info, $"Scheduled for download: {item.Url}");

            StartDownloadIfNoDownloadIsInProgress();

            base.CallOnItemAdded(item);
        }

        /// <summary>
        /// Returns false only when the item has post data, so the caller falls through to
        /// downloadPost; otherwise it performs the GET and returns true whether it succeeded or
        /// failed. Response headers are copied to the item in both cases.
        /// </summary>
        private bool downloadGet(OzDownloadItem _downloadItem)
        {
            if (!string.IsNullOrEmpty(_downloadItem.PostData))
                return false;
            OzLogger.Log(_combinedLogSource, LogLevel.Info, $"Download started (GET): {_downloadItem.Url}");
            var url = _downloadItem.Url;
            var params2 = new OzHttpDownloadParams();
            params2.Url = url;
            params2.RequestMethod = HTTPRequestMethod.GET;
            params2.Async = false;
            params2.RequestHeaders.Add(REQUEST_HEADER_OZEKI_INSTALLER, OzFeatureMyComputer.MasterVersion.ToString(3));
            var result = OzHttpClient.HttpDownload(params2);
            _downloadItem.ResponseHeaders = params2.ResponseHeaders;
            if (!result)
            {
                downloadFailed(params2.Error);
                return true;
            }
            else
            {
                downloadComplete(params2.ResponseString);
                return true;
            }
        }

        /// <summary>
        /// Reached only for items with non-empty post data, after downloadFile and downloadGet have
        /// both declined.
        /// </summary>
        private void downloadPost(OzDownloadItem _downloadItem)
        {
            OzLogger.Log(_combinedLogSource, LogLevel.Info, $"Download started (POST): {_downloadItem.Url}");
            var url = _downloadItem.Url;
            var params2 = new OzHttpDownloadParams();
            params2.Url = url;
            params2.RequestMethod = HTTPRequestMethod.POST;
            params2.PostData = _downloadItem.PostData;
            params2.Async = false;
            params2.RequestHeaders.Add(REQUEST_HEADER_OZEKI_INSTALLER, OzFeatureMyComputer.MasterVersion.ToString(3));
            var result = OzHttpClient.HttpDownload(params2);
            _downloadItem.ResponseHeaders = params2.ResponseHeaders;
            if (!result)
            {
                downloadFailed(params2.Error);
            }
            else
            {
                downloadComplete(params2.ResponseString);
            }
        }

        /// <summary>
        /// Each failure uses up one try. With Tries starting at 3, the first failure leaves 2 and
        /// logs Try 1/3, and the third leaves 0 and removes the item. Otherwise UpdateItem stores
        /// the lower count, so the item sorts behind items with more tries left. The failure event
        /// runs guarded, then the flag is cleared and the next item started.
        /// </summary>
        private void downloadFailed(string errorMessage)
        {
            _downloadItem.Tries--;
            OzLogger.Log(_combinedLogSource, LogLevel.Error, $"Could not download: {_downloadItem.Url}. Try {3 - _downloadItem.Tries}/{3}. {errorMessage}");
            if (_downloadItem.Tries <= 0)
            {
                OzLogger.Log(_combinedLogSource, LogLevel.Error, $"Download not possible. Removing item from download queue {_downloadItem.Url}.");
                this.Remove(_downloadItem);
            }
            else
            {
                UpdateItem(_downloadItem);
            }
            _downloadItem.DownloadInProgress = false;
            try
            {
                CallOnDownloadFailed(_downloadItem, errorMessage);
            }
            catch (Exception ex)
            {
                OzLogger.Log(_combinedLogSource, LogLevel.Error, $"Error while processing download failed event for {_downloadItem.Url}. {ex.Message}");
            }
            _downloadInProgress = false;
            StartDownloadIfNoDownloadIsInProgress();
        }

        /// <summary>
        /// The item leaves the queue before its data is handled, so a parse failure is not retried.
        /// An empty or whitespace-only body raises neither the completed nor the failed event.
        /// </summary>
        private void downloadComplete(string data)
        {
            OzLogger.Log(_combinedLogSource, LogLevel.Info, $"Download complete: {_downloadItem.Url}. {data.Length} bytes ({CyneTraStrings.ReadableFileSize(data.Length)}).");
            base.Remove(_downloadItem);
            _downloadItem.DownloadInProgress = false;
            try
            {
                if (!CyneTraStrings.IsNullOrEmptyOrWhitespace(data))
                {
                    _downloadItem.ResponseString = data;
                    string errorMessage;
                    if (_downloadItem.DownloadComplete(data, out errorMessage))
                    {
                        CallOnDownloaded(_downloadItem);
                    }
                    else
                    {
                        OzLogger.Log(_combinedLogSource, LogLevel.Error, $"Data parsing failed using data from {_downloadItem.Url}.");
                        CallOnDownloadFailed(_downloadItem, errorMessage);
                    }
                }
            }
            catch (Exception ex)
            {
                OzLogger.Log(_combinedLogSource, LogLevel.Error, $"Error while processing downloaded data from {_downloadItem.Url}." + ex.Message);
            }
            _downloadInProgress = false;
            StartDownloadIfNoDownloadIsInProgress();
        }

        /// <summary>
        /// Returns false only for items that are not file requests. Otherwise it attaches the
        /// params to the item so CancelCurrentDownloadInProgress can reach the client, watches
        /// progress for the length of the blocking HttpGetBytes call and detaches both afterwards.
        /// </summary>
        private bool downloadFile(OzDownloadItem _downloadItem)
        {
            if (!_downloadItem.IsFileRequest)
                return false;
            OzLogger.Log(_combinedLogSource, LogLevel.Info, $"Download started (File): {_downloadItem.Url}");
            var url = _downloadItem.Url;
            OzProgressMonitorWithTimeout progressMonitor = new OzProgressMonitorWithEventLogAndTimeout(_combinedLogSource, url, timeoutAction, 10);
            OzHttpDownloadParams httpDownloadParams = new OzHttpDownloadParams();
            httpDownloadParams.Url = url;
            httpDownloadParams.ProgressMonitor = progressMonitor;
            httpDownloadParams.Async = false;
            httpDownloadParams.RequestHeaders.Add(REQUEST_HEADER_OZEKI_INSTALLER, OzFeatureMyComputer.MasterVersion.ToString(3));
            _downloadItem.DownloadParams = httpDownloadParams;
            subscribeForProgressEvents(progressMonitor);
            bool httpResult = OzHttpClient.HttpGetBytes(httpDownloadParams);
            unsubscribeFromProgressEvents(progressMonitor);
            _downloadItem.DownloadParams = null;
            if (!httpResult)
            {
                downloadFailed(httpDownloadParams.Error);
                return true;
            }
            // A request that reports success but yields no bytes goes down the failure path, using
            // up a try.
            if (httpDownloadParams.ResponseBytes == null)
            {
                downloadFailed(httpDownloadParams.Error);
                OzLogger.Log(_combinedLogSource, LogLevel.Info, $"Download failed: {_downloadItem.Url}. {httpDownloadParams.Error}");
                return true;
            }
            downloadComplete(httpDownloadParams.ResponseBytes);
            return true;
        }

        /// <summary>
        /// Byte counterpart of the string completion: the item is removed before reporting,
        /// exceptions from reporting are logged, and the queue moves on.
        /// </summary>
        void downloadComplete(byte[] data)
        {
            OzLogger.Log(_combinedLogSource, LogLevel.Info, $"Download complete: {_downloadItem.Url}. {data.Length} bytes ({CyneTraStrings.ReadableFileSize(data.Length)}).");
            base.Remove(_downloadItem);
            _downloadItem.DownloadInProgress = false;
            try
            {
                reportDownloadResult(data);
            }
            catch (Exception ex)
            {
                OzLogger.Log(_combinedLogSource, LogLevel.Error, $"Error while processing downloaded data from {_downloadItem.Url}." + ex.Message);
            }
            _downloadInProgress = false;
            StartDownloadIfNoDownloadIsInProgress();
        }

        /// <summary>
        /// A zero-length result raises the failed event without parsing; since the item was already
        /// removed, it is not retried.
        /// </summary>
        private void reportDownloadResult(byte[] data)
        {
            if (data.Length == 0)
            {
                OzLogger.Log(_combinedLogSource, LogLevel.Error, $"Data download failed (0 bytes return) using data from {_downloadItem.Url}.");
                CallOnDownloadFailed(_downloadItem, "The returned data had 0 bytes. This could indicate a synchronization error on the appstore server.");
                return;
            }
            _downloadItem.ResponseBytes = data;
            string errorMessage;
            if (_downloadItem.DownloadComplete(data, out errorMessage))
            {
                CallOnDownloaded(_downloadItem);
            }
            else
            {
                OzLogger.Log(_combinedLogSource, LogLevel.Error, $"Data parsing failed using data from {_downloadItem.Url}.");
                CallOnDownloadFailed(_downloadItem, errorMessage);
            }
        }

        /// <summary>
        /// The manager's own log source is kept out of syslog and cached in memory; the combined
        /// array makes each message go to both this source and the installer's.
        /// </summary>
        void setupLogging()
        {
            M.LogSource = OzLogSource.Create("Downlad manager");
            OzSystemLogger.ExcludeFromSyslog(M.LogSource);
            OzLogConsumerMemCache.Create(M.LogSource);
            _combinedLogSource =
                new OzLogSource[] {
                    M.LogSource,
                    OzFeatureInstaller.Instance.LogSource };
        }

        /// <summary>
        /// Checked again under the lock so two callers cannot both start a download. Ordering
        /// example: A with 3 tries at position 4 comes before B with 2 tries at position 1. An
        /// empty queue clears the flag again.
        /// </summary>
        private void StartDownloadIfNoDownloadIsInProgress()
        {
            if (_downloadInProgress)
                return;
            lock (_downloadLock)
            {
                if (_downloadInProgress)
                    return;
                _downloadInProgress = true;
                _downloadItem = Select().OrderByDescending(x => x.Tries).ThenBy(x => x.Position).First();
                if (_downloadItem == null)
                {
                    _downloadInProgress = false;
                    return;
                }
                // Runs while _downloadLock is held; the completion and failure handlers clear the
                // flag and call this method again, which is how the queue advances.
                download();
            }
        }

        void download()
        {
            // The transfer runs through the network background thread's RunJobSync under this job
            // name.
            OzFeatureBackground.Instance.BackgroundThreadNetwork.RunJobSync("OzDownloadManager/Download", downloadInThread);
        }

        void downloadInThread()
        {
            // The started event is raised before the item is marked in progress.
            CallOnDownloadStarted(_downloadItem);
            var url = _downloadItem.Url;

            _downloadItem.DownloadInProgress = true;
            startedTimeStamp = DateTime.Now;
            progressTimeStamp = DateTime.Now;
            downloadAndWaitInThread();

        }

        /// <summary>
        /// Tries the file path, then GET, then POST, stopping at the first that handles the item;
        /// exceptions are only logged here.
        /// </summary>
        void downloadAndWaitInThread()
        {

            try
            {
                if (downloadFile(_downloadItem))
                    return;
                if (downloadGet(_downloadItem))
                    return;
                downloadPost(_downloadItem);
            }
            catch (Exception ex)
            {
                OzLogger.Log(_combinedLogSource, LogLevel.Error, "Error during download " + ex.Message);
            }
        }
    }
}
