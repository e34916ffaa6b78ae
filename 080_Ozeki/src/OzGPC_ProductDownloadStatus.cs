/*
 * Builds a status panel with a centred header, a status label and a progress bar that follows the
 * download of one part, identified by its name-plus-version. At construction it looks up a
 * matching item already known to the download manager and subscribes to its percent changes. It
 * then subscribes to the manager's added, started, completed and failed events. Every manager
 * event passes through isRequestedPart, which compares the item's NamePlusVersion caller data
 * without regard to case. Completion or failure detaches from the manager and the item and sets
 * the bar to 100 or 0. Dispose does the same detaching under a lock and then disposes the child
 * controls.
 */
using System;
using System.Linq;

namespace Ozeki
{
    /// <summary>
    ///   Displays the download status of a <see cref="OzProductSoftware"/> item.
    /// </summary>
    public class OzGPC_ProductDownloadStatus : OzGPC_List
    {
        private string _headerText;
        /// <summary>
        /// Key matched against each download item's NamePlusVersion caller data.
        /// </summary>
        private string _namePlusVersion;

        private OzGPC_Label _statusLbl;
        private OzGPC_Progress _downloadProgress;
        /// <summary>
        /// The item whose percent event is hooked. It is set at construction or when a matching
        /// item is added, and it is read again when unhooking.
        /// </summary>
        private OzDownloadItem _downloadItem;

        public OzGPC_ProductDownloadStatus(string namePlusVersion, string headerText)
        {
            _namePlusVersion = namePlusVersion;
            _headerText = headerText;

            // Created before the body so the same instances can be placed in it and later updated
            // by the change methods.
            _statusLbl = createStatusLbl();
            _downloadProgress = createProgressBar(100);

            AddClass("InstallBody");
            ItemDistance = "15px";

            Add(createHeader());
            Add(createBody(_statusLbl, _downloadProgress));

            // An item the manager already holds is hooked first; the manager events then cover
            // items added afterwards.
            initDownloadItem();

            wireUpEvents();
        }

        private OzGPC_Label createStatusLbl()
        {
            return new OzGPC_Label("Preparing for download...")
            {
                SocketLinkEnabled = true,
            };
        }

        private void initDownloadItem()
        {
            // Takes the first item in the manager's current list whose caller data matches this
            // part.
            var downloadItem = OzDownloadManager.Instance.Select().Where(
                downItem => isRequestedPart(downItem)).First();

            if (downloadItem == null)
            {
                return;
            }

            wireUpPercentChangedEvent(downloadItem);
        }

        private void changeStatusLabel(string text)
        {
            // Dispose may already have disposed or nulled the label, so the update is skipped in
            // that case.
            if (_statusLbl == null || _statusLbl.IsDisposed)
            {
                return;
            }

            _statusLbl.Text = text;
            _statusLbl.Refresh();
            _statusLbl.Socket.Refresh();
        }

        private void changeStatusLabelColor(OzColor color)
        {
            if (_statusLbl == null || _statusLbl.IsDisposed)
            {
                return;
            }

            _statusLbl.Color = color;

            // Colour is a style change, so CSSUpdate runs here, unlike the text-only update in
            // changeStatusLabel.
            _statusLbl.CSSUpdate();
            _statusLbl.Refresh();
            _statusLbl.Socket.Refresh();
        }

        private void setDownloadProgressValue(int value)
        {
            if (_downloadProgress == null || _downloadProgress.IsDisposed)
            {
                return;
            }

            _downloadProgress.Progress = value;

            _downloadProgress.Refresh();
            _downloadProgress.Socket.Refresh();
        }

        private OzGPC createHeader()
        {
            var container = new OzGPC_List()
            {
                CSS =
                {
                    Box =
                    {
                        Width = "100%"
                    },
                    Text =
                    {
                        TextAlign = TextAlign.Center
                    }
                }
            };

            container.CSSUpdate();

            container.Add(new OzGPC_Label(_headerText, true)
            {
                FontSize = 18
            });

            return container;
        }

        private OzGPC createBody(OzGPC statusLbl, OzGPC_Progress progress)
        {
            var body = new OzGPC_List()
            {
                ItemDistance = "5px",
                CSS =
                {
                    Box =
                    {
                        Width = "100%",
                        Height = "100%"
                    }
                }
            };

            body.CSSUpdate();

            body.Add(statusLbl);

            body.Add(progress);

            return body;
        }

        private OzGPC_Progress createProgressBar(int max)
        {
            // Max comes from the max parameter. The only caller passes 100, so a reported
            // percentage maps directly onto the bar.
            var progress = new OzGPC_Progress(100)
            {
                SocketLinkEnabled = true,
                Progress = 0,
                Max = max,
                ProgressBackgroundColor = "#d2dbfd",
                ProgressColor = "#1167bd",
                CSS =
                {
                    Box =
                    {
                        Width = "100%",
                        Height = "20px"
                    }
                }
            };

            progress.CSSUpdate();

            return progress;
        }

