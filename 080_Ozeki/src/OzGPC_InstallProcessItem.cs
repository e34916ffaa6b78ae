/*
 * Builds a live progress panel for installing one product. The header holds the icon, the "Title
 * vVersion" text, a status label and a tick image that starts hidden. The body holds a progress
 * bar and a log list. The constructor subscribes to the download manager and install manager
 * singletons. Each handler ignores events whose NamePlusVersion is not in the dependency list (or,
 * for product events, not the product itself). A matching event advances the bar, appends a
 * timestamped log line and may change the status label. A product-installed event or Dispose
 * unsubscribes; the update helpers skip controls that are null or already disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    internal class OzGPC_InstallProcessItem : OzGPC_List
    {
        private OzProductHeader _productHeader;
        /// <summary>
        /// The "Name vVersion" strings that handlers compare against item names. Only events for
        /// these names update the panel.
        /// </summary>
        private List<string> _dependencies;

        private OzGPC_Label _progressLabel;
        private OzGPC_Image _greenPipe;
        private OzGPC_Progress _installProgress;
        private OzGPC_List _installDetails;

        private const string _itemDistance = "5px";

        /// <summary>
        /// Shared by the download-started and installed handlers. Each matching event increments
        /// it, and the status label changes only on low values. For example, after one download
        /// start (counter 1), the first installed dependency still sets "Downloading and
        /// installing...". After two starts, no later installed event changes the label.
        /// </summary>
        private int _counter;
        
        public OzGPC_InstallProcessItem(OzProductHeader productHeader, List<string> dependencies)
        {
            _productHeader = productHeader;
            _dependencies = dependencies;

            ItemDistance = "0";
            AddClass("InstallWindow");
            
            // createBody assigns _installProgress, so it must run before the setProgressBarMax
            // call below. Otherwise that call's null guard would skip setting the maximum.
            Add(createHeader());
            Add(createBody());
            
            // Each dependency moves the bar through five events: scheduled for download, download
            // started, downloaded, scheduled for installation and installed. The extra 1 is the
            // product-installed event. For example, 3 dependencies give a maximum of 16.
            setProgressBarMax(_dependencies.Count * 5 + 1);

            // Subscribing last means handlers only run once every control field they touch has
            // been created.
            subscribeToEvents();
        }

        private void subscribeToEvents()
        {
            OzDownloadManager.Instance.OnItemAdded += OnItemPreparedForDownload;
            OzDownloadManager.Instance.OnDownloadStarted += OnItemDownloadStarted;
            OzDownloadManager.Instance.OnDownloadComplete += OnItemDownloaded;
            OzDownloadManager.Instance.OnDownloadFailed += OnItemDownloadFailed;
            OzInstallManager.Instance.OnItemAdded += OnItemPreparedForInstallation;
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
            OzInstallManager.Instance.OnProductInstalled -= OnProductInstalled;
            OzInstallManager.Instance.OnProductInstallationFailed -= OnProductInstallationFailed;
            OzInstallManager.Instance.OnPartInstalled -= OnItemInstalled;
            OzInstallManager.Instance.OnPartInstallationFailed -= OnItemInstallationFailed;
        }

        private OzGPC createHeader()
        {
            OzGPC_Image icon = new OzGPC_Image(_productHeader.Icon);
            icon.CSS.Box.Width = "60px";
            icon.CSS.Box.Height = "60px";
            icon.CSSUpdate();

            OzGPC_List main = new OzGPC_List()
            {
                Orientation = OzListItemType.Horizontal,
                ItemDistance = _itemDistance
            };
            main.AddClass("InstallHeader");
            main.Add(icon);
            
            main.Add(createHeaderDetails());
            
            return main;
        }

        private OzGPC createHeaderDetails()
        {
            OzGPC_Label title = new OzGPC_Label(_productHeader.Title + " v" + _productHeader.Version, true);

            OzGPC_List main = new OzGPC_List() { ItemDistance = _itemDistance };
            main.Add(title);

            main.Add(createProgressLabelWithGreenPipe());

            return main;
        }

        /// <summary>
        /// Keeps the label and the tick in fields so handlers can update them later. The tick is
        /// hidden (Display None) until showGreenPipe switches it to Table.
        /// </summary>
        private OzGPC createProgressLabelWithGreenPipe()
        {
            _progressLabel = new OzGPC_Label("Scheduled for installation...");
            _greenPipe = new OzGPC_Image("green-tick.png");
            _greenPipe.CSS.Box.Display = BoxDisplay.None;
            _greenPipe.CSS.Box.Width = "16px";
            _greenPipe.CSSUpdate();

            OzGPC_List main = new OzGPC_List() { ItemDistance = _itemDistance, Orientation = OzListItemType.Horizontal };
            main.Add(_progressLabel);
            main.Add(_greenPipe);
            return main;
        }

        /// <summary>
        /// Runs only after a product install succeeds. It returns quietly once Dispose has released
        /// the image.
        /// </summary>
        private void showGreenPipe()
        {
            if (_greenPipe == null || this._greenPipe.IsDisposed)
                return;

            _greenPipe.CSS.Box.Display = BoxDisplay.Table;
            _greenPipe.CSSUpdate();
            _greenPipe.Refresh();
        }

        private OzGPC_List createBody()
        {
            OzGPC_List main = new OzGPC_List() { ItemDistance = _itemDistance };
            main.AddClass("InstallBody");
            main.Add(createInstallBar());
            main.Add(createInstallDetails());
            return main;
        }

        private OzGPC createInstallBar()
        {
            // The maximum of 100 is replaced by setProgressBarMax in the constructor.
            _installProgress = new OzGPC_Progress(100);
            _installProgress.SocketLinkEnabled = true;
            _installProgress.Progress = 0;
            _installProgress.ProgressBackgroundColor = "#d2dbfd";
            _installProgress.ProgressColor = "#1167bd";
            _installProgress.AddClass("InstallBar");
            return _installProgress;
        }

        /// <summary>
        /// The log list has a fixed height of 300px. addTextToInstallDetails scrolls it to the
        /// bottom after each new line.
        /// </summary>
        private OzGPC createInstallDetails()
        {
            this._installDetails = new OzGPC_List();
            this._installDetails.SocketLinkEnabled = true;
            this._installDetails.ItemDistance = "0";
            this._installDetails.CSS.Box.Height = "300px";
            this._installDetails.CSSUpdate();
            this._installDetails.AddClass("InstallDetails");
            return _installDetails;
        }


        /// <summary>
        /// Checks IsDisposed both before and inside the lock, so two concurrent calls dispose only
        /// once. Unsubscribing comes first so no new event reaches the controls. Nulling each field
        /// makes the helper methods' guards return early from then on.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed)
                return;

            lock (SYNC)
            {
                if (IsDisposed)
                    return;
                unsubscribeFromEvents();

                if (_progressLabel != null)
                {
                    _progressLabel.Dispose();
                    _progressLabel = null;
                }

                if (_greenPipe != null)
                {
                    _greenPipe.Dispose();
                    _greenPipe = null;
                }

                if (_installProgress != null)
                {
                    _installProgress.Dispose();
                    _installProgress = null;
                }

                if (_installDetails != null)
                {
                    _installDetails.Dispose();
                    _installDetails = null;
                }
                base.Dispose();
            }
        }

        private void OnItemPreparedForDownload(object sender, OzEventArgs<OzDownloadItem> e)
        {
            // Only product software downloads count; any other download item type is ignored.
            OzDownloadProductSoftware item = e.Item as OzDownloadProductSoftware;
            if (item == null) return;
            if (!_dependencies.Contains(item.ProductHeader.NamePlusVersion)) return;

            increaseProgressBarValue();
            addTextToInstallDetails("Scheduled for download: " + item.ProductHeader.NamePlusVersion);
        }

        private void OnItemDownloadStarted(object sender, OzEventArgs<OzDownloadItem> e)
        {
            OzDownloadProductSoftware item = e.Item as OzDownloadProductSoftware;
            if (item == null) return;
            if (!_dependencies.Contains(item.ProductHeader.NamePlusVersion)) return;

            if(_counter++ <= 0)
                modifyProgressLabel("Downloading...");
            
            increaseProgressBarValue();
            addTextToInstallDetails("Download started: " + item.ProductHeader.NamePlusVersion);
        }

        private void OnItemDownloaded(object sender, OzEventArgs<OzDownloadItem> e)
        {
            OzDownloadProductSoftware item = e.Item as OzDownloadProductSoftware;
            if (item == null) return;
            if (!_dependencies.Contains(item.ProductHeader.NamePlusVersion)) return;
            
            increaseProgressBarValue();
            addTextToInstallDetails("Downloaded: " + item.ProductHeader.NamePlusVersion);
        }

        /// <summary>
        /// A failure updates the label and adds a red log line but does not advance the bar. It
        /// also stays subscribed, so later events still show.
        /// </summary>
        private void OnItemDownloadFailed(object sender, OzEventArgs<OzDownloadItem, string> e)
        {
            OzDownloadProductSoftware item = e.Item1 as OzDownloadProductSoftware;
            if (item == null) return;
            if (!_dependencies.Contains(item.ProductHeader.NamePlusVersion)) return;

            modifyProgressLabel("Dependency download failed.");
            addTextToInstallDetails("Download failed: " + item.ProductHeader.NamePlusVersion + ". " + e.Item2, LogLevel.Error);
        }

        private void OnItemPreparedForInstallation(object sender, OzEventArgs<OzInstallQueueItem> e)
        {
            // Install queue entries expose the name through Software rather than directly.
            if (!_dependencies.Contains(e.Item.Software.NamePlusVersion)) return;
            
            increaseProgressBarValue();
            addTextToInstallDetails("Scheduled for installation: " + e.Item.Software.NamePlusVersion);
        }

        /// <summary>
        /// Matches on the main product, not on the dependencies.
        /// </summary>
        private void OnProductInstalled(object sender, OzEventArgs<OzProductSoftware> e)
        {
            if (e.Item.NamePlusVersion != _productHeader.NamePlusVersion) return;
            
            increaseProgressBarValue();
            addTextToInstallDetails("Product installed: " + e.Item.NamePlusVersion);

            modifyProgressLabel("Product installed.");
            
            // Unsubscribes before filling the bar, so no late event changes the finished view.
            // Setting the bar to Max makes it read complete even if some dependency steps never
            // arrived.
            unsubscribeFromEvents();
            setProgressBarValueToMax();
            showGreenPipe();
        }

        /// <summary>
        /// This handler does not unsubscribe, so the panel keeps reacting to later events for the
        /// product.
        /// </summary>
        private void OnProductInstallationFailed(object sender, OzEventArgs<OzProductSoftware, string> e)
        {
            if (e.Item1.NamePlusVersion != _productHeader.NamePlusVersion) return;

            addTextToInstallDetails("Product installation failed: " + e.Item1.NamePlusVersion + ". " + e.Item2, LogLevel.Error);
            modifyProgressLabel("Product installation failed.");
        }

        private void OnItemInstalled(object sender, OzEventArgs<OzProductSoftware> e)
        {
            if (!_dependencies.Contains(e.Item.NamePlusVersion)) return;

            if(_counter++ <= 1)
                modifyProgressLabel("Downloading and installing...");

            increaseProgressBarValue();
            addTextToInstallDetails("Installed: " + e.Item.NamePlusVersion);
        }

        private void OnItemInstallationFailed(object sender, OzEventArgs<OzProductSoftware, string> e)
        {
            if (!_dependencies.Contains(e.Item1.NamePlusVersion)) return;

            modifyProgressLabel("Dependency installation failed.");
            addTextToInstallDetails("Install failed: " + e.Item1.NamePlusVersion +". " +e.Item2, LogLevel.Error);
        }

        /// <summary>
        /// Each line is prefixed with the time. Error lines are red, Warning lines blue, and
        /// Information lines keep the default color. After adding, it refreshes the socket, runs
        /// the client-side ScrollToBottom with the list's ID, and refreshes the list.
        /// </summary>
        private void addTextToInstallDetails(string text, LogLevel logLevel = LogLevel.Information)
        {
            if (this._installDetails == null || this._installDetails.IsDisposed)
                return;
            OzGPC_Label l = new OzGPC_Label(OzDateTime.Now.ToString("hh:mm:ss") + " " + text);

            if (logLevel == LogLevel.Error)
                l.CSS.Color.Color = OzColor.Red;

            if (logLevel == LogLevel.Warning)
                l.CSS.Color.Color = OzColor.Blue;

            _installDetails.Add(l);

            _installDetails.Socket.Refresh();
            _installDetails.Socket.Execute("ScrollToBottom('" + _installDetails.ID +"');");
            _installDetails.Refresh();
        }

        /// <summary>
        /// The status label, bar and log helpers all return without effect when their control is
        /// null or disposed, for example after Dispose.
        /// </summary>
        private void modifyProgressLabel(string text)
        {
            if (_progressLabel == null || _progressLabel.IsDisposed)
                return;
            
            _progressLabel.Text = text;
            _progressLabel.Socket.Refresh();
            _progressLabel.Refresh();
        }
        
        private void setProgressBarValueToMax()
        {
            if (_installProgress == null || _installProgress.IsDisposed)
                return;
            
            _installProgress.Progress = _installProgress.Max;
            _installProgress.Socket.Refresh();
            _installProgress.Refresh();
        }

        private void increaseProgressBarValue()
        {
            if (_installProgress == null || _installProgress.IsDisposed)
                return;
            
            _installProgress.Progress++;
            _installProgress.Socket.Refresh();
            _installProgress.Refresh();
        }

        /// <summary>
        /// Called only from the constructor, before the panel is shown. It refreshes the bar but
        /// not its socket.
        /// </summary>
        private void setProgressBarMax(int max)
        {
            if (_installProgress == null || _installProgress.IsDisposed)
                return;

            _installProgress.Max = max;
            _installProgress.Refresh();
        }
    }
}
