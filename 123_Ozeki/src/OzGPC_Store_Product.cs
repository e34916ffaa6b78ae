/*
 * Builds the store's product page as a tabbed control: an installation dialog, a product grid with
 * a Refresh button, one product tab per enabled store client, and an update tab. The Refresh
 * button's label follows the installer's product-list refresh events and each enabled store's
 * certificate, part-list and preview-download events, so handlers are attached when the page is
 * built and detached in Dispose. Page_UpdateStore shows the current version and a button that
 * starts the installer's self-update, passing appendlog so progress messages pile up in a label
 * and in the log.
 */
using System;
using System.Linq;
using Ozeki.Common;
using Ozeki.Ext.Installer;
using Ozeki.Gui;

namespace Ozeki
{
    public class Page_Store_Product : OzGPC_TabControl
    {
        /// <summary>
        /// Created by createRefreshButton and cleared by disposeRefreshButton;
        /// setRefreshButtonLabel checks it before writing.
        /// </summary>
        private OzGPC_Button _refreshButton;

        private OzGPC_Button createRefreshButton()
        {
            _refreshButton = new OzGPC_Button(OzAppStore.PageName_Refresh);
            _refreshButton.CSS.Box.Width = "140px";
            _refreshButton.CSSUpdate();
            _refreshButton.JS.Script.InitScript(OzScriptType.OnClick);
            _refreshButton.JS.OnClick += RefreshButton_OnClick;
            _refreshButton.SocketLinkEnabled = true;

            // The installer is a shared singleton, so these handlers keep this page reachable from
            // it until disposeRefreshButton removes them.
            OzFeatureInstaller.Instance.OnProductListRefreshStarted += Instance_OnProductListRefreshStarted;
            OzFeatureInstaller.Instance.OnProductListRefreshCompleted += Instance_OnProductListRefreshCompleted;

            return _refreshButton;
        }

        private void RefreshButton_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            OzLogger.Log(OzGPC.LogSourceGPC, LogLevel.Information, "Refresh button clicked");

            OzFeatureInstaller.Instance.PerformRefreshSynchronized();
        }

        private void Instance_OnProductListRefreshCompleted(object sender, EventArgs e)
        {
            setRefreshButtonLabel(OzAppStore.PageName_Refresh);
        }        

        private void Instance_OnProductListRefreshStarted(object sender, EventArgs e)
        {
            setRefreshButtonLabel("Downloading...");
        }

        private void setRefreshButtonLabel(string text)
        {
            // Store and installer events can arrive before the button exists or after it is
            // disposed, so the label is only written to a live button.
            if (_refreshButton == null || _refreshButton.IsDisposed)
            {
                return;
            }

            _refreshButton.Label = text;
            _refreshButton.Socket.Refresh();
            _refreshButton.Refresh();
        }

        private void disposeRefreshButton()
        {
            if (_refreshButton == null)
                return;

            // Installer handlers are detached before the button is disposed, so later refresh
            // events no longer reach this page.
            OzFeatureInstaller.Instance.OnProductListRefreshStarted -= Instance_OnProductListRefreshStarted;
            OzFeatureInstaller.Instance.OnProductListRefreshCompleted -= Instance_OnProductListRefreshCompleted;

            if (_refreshButton.JS != null)
            {
                _refreshButton.JS.OnClick -= RefreshButton_OnClick;
            }

            _refreshButton.Dispose();

            _refreshButton = null;
        }

        private void subscribeForStoreProgessUpdates()
        {
            // Detaching first avoids attaching the handlers twice to the same store.
            unsubscribeFromStoreProgessUpdates();

            var stores = OzStoreClientManager.Instance.Select()
                .Where(st => st.Enabled)
                .Query();

            foreach (var store in stores)
            {
                subscribeForStoreProgessUpdates(store);
            }
        }

        private void unsubscribeFromStoreProgessUpdates()
        {
            // Every store is iterated, not only enabled ones, so a store disabled after
            // subscribing is still detached; removing a handler that was never attached has no
            // effect.
            var stores = OzStoreClientManager.Instance.Select()
                .Query();

            foreach (var store in stores)
            {
                unsubscribeFromStoreProgessUpdates(store);
            }
        }

        /// <summary>
        /// Progress runs as Cert..., Checking..., then the per-part text carried in Item2, and back
        /// to Refresh once downloads finish.
        /// </summary>
        private void subscribeForStoreProgessUpdates(OzStoreClient store)
        {
            store.OnDownloadCertificateStarted += Store_OnCertificateDownloadStarted;
            store.OnDownloadCertificateCompleted += Store_OnCertificateDownloadCompleted;
            store.OnDownloadPartForPreviewStarted += Store_OnPartForPreviewDownloadStarted;
            store.OnDownloadPartForPreviewCompleted += Store_OnPartForPreviewDownloadCompleted;
            store.OnDownloadPartListStarted += Store_OnPartListDownloadStarted;
            store.OnDownloadPartListCompleted += Store_OnPartListDownloadCompleted;
        }