        public override void Dispose()
        {
            // Checked once without the lock for a quick exit and again inside it, so concurrent
            // Dispose calls unhook and dispose the children only once.
            if (IsDisposed)
            {
                return;
            }

            lock (SYNC)
            {
                if(IsDisposed)
                {
                    return;
                }

                // Events are detached before the children are disposed and nulled; a handler that
                // still runs then finds null controls and returns.
                wireDownEvents();

                wireDownPercentChangedEvent(_downloadItem);

                if (_statusLbl != null)
                {
                    _statusLbl.Dispose();
                    _statusLbl = null;
                }

                if (_downloadProgress != null)
                {
                    _downloadProgress.Dispose();
                    _downloadProgress = null;
                }

                base.Dispose();
            }
        }

        private void downloadItem_OnPercentChanged(object sender, int percentage)
        {
            // Values up to 10 move only the bar and keep the previous status text. For example, 8
            // updates just the bar, while 42 also shows "Downloading in progress: 42%".
            if (percentage > 10)
            {
                changeStatusLabel("Downloading in progress: " + percentage.ToString() + "%");
            }

            setDownloadProgressValue(percentage);
        }
        private void wireUpPercentChangedEvent(OzDownloadItem downloadItem)
        {
            // The field is overwritten even with null, so a later unhook targets whichever item
            // was hooked last.
            _downloadItem = downloadItem;

            if (_downloadItem == null)
            {
                return;
            }

            _downloadItem.OnPercentChanged += downloadItem_OnPercentChanged;
        }

        private void wireDownPercentChangedEvent(OzDownloadItem downloadItem)
        {
            if (_downloadItem == null)
            {
                return;
            }

            _downloadItem.OnPercentChanged -= downloadItem_OnPercentChanged;
        }

        /// <summary>
        /// Every subscription here has a matching removal in wireDownEvents. The two lists must
        /// stay in step, or handlers stay attached to the shared manager after the panel finishes.
        /// </summary>
        private void wireUpEvents()
        {
            OzDownloadManager.Instance.OnItemAdded += OnItemPreparedForDownload;
            OzDownloadManager.Instance.OnDownloadStarted += OnItemDownloadStarted;
            OzDownloadManager.Instance.OnDownloadComplete += OnItemDownloaded;
            OzDownloadManager.Instance.OnDownloadFailed += OnItemDownloadFailed;

        }

        private void wireDownEvents()
        {
            OzDownloadManager.Instance.OnItemAdded -= OnItemPreparedForDownload;
            OzDownloadManager.Instance.OnDownloadStarted -= OnItemDownloadStarted;
            OzDownloadManager.Instance.OnDownloadComplete -= OnItemDownloaded;
            OzDownloadManager.Instance.OnDownloadFailed -= OnItemDownloadFailed;
        }

        private void OnItemPreparedForDownload(object sender, OzEventArgs<OzDownloadItem> e)
        {
            // Events for other parts are ignored, because the manager raises them for every
            // download.
            if (!isRequestedPart(e.Item))
            {
                return;
            }

            changeStatusLabel("Part in download queue. Waiting for the download to start...");

            // Stored so that completion, failure and Dispose can detach from this same item.
            _downloadItem = e.Item;

            wireUpPercentChangedEvent(_downloadItem);
        }

        private void OnItemDownloadStarted(object sender, OzEventArgs<OzDownloadItem> e)
        {
            if (!isRequestedPart(e.Item))
            {
                return;
            }

            changeStatusLabel("Part download started.");
        }

        private void OnItemDownloaded(object sender, OzEventArgs<OzDownloadItem> e)
        {
            if (!isRequestedPart(e.Item))
            {
                return;
            }

            // Manager events are detached first, so this panel receives no more callbacks once the
            // part is done.
            wireDownEvents();

            changeStatusLabel("Part downloaded successfully.");

            wireDownPercentChangedEvent(_downloadItem);

            // Set to 100 so the bar shows complete whatever percentage was reported last.
            setDownloadProgressValue(100);
        }

        private void OnItemDownloadFailed(object sender, OzEventArgs<OzDownloadItem, string> e)
        {
            if (!isRequestedPart(e.Item1))
            {
                return;
            }

            wireDownEvents();

            changeStatusLabel("Part download failed. See event log for further details.");

            // Red marks the failure, and the bar is reset to 0 below.
            changeStatusLabelColor(OzColor.Red);

            wireDownPercentChangedEvent(_downloadItem);

            setDownloadProgressValue(0);
        }

        private bool isRequestedPart(OzDownloadItem downloadItem)
        {
            // Items without a NamePlusVersion entry in their caller data never match.
            if (!downloadItem.CallerData.TryGetValue("NamePlusVersion", out string namePlusVersion))
            {
                return false;
            }

            // The comparison ignores case, so "App v1" matches "app V1".
            if (_namePlusVersion.ToLowerInvariant() != namePlusVersion.ToLowerInvariant())
            {
                return false;
            }

            return true;
        }
    }
}
