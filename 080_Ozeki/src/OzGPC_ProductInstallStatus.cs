/*
 * Builds a status panel for one product installation and keeps it updated from the download and
 * install manager singletons. The constructor builds a header with the product icon, title and
 * status label, and a body with install and download bars, their labels and a scrolling log; it
 * then subscribes to manager events. Each handler first filters events to this product or its
 * dependency names, then logs a line, changes labels or moves a bar. UI writes go through helpers
 * that skip null or disposed controls. Product success and Dispose both unsubscribe.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    /// <summary>
    /// GPC class for the software installation. Not intended for external use.
    /// </summary>
    internal class OzGPC_ProductInstallStatus : OzGPC_List
    {
        private OzProductHeader _productHeader;
        private List<string> _dependencies;
        private OzGPC_Label _headerStatusLbl;
        private OzGPC_Image _greenPipe;
        private OzGPC_Label _installStatusLbl;
        private OzGPC_Label _downloadStatusLbl;
        private OzGPC_Progress _installProgress;
        private OzGPC_Progress _downloadProgress;
        private OzGPC_List _installDetails;
        private const string _itemDistance = "5px";
        /// <summary>
        /// Shared by OnItemDownloadStarted and OnItemInstalled; it only decides which header text
        /// those handlers write.
        /// </summary>
        private int _counter = 0;

        /// <summary>
        /// The download item whose percent events currently drive the download bar, together with
        /// the part name parsed from its URL. Both are replaced each time a download starts.
        /// </summary>
        private OzDownloadItem _lastDownloadItem;
        private string _lastDownloadPartName;

        public OzGPC_ProductInstallStatus(OzProductHeader productHeader, List<string> dependencies)
        {
            _productHeader = productHeader;
            this._dependencies = dependencies;
            this.ItemDistance = "0";
            this.AddClass("InstallWindow");

            this.Add(createHeader());
            this.Add(createBody());

            // Five handlers each add one step per dependency event: prepared for download,
            // download started, downloaded, prepared for install, and installed. That gives five
            // steps per dependency plus one; for 3 dependencies the maximum is 3 * 5 + 1 = 16.
            // OnProductInstalled then sets the bar straight to the maximum.
            setProgressBarMaxValue(_installProgress, _dependencies.Count * 5 + 1);
            // The download bar counts percent, 0 to 100, and is reset to 0 for each new download.
            setProgressBarMaxValue(_downloadProgress, 100);

            // Subscribing after the controls are built means handlers find the label, bar and log
            // fields already set.
            subscribeToEvents();
        }

        private void subscribeToEvents()
        {
            // The managers are reached through Instance, so these subscriptions keep this panel
            // referenced until unsubscribeFromEvents runs from OnProductInstalled or Dispose.
            OzDownloadManager.Instance.OnItemAdded += OnItemPreparedForDownload;
            OzDownloadManager.Instance.OnDownloadStarted += OnItemDownloadStarted;
            OzDownloadManager.Instance.OnDownloadComplete += OnItemDownloaded;
            OzDownloadManager.Instance.OnDownloadFailed += OnItemDownloadFailed;

            OzInstallManager.Instance.OnItemAdded += OnItemPreparedForInstallation;
            OzInstallManager.Instance.OnInstallationStarted += OnInstallationStarted;
            OzInstallManager.Instance.OnProductInstalled += OnProductInstalled;
            OzInstallManager.Instance.OnProductInstallationFailed += OnProductInstallationFailed;
            OzInstallManager.Instance.OnPartInstalled += OnItemInstalled;
            OzInstallManager.Instance.OnPartInstallationFailed += OnItemInstallationFailed;
        }

        private void unsubscribeFromEvents()
        {
            OzDownloadManager.Instance.OnItemAdded -= OnItemPreparedForDownload;
            OzDownloadManager.Instance.OnDownloadStarted -= OnItemDownloadStarted;
            OzDownloadManager.Instance.OnDownloadComplete -= OnItemDownloaded;
            OzDownloadManager.Instance.OnDownloadFailed -= OnItemDownloadFailed;

            OzInstallManager.Instance.OnItemAdded -= OnItemPreparedForInstallation;
            OzInstallManager.Instance.OnInstallationStarted -= OnInstallationStarted;
            OzInstallManager.Instance.OnProductInstalled -= OnProductInstalled;
            OzInstallManager.Instance.OnProductInstallationFailed -= OnProductInstallationFailed;
            OzInstallManager.Instance.OnPartInstalled -= OnItemInstalled;
            OzInstallManager.Instance.OnPartInstallationFailed -= OnItemInstallationFailed;
        }

        /// <summary>
        /// Create body of the OzGPC_ProductInstallStatus.
        /// </summary>
        /// <returns>OzGPC with the created body.</returns>
        private OzGPC_List createBody()
        {
            OzGPC_List body = new OzGPC_List() { ItemDistance = _itemDistance };
            body.AddClass("InstallBody");
            body.Add(createInstallStatusLbl());
            body.Add(createInstallProgressBar());
            body.Add(createDownloadStatusLbl());
            body.Add(createDownloadProgressBar());
            body.Add(createInstallDetails());
            return body;
        }

        /// <summary>
        /// Create installation status label.
        /// </summary>
        /// <returns>Created label.</returns>
        private OzGPC createInstallStatusLbl()
        {
            _installStatusLbl = new OzGPC_Label("Preparing for installation...");
            _installStatusLbl.SocketLinkEnabled = true;
            return _installStatusLbl;
        }

        /// <summary>
        /// Create installation progress bar.
        /// </summary>
        /// <returns>Created progress bar.</returns>
        private OzGPC createInstallProgressBar()
        {
            _installProgress = createProgressBar();
            return _installProgress;
        }

        /// <summary>
        /// Create download status label.
        /// </summary>
        /// <returns>Created label.</returns>
        private OzGPC createDownloadStatusLbl()
        {
            _downloadStatusLbl = new OzGPC_Label("Preparing for download...");
            _downloadStatusLbl.SocketLinkEnabled = true;

            return _downloadStatusLbl;
        }

        /// <summary>
        /// Create download progress bar.
        /// </summary>
        /// <returns>Created progress bar.</returns>
        private OzGPC createDownloadProgressBar()
        {
            _downloadProgress = createProgressBar();
            return _downloadProgress;
        }

        /// <summary>
        /// Create install details.
        /// </summary>
        /// <returns>The created install details.</returns>
        private OzGPC createInstallDetails()
        {
            _installDetails = new OzGPC_List();
            _installDetails.SocketLinkEnabled = true;
            _installDetails.ItemDistance = "0";
            // The log has a fixed 235px height. addTextToInstallDetails asks the client to scroll
            // it to the bottom after each added line.
            _installDetails.CSS.Box.Height = "235px";
            _installDetails.CSSUpdate();
            _installDetails.AddClass("InstallDetails");

            return _installDetails;
        }

        /// <summary>
        /// Create progress bar.
        /// </summary>
        /// <returns>The created progress bar.</returns>
        private OzGPC_Progress createProgressBar()
        {
            // Both bars start with a maximum of 100. The constructor then resets the install bar's
            // maximum from the dependency count.
            OzGPC_Progress progress = new OzGPC_Progress(100) { SocketLinkEnabled = true, Progress = 0, ProgressBackgroundColor = "#d2dbfd", ProgressColor = "#1167bd" };
            progress.AddClass("InstallBar");
            return progress;
        }

        /// <summary>
        /// Create the header of the window.
        /// </summary>
        /// <returns>The created header.</returns>
        private OzGPC createHeader()
        {
            OzGPC_Image headerIcon = new OzGPC_Image(_productHeader.Icon);
            headerIcon.CSS.Box.Width = "60px";
            headerIcon.CSS.Box.Height = "60px";
            headerIcon.CSSUpdate();

            OzGPC_List header = new OzGPC_List() { Orientation = OzListItemType.Horizontal, ItemDistance = _itemDistance };
            header.AddClass("InstallHeader");
            header.Add(headerIcon);
            header.Add(createHeaderDetails());

            return header;
        }

        /// <summary>
        /// Create the details of the header of the window.
        /// </summary>
        /// <returns>The created details of the header.</returns>
        private OzGPC createHeaderDetails()
        {
            OzGPC_Label headerLbl = new OzGPC_Label(_productHeader.Title + " v" + _productHeader.Version, true);

            OzGPC_List headerDetails = new OzGPC_List() { ItemDistance = _itemDistance };
            headerDetails.Add(headerLbl);
            headerDetails.Add(createHeaderStatusLblWithGreenPipe());

            return headerDetails;
        }

        /// <summary>
        /// Create header status label with green pipe image.
        /// </summary>
        /// <returns>The created composit gpc.</returns>
        private OzGPC createHeaderStatusLblWithGreenPipe()
        {
            _headerStatusLbl = new OzGPC_Label("Scheduled for installation...");
            _headerStatusLbl.SocketLinkEnabled = true;

            _greenPipe = new OzGPC_Image("green-tick.png");
            // The tick image starts hidden with display none. showGreenPipe switches it to initial
            // display once the product is installed.
            _greenPipe.CSS.Box.Display = BoxDisplay.None;
            _greenPipe.CSS.Box.Width = "16px";
            _greenPipe.CSSUpdate();

            OzGPC_List lblWithGreenPipe = new OzGPC_List() { ItemDistance = _itemDistance, Orientation = OzListItemType.Horizontal };
            lblWithGreenPipe.Add(_headerStatusLbl);
            lblWithGreenPipe.Add(_greenPipe);

            return lblWithGreenPipe;
        }

        private void showGreenPipe()
        {
            // Returns early if the image was never built or has already been disposed, which can
            // happen when an event arrives after Dispose.
            if (_greenPipe == null || _greenPipe.IsDisposed)
                return;

            _greenPipe.CSS.Box.Display = BoxDisplay.Initial;
            _greenPipe.CSSUpdate();
            _greenPipe.Refresh();
        }

        public override void Dispose()
        {
            if (this.IsDisposed)
                return;

            lock (SYNC)
            {
                if (this.IsDisposed)
                    return;

                // Detaches from the managers and from the current download item first, so no
                // handler runs while the child controls are being disposed.
                unsubscribeFromEvents();
                wireDownDownloadPercentChangeEvent();

                // Each child is disposed and its field set to null. After that, the UI helpers
                // return early for any late event.
                if (_headerStatusLbl != null) { _headerStatusLbl.Dispose(); _headerStatusLbl = null; }
                if (_greenPipe != null) { _greenPipe.Dispose(); _greenPipe = null; }
                if (_installProgress != null) { _installProgress.Dispose(); _installProgress = null; }
                if (_downloadProgress != null) { _downloadProgress.Dispose(); _downloadProgress = null; }
                if (_installStatusLbl != null) { _installStatusLbl.Dispose(); _installStatusLbl = null; }
                if (_downloadStatusLbl != null) { _downloadStatusLbl.Dispose(); _downloadStatusLbl = null; }
                if (_installDetails != null) { _installDetails.Dispose(); _installDetails = null; }

                base.Dispose();
            }
        }

        #region EVENTS
        private void OnItemPreparedForDownload(object sender, OzEventArgs<OzDownloadItem> e)
        {
            string namePlusVersion;
            // Ignores downloads that are not parts listed in this product's dependencies.
            if (!isProductPartDownloadItem(e.Item, out namePlusVersion))
                return;

            addTextToInstallDetails("Scheduled for download: " + namePlusVersion, LogLevel.Info);

            increaseProgressBarValue(_installProgress);
        }

        private void OnItemDownloadStarted(object sender, OzEventArgs<OzDownloadItem> e)
        {
            string namePlusVersion;
            if (!isProductPartDownloadItem(e.Item, out namePlusVersion))
                return;

            // _counter starts at 0, and the post-increment compares the old value, so only a start
            // that finds the counter at 0 writes "Downloading...". On the first download the test
            // sees 0, writes the label, and the counter becomes 1.
            if (_counter++ <= 0)
                changeLabelValue(_headerStatusLbl, "Downloading...");

            addTextToInstallDetails("Download started: " + namePlusVersion, LogLevel.Info);

            increaseProgressBarValue(_installProgress);

            // Points the download bar at this item: resets it to 0 and moves the percent updates
            // off the previous item.
            initDownloadProgressBar(e.Item);
        }

        private void OnItemDownloaded(object sender, OzEventArgs<OzDownloadItem> e)
        {
            string namePlusVersion;
            if (!isProductPartDownloadItem(e.Item, out namePlusVersion))
                return;

            addTextToInstallDetails("Downloaded: " + namePlusVersion, LogLevel.Info);

            increaseProgressBarValue(_installProgress);
            // Fills the download bar to its maximum for the item that has just finished.
            setProgressBarValueToMax(_downloadProgress);
        }

        private void OnItemDownloadFailed(object sender, OzEventArgs<OzDownloadItem, string> e)
        {
            string namePlusVersion;
            if (!isProductPartDownloadItem(e.Item1, out namePlusVersion))
                return;

            // A failure only updates labels and the log. The bars stay where they were and the
            // subscriptions remain active.
            changeLabelValue(_headerStatusLbl, "Dependency download failed.");
            changeLabelValue(_downloadStatusLbl, "Part download failed: " + namePlusVersion);

            addTextToInstallDetails("Download failed: " + namePlusVersion + ". " + e.Item2, LogLevel.Error);
        }

        private void OnItemPreparedForInstallation(object sender, OzEventArgs<OzInstallQueueItem> e)
        {
            // Install events are matched on Software.NamePlusVersion against the dependency names,
            // not through isProductPartDownloadItem.
            if (!_dependencies.Contains(e.Item.Software.NamePlusVersion))
                return;

            addTextToInstallDetails("Scheduled for installation: " + e.Item.Software.NamePlusVersion, LogLevel.Info);

            increaseProgressBarValue(_installProgress);
        }

        private void OnInstallationStarted(object sender, OzEventArgs<OzProductSoftware> e)
        {
            // Reacts only to the product itself, compared by NamePlusVersion with the header, not
            // to its dependencies.
            if (e.Item.NamePlusVersion != _productHeader.NamePlusVersion)
                return;

            changeLabelValue(_installStatusLbl, "Installing: " + e.Item.NamePlusVersion);
        }

        private void OnProductInstalled(object sender, OzEventArgs<OzProductSoftware> e)
        {
            if (e.Item.NamePlusVersion != _productHeader.NamePlusVersion)
                return;

            // Unsubscribes before writing the final labels so no later manager event can overwrite
            // them.
            unsubscribeFromEvents();
            wireDownDownloadPercentChangeEvent();

            changeLabelValue(_headerStatusLbl, "Product installed.");
            changeLabelValue(_installStatusLbl, "All parts have been installed.");
            changeLabelValue(_downloadStatusLbl, "All parts have been downloaded.");

            addTextToInstallDetails("Product installed: " + e.Item.NamePlusVersion, LogLevel.Info);

            // The install bar jumps to its maximum even if fewer than five steps arrived for some
            // dependency.
            setProgressBarValueToMax(_installProgress);
            showGreenPipe();
        }

        private void OnProductInstallationFailed(object sender, OzEventArgs<OzProductSoftware, string> e)
        {
            if (e.Item1.NamePlusVersion != _productHeader.NamePlusVersion)
                return;

            changeLabelValue(_headerStatusLbl, "Product installation failed.");

            addTextToInstallDetails("Product installation failed: " + e.Item1.NamePlusVersion + ". " + e.Item2, LogLevel.Error);
        }

        private void OnItemInstalled(object sender, OzEventArgs<OzProductSoftware> e)
        {
            if (!_dependencies.Contains(e.Item.NamePlusVersion))
                return;

            // Shares _counter with OnItemDownloadStarted. After one download start the counter is
            // 1, so the first install passes the test and raises it to 2, and later installs leave
            // the label alone. With no download start at all, the first two installs both pass,
            // seeing 0 and then 1.
            if (_counter++ <= 1)
                changeLabelValue(_headerStatusLbl, "Downloading and installing...");

            changeLabelValue(_installStatusLbl, "Installed: " + e.Item.NamePlusVersion);

            addTextToInstallDetails("Installed: " + e.Item.NamePlusVersion, LogLevel.Info);

            increaseProgressBarValue(_installProgress);
        }

        private void OnItemInstallationFailed(object sender, OzEventArgs<OzProductSoftware, string> e)
        {
            if (!_dependencies.Contains(e.Item1.NamePlusVersion))
                return;

            changeLabelValue(_headerStatusLbl, "Dependency installation failed.");
            changeLabelValue(_installStatusLbl, "Part installation failed: " + _lastDownloadPartName);

            addTextToInstallDetails("Installation failed: " + e.Item1.NamePlusVersion + ". " + e.Item2, LogLevel.Error);
        }

        /// <summary>
        /// Decides wether the download item is a part of the product.
        /// </summary>
        /// <param name="downloadItem">Item to be checked.</param>
        /// <param name="namePlusVersion">The name plus version.</param>
        /// <returns>True if the item is a part of the product or false.</returns>
        private bool isProductPartDownloadItem(OzDownloadItem downloadItem, out string namePlusVersion)
        {
            // Assigned first so the out parameter has a value when the caller-tag check returns
            // early.
            namePlusVersion = string.Empty;

            // Three filters in order: the item's caller tag must be "Part", its caller data must
            // hold a NamePlusVersion entry, and that name must be one of the dependencies.
            if (downloadItem.CallerDataID != "Part")
                return false;

            if (!downloadItem.CallerData.TryGetValue("NamePlusVersion", out namePlusVersion))
                return false;

            if (!_dependencies.Contains(namePlusVersion))
                return false;

            return true;
        }
        #endregion

        #region DOWNLOAD PROGRESS
        private void initDownloadProgressBar(OzDownloadItem downloadItem)
        {
            // Unwires the previous item before wiring the new one, so only one download drives the
            // bar. The bar is reset to 0 in between.
            wireDownDownloadPercentChangeEvent();
            setProgressBarValue(_downloadProgress, 0);
            initDownloadPartName(downloadItem);
            wireUpDownloadPercentChangeEvent(downloadItem);
        }

        private void initDownloadPartName(OzDownloadItem downloadItem)
        {
            // Each element of the parsed query of the item URL is cast to string and compared with
            // "PartName". If a match is found, its value is kept; otherwise the name falls back to
            // "Unknown Part".
            var query = OzHttpUtility.ParseQueryString(downloadItem.Url);

            foreach (var key in query)
            {
                if ((string)key != "PartName")
                    continue;

                _lastDownloadPartName = query["PartName"];
                return;
            }

            _lastDownloadPartName = "Unknown Part";
        }

        private void LastDownloadItem_OnPercentChange(object sender, int e)
        {
            // Runs for each percent event of the current item. For 40 the label reads "Downloading
            // " + part name + ": 40%" and the bar, whose maximum is 100, is set to 40.
            changeLabelValue(_downloadStatusLbl, "Downloading " + _lastDownloadPartName + ": " + e + "%");
            setProgressBarValue(_downloadProgress, e);
        }

        private void wireUpDownloadPercentChangeEvent(OzDownloadItem downloadItem)
        {
            // The item is remembered so wireDownDownloadPercentChangeEvent can remove this handler
            // later.
            _lastDownloadItem = downloadItem;
            _lastDownloadItem.OnPercentChanged += LastDownloadItem_OnPercentChange;
        }

        private void wireDownDownloadPercentChangeEvent()
        {
            // Does nothing before any download has started, since no item is remembered yet.
            if (_lastDownloadItem == null) return;
            _lastDownloadItem.OnPercentChanged -= LastDownloadItem_OnPercentChange;
        }
        #endregion

        private void addTextToInstallDetails(string text, LogLevel logLevel = LogLevel.Info)
        {
            // Log writes stop once the log list is null or disposed.
            if (_installDetails == null || _installDetails.IsDisposed)
                return;

            // Each line is prefixed with the current time formatted "hh:mm:ss", then a space and
            // the text.
            OzGPC_Label lbl = new OzGPC_Label(OzDateTime.Now.ToString("hh:mm:ss") + " " + text);

            // Errors are shown in red and warnings in blue; Info lines keep the default color.
            if (logLevel == LogLevel.Error)
                lbl.CSS.Color.Color = OzColor.Red;

            if (logLevel == LogLevel.Warning)
                lbl.CSS.Color.Color = OzColor.Blue;

            _installDetails.Add(lbl);
            // After the label is added, the list is refreshed through its socket and the client is
            // told to run ScrollToBottom with the list ID.
            _installDetails.Socket.Refresh();
            _installDetails.Socket.Execute("ScrollToBottom('" + _installDetails.ID + "');");
            _installDetails.Refresh();
        }
        private void changeLabelValue(OzGPC_Label label, string text)
        {
            // Skips null or disposed labels, so handlers can call this safely after Dispose has
            // nulled the fields.
            if (label == null || label.IsDisposed)
                return;

            label.Text = text;
            label.Socket.Refresh();
            label.Refresh();
        }
        private void setProgressBarValueToMax(OzGPC_Progress progress)
        {
            if (progress == null || progress.IsDisposed)
                return;

            // Sets Progress to the bar's own Max, which for the install bar is the
            // dependency-based value set in the constructor.
            progress.Progress = progress.Max;
            progress.Socket.Refresh();
            progress.Refresh();
        }
        private void increaseProgressBarValue(OzGPC_Progress progress)
        {
            if (progress == null || progress.IsDisposed)
                return;

            // Adds one step to the current value and writes it back through setProgressBarValue.
            setProgressBarValue(progress, progress.Progress + 1);
        }
        private void setProgressBarValue(OzGPC_Progress progress, int value)
        {
            if (progress == null || progress.IsDisposed)
                return;

            progress.Progress = value;
            progress.Socket.Refresh();
            progress.Refresh();
        }
        private void setProgressBarMaxValue(OzGPC_Progress progress, int max)
        {
            if (progress == null || progress.IsDisposed)
                return;

            // Unlike the other helpers, this one calls only Refresh and not Socket.Refresh.
            progress.Max = max;
            progress.Refresh();
        }

    }
}