        private void unsubscribeFromStoreProgessUpdates(OzStoreClient store)
        {
            store.OnDownloadCertificateStarted -= Store_OnCertificateDownloadStarted;
            store.OnDownloadCertificateCompleted -= Store_OnCertificateDownloadCompleted;
            store.OnDownloadPartForPreviewStarted -= Store_OnPartForPreviewDownloadStarted;
            store.OnDownloadPartForPreviewCompleted -= Store_OnPartForPreviewDownloadCompleted;
            store.OnDownloadPartListStarted -= Store_OnPartListDownloadStarted;
            store.OnDownloadPartListCompleted -= Store_OnPartListDownloadCompleted;
        }

        private void Store_OnCertificateDownloadStarted(object sender, EventArgs e)
        {
            setRefreshButtonLabel("Cert...");
        }

        private void Store_OnCertificateDownloadCompleted(object sender, EventArgs e)
        {
            // Nothing to do
        }

        private void Store_OnPartListDownloadStarted(object sender, EventArgs e)
        {
            setRefreshButtonLabel("Checking...");
        }

        private void Store_OnPartListDownloadCompleted(object sender, OzEventArgs<int> e)
        {
            // A positive Item, for example 3, leaves the label as it is for later preview-download
            // events to change; only 0 or less sets it back to Refresh.
            if (e.Item > 0)
                return;

            setRefreshButtonLabel(OzAppStore.PageName_Refresh);
        }

        private void Store_OnPartForPreviewDownloadStarted(object sender, OzEventArgs<string, string> e) 
        {
            // The text in Item2 becomes the label, and the completed handler below resets it only
            // if that text was 100%.
            setRefreshButtonLabel(e.Item2);
        }

        private void Store_OnPartForPreviewDownloadCompleted(object sender, OzEventArgs<string, string> e) 
        {
            if (_refreshButton.Label != "100%")
                return;
            // ^^^^ return if download incomplete ^^^^            

            setRefreshButtonLabel(OzAppStore.PageName_Refresh);
        }        

        public override void Dispose()
        {
            // IsDisposed is tested before and again inside the SYNC lock, so concurrent calls
            // dispose once; subscriptions and the button are released before base.Dispose runs.
            if (IsDisposed) return;

            lock (SYNC)
            {
                if (IsDisposed) return;

                unsubscribeFromStoreProgessUpdates();
                disposeRefreshButton();

                base.Dispose();
            }
        }

        public Page_Store_Product() : base(TabPosition.Top)
        {
            // The install dialog is added first, then tabs in the order Products, one per enabled
            // store, Update store; progress subscriptions come last, after the refresh button
            // exists.
            addInstallDialog();

            createTabProducts();
            createTabParts();

            createTabUpdateStore();

            subscribeForStoreProgessUpdates();
        }

        private void addInstallDialog()
        {
            var dialog = OzGPC_InstallationDialog.CreateInstance();

            this.Add(dialog);
        }

        private void createTabProducts()
        { 
            var labelTabProduct = OzGPC_Image.CreateIconWithName("OzSMSServiceSMPP_Icon.svg","Products");

            var manager = OzProductForInstallManager.Instance;
            // The manager's grid admin is cast to OzGPC_Grid<OzProduct>; the filter hides products
            // whose ProductHeader is marked hidden, and the Refresh button goes among the grid's
            // action buttons.
            var grid = manager.Admin(OzAdminType.Grid) as OzGPC_Grid<OzProduct>;

            grid.Filter.Add(e =>   !e.ProductHeader.IsHidden);

            grid.ActionsButtons.Add(createRefreshButton());

            AddTab(labelTabProduct, grid);
        }

        private void createTabParts()
        {
            // All clients are read and filtered one by one on Enabled, matching the enabled-only
            // progress subscriptions.
            var storeClients = OzStoreClientManager.Instance.Select()
                .Query();

            foreach (var storeClient in storeClients)
            {
                if (storeClient.Enabled)
                    createTab_StoreClient_AvailableProducts(storeClient);
            }
        }

        private void createTab_StoreClient_AvailableProducts(OzStoreClient client)
        {
            // The tab label is Store followed by the client name, so a client named Main gets
            // Store Main.
            var labelTabParts = OzGPC_Image.CreateIconWithName("OzSMSServiceSMPP_Icon.svg", "Store " + client.Name);

            var grid = client.ProductInfos.Admin(OzAdminType.Grid) as OzGPC_Grid<OzProductInfoOnStoreServer>;
            
            AddTab(labelTabParts, grid);
        }

        private void createTabAvailableUpdates()
        {
            var labelTab = OzGPC_Image.CreateIconWithName("OzSMSServiceSMPP_Icon.svg", "Available updates");
            
            var admin = OzPartAvailableUpdateManager.Instance.Admin();
            
            AddTab(labelTab, admin);
        }

        private void createTabInstalledUpdates()
        {
            var labelTab = OzGPC_Image.CreateIconWithName("OzSMSServiceSMPP_Icon.svg", "Installed updates");

            var admin = OzProductUpdateManager.Instance.Admin();

            AddTab(labelTab, admin);
        }

        private void createTabUpdateStore()
        {
            var labelTab = OzGPC_Image.CreateIconWithName("Clock_TypeIcon.svg", "Update store");

            var gpcUpdateStore = new Page_UpdateStore();

            AddTab(labelTab, gpcUpdateStore);
        }
    }

    public class Page_UpdateStore : OzGPC_List
    {
        private System.Text.StringBuilder _userMessages;
        private OzGPC_Button _updateInstallerButton;
        private OzGPC_Label _labelUpdateInfo;

        /// <summary>
        /// clearlog must run before UpdateInstaller because it creates the StringBuilder that
        /// appendlog writes to; appendlog is passed to UpdateInstaller as its message callback.
        /// </summary>
        private void startUpdate()
        {
            clearlog();
            OzFeatureInstaller.Instance.UpdateInstaller(appendlog);
        }

        public Page_UpdateStore()
            : base()
        {
            this.CSS.Box.Width = "100%";
            this.CSS.Box.Padding = "20px";
            this.CSSUpdate();
            this.ItemDistance = "20px";

            // The heading text uses BR breaks and ends with the version from OzAppLabeling_Store,
            // which is computed once and cached there.
            var txtInfo = new OzGPC_SectionTitle("Update Ozeki Store", "Click the following button to check for new Ozeki Store versions. New versions offer new features, bug fixes and better experiences.<BR><BR> Current version: " + OzAppLabeling_Store.Instance.Version);
            txtInfo.Center();
            this.Add(txtInfo);

            // The button sits in its own list, centred with auto left and right margins and
            // centred text.
            var listButton = new OzGPC_List();
            listButton.CSS.Box.MarginLeft = "auto";
            listButton.CSS.Box.MarginRight = "auto";
            listButton.CSS.Text.TextAlign = TextAlign.Center;
            listButton.CSSUpdate();

            _updateInstallerButton = new OzGPC_Button("Check for updates...");
            _updateInstallerButton.Class = "OzBlueControlButton OzControlButtonBig";
            _updateInstallerButton.JS.OnClick += startUpdate_OnClick;
            _updateInstallerButton.Center();

            listButton.Add(_updateInstallerButton);
            this.Add(listButton);

            // Label that shows the accumulated update messages; clearlog empties it and log
            // rewrites it.
            _labelUpdateInfo = new OzGPC_Label();

            _labelUpdateInfo.CSS.Box.Width = "100%";
            _labelUpdateInfo.CSS.Box.MarginLeft = "auto";
            _labelUpdateInfo.CSS.Box.MarginRight = "auto";
            _labelUpdateInfo.CSS.Text.TextAlign = TextAlign.Center;
            _labelUpdateInfo.CSSUpdate();

            this.CSSUpdate();

            this.Add(_labelUpdateInfo);
        }

        private void startUpdate_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            startUpdate();
        }

        public override void Dispose()
        {
            // The click handler is detached before base disposal.
            _updateInstallerButton.JS.OnClick -= startUpdate_OnClick;

            base.Dispose();
        }

        private void clearlog()
        {
            _userMessages = new System.Text.StringBuilder();
            _labelUpdateInfo.Text = "";
            _labelUpdateInfo.Refresh();
        }

        private void log(string message)
        {
            OzLogger.Log(OzFeatureInstaller.Instance.LogSource, LogLevel.Information, "Store update request: " + message);
            // The label is replaced, not appended to: it shows only the message passed, plus a
            // trailing BR.
            _labelUpdateInfo.Text = message + "<BR>";
            _labelUpdateInfo.Refresh();
        }

        /// <summary>
        /// Messages accumulate since the last clearlog, and each call re-displays and re-logs the
        /// whole text; for example, A then B shows AB and writes log entries A and AB.
        /// </summary>
        private void appendlog(string message)
        {
            // Append
            _userMessages.Append(message);

            // Refresh display
            log(_userMessages.ToString());
        }
    }
}
