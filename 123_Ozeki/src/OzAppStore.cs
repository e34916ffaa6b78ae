/*
 * Defines the store application as a singleton app that registers its menu, install and details
 * pages, builds a toolbar whose update button shows progress and pending-update counts, and wires
 * logging and background product-list refreshes. StartApp sets the log sources, schedules two
 * calls to the installer's PerformRefreshSynchronized and subscribes to the client manager's
 * product-list changes, which set the button's notification count; StopApp undoes these. Clicking
 * the button resets that count, subscribes to each enabled store client's download events and to
 * the installer's update-all events, then starts the installer's update, so those events drive the
 * button label. SafeDispose drops the button and its event subscriptions.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Linq.Expressions;
using Ozeki.Common;
using Ozeki.Ext.Installer;
using Ozeki.Gui;
using System.IO;

namespace Ozeki
{
    /// <summary>
    /// The data contract name and namespace are fixed here, so serialized instances keep this
    /// identity even if the class is renamed.
    /// </summary>
    [DataContract(Name = "OzAppStore", Namespace = "Ozeki")]
    public class OzAppStore: OzApp
    {
        public const bool LoginRequired = false;

        public const string Desktop_icon = "Cloud_TypeIcon_cc.svg";

        /// <summary>
        /// These names double as button texts: Refresh and Update are written back onto the toolbar
        /// and refresh buttons when work ends, and Preview is also a File menu page name.
        /// </summary>
        public const string PageName_Refresh = "Refresh";
        public const string PageName_Update = "Update";
        public const string PageName_Preview = "Preview";

        public const string PageName_Check = "Check";
        public const string PageName_Offline = "Offline";
        public const string PageName_Account = "Account";

        private static OzAppStore _instance;
        private static readonly object sync = new object();

        /// <summary>
        /// Handles returned by Schedule in startUpdateChecker, kept so stopUpdateChecker can
        /// unschedule both.
        /// </summary>
        private OzHeartBeatEntry firstAttempt;
        private OzHeartBeatEntry periodicAttempt;
        /// <summary>
        /// Created by createUpdateButton while the toolbar is built and cleared by
        /// disposeUpdateButton; the progress and update-all handlers write its label directly.
        /// </summary>
        private OzGPC_ToolbarButton_Notification _updateButton;
        private bool _performingUpdate;
        private object _updateLock;

        protected override void CreateGuiPages()
        {
            //----------------------------------------
            // App menu pages
            //----------------------------------------
            OzGSN menuFile = AppSitemap.AddChild("File", OzVisibility.Hidden);

            menuFile.AddChildType(PageName_Preview, typeof(Page_ProductCards), OzVisibility.LoginRequired, "Home.svg");

            menuFile.AddChildType("Events", typeof(OzGPC_StoreEventTabs), OzVisibility.LoginRequired, "events.svg");

            createPagesLoginRequired(menuFile);

            OzGSN menuHelp = AppSitemap.AddChild("Help", OzVisibility.Hidden);            

            // The labeling singleton is passed as the About page's init parameter, giving the page
            // this app's brand, version and contact texts.
            menuHelp.AddChildTypeWithInitParam("About", typeof(Page_About), new object[] { OzAppLabeling_Store.Instance }, OzVisibility.Visible, "Info.svg");


            AppSitemap.AddChildType("ProductInstall", typeof(Page_ProductInstallV1), OzVisibility.LoginRequired);

            AppSitemap.AddChildType("ProductOnStoreServer", typeof(Page_ProductInstallV2), OzVisibility.LoginRequired);

            AppSitemap.AllowedUserGroups.Add(OzUserGroupManager.Instance.GroupSystemUsers);

            createDetailsPages();
        }

        /// <summary>
        /// Adds Home and Advanced to the given menu with OzVisibility.Visible, unlike the
        /// login-required pages added beside them.
        /// </summary>
        private void createPagesLoginRequired(OzGSN menu)
        {
            menu.AddChildType("Home", typeof(Page_ProductPreviewBackground), OzVisibility.Visible, "Home.svg");

            menu.AddChildType("Advanced", typeof(Page_AppStore_Advanced), OzVisibility.Visible, "Home.svg");
        }

        private void createDetailsPages()
        {
            // The product-for-install manager is created before details pages are registered; the
            // software details page is then named ProductSoftwareDetails and rendered with
            // Page_Details<OzProduct>, while OzStoreClient gets a details page with no page type
            // given.
            OzProductForInstallManager.CreateInstance();
            OzEntityDescription<OzProductSoftware>.Get.DetailsPageName = "ProductSoftwareDetails";
            AppSitemap.AddDetailsPage<OzProductSoftware>(typeof(Page_Details<OzProduct>), true);

            AppSitemap.AddDetailsPage<OzStoreClient>(true);
        }

        /// <summary>
        /// Schedules the installer's PerformRefreshSynchronized twice on the background disk
        /// thread: once at a fixed time eight seconds from now, and once with a TimeSpan of 24
        /// hours plus OzRandomProvider.GetNext(5) minutes.
        /// </summary>
        private void startUpdateChecker()
        {
            var firstTime = OzDateTime.Now.AddSeconds(8); // Can't perform heavy operations on start!
            firstAttempt = OzFeatureBackground.Instance.BackgroundThreadDisk.Schedule(
                "OzAppInstaller/startUpdateChecker",
                OzFeatureInstaller.Instance.PerformRefreshSynchronized,
                firstTime);

            periodicAttempt = OzFeatureBackground.Instance.BackgroundThreadDisk.Schedule(
                "OzAppInstaller/startUpdateChecker",
                OzFeatureInstaller.Instance.PerformRefreshSynchronized,
                TimeSpan.FromHours(24) + TimeSpan.FromMinutes(OzRandomProvider.Instance.GetNext(5)));
        }

        private void stopUpdateChecker()
        {
            OzFeatureBackground.Instance.BackgroundThreadDisk.Unschedule(firstAttempt);
            OzFeatureBackground.Instance.BackgroundThreadDisk.Unschedule(periodicAttempt);
        }

        private void subscribeForStoreInstallUpdates()
        {
            // Detaching first means repeated update clicks leave each handler attached once per
            // enabled store; removing a handler that was never attached is a no-op in C#.
            unsubscribeFromStoreInstallUpdates();

            var stores = OzStoreClientManager.Instance.Select()
                .Where(st => st.Enabled)
                .Query();

            foreach (var store in stores)
            {
                subscribeForStoreInstallUpdates(store);
            }
        }

        private void unsubscribeFromStoreInstallUpdates()
        {
            var stores = OzStoreClientManager.Instance.Select()
                .Where(st => st.Enabled)
                .Query();

            foreach (var store in stores)
            {
                unsubscribeFromStoreInstallUpdates(store);
            }
        }

        /// <summary>
        /// Each enabled store client's update-list and per-item download events relabel the toolbar
        /// button, moving through Preparing..., Updating..., the per-item text, and back to Update.
        /// </summary>
        private void subscribeForStoreInstallUpdates(OzStoreClient store)
        {
            store.OnDownloadUpdateStarted += Store_OnDownloadUpdateStarted;
            store.OnDownloadUpdateCompleted += Store_OnDownloadUpdateCompleted;
            store.OnDownloadUpdateListStarted += Store_OnDownloadUpdateListStarted;
            store.OnDownloadUpdateListStartedCompleted += Store_OnDownloadUpdateListStartedCompleted;
        }

        private void unsubscribeFromStoreInstallUpdates(OzStoreClient store)
        {
            store.OnDownloadUpdateStarted -= Store_OnDownloadUpdateStarted;
            store.OnDownloadUpdateCompleted -= Store_OnDownloadUpdateCompleted;
            store.OnDownloadUpdateListStarted -= Store_OnDownloadUpdateListStarted;
            store.OnDownloadUpdateListStartedCompleted -= Store_OnDownloadUpdateListStartedCompleted;
        }      

        private void Store_OnDownloadUpdateListStarted(object sender, EventArgs e)
        {
            _updateButton.Label.Text = "Preparing...";
            _updateButton.Label.Socket.Refresh();
        }

        private void Store_OnDownloadUpdateListStartedCompleted(object sender, OzEventArgs<int> e)
        {
            _updateButton.Label.Text = "Updating...";
            _updateButton.Label.Socket.Refresh();
        }

        private void Store_OnDownloadUpdateStarted(object sender, OzEventArgs<string, string> e)
        {
            // Item2 of the event is shown as the label text, and the completed handler compares it
            // to 100%.
            _updateButton.Label.Text = e.Item2;
            _updateButton.Label.Socket.Refresh();
        }

        private void Store_OnDownloadUpdateCompleted(object sender, OzEventArgs<string> e) 
        {
            // The label is reset to Update only when it reads exactly 100%; with any other text,
            // for example 40%, it stays as the last started event set it.
            if (_updateButton.Label.Text != "100%")
                return;

            _updateButton.Label.Text = OzAppStore.PageName_Update;
            _updateButton.Label.Socket.Refresh();
        }        
               
        private OzGPC_ToolbarButton createUpdateButton()
        {
            // The button is kept in _updateButton so the handlers and PerformUpdateSynchronized
            // can reach it; the click script is initialised before the OnClick handler is
            // attached.
            _updateButton = new OzGPC_ToolbarButton_Notification("update.svg", PageName_Update);            
            _updateButton.JS.Script.InitScript(OzScriptType.OnClick);
            _updateButton.JS.OnClick += UpdateButton_OnClick;
            _updateButton.Label.SocketLinkEnabled = true;
            return _updateButton;
        }

        private void UpdateButton_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            OzLogger.Log(LogSource, LogLevel.Information, "Update button clicked");

            PerformUpdateSynchronized();
        }        

        private void setUpdateButtonLabel(string text)
        {
            _updateButton.Label.Text = text;
            _updateButton.Label.Socket.Refresh();
            _updateButton.Label.Refresh();
        }

        public void PerformUpdateSynchronized()
        {
            // The pending-update badge is cleared first, then both event sets are attached before
            // the installer starts, so progress events raised by the update reach the button. This
            // dereferences _updateButton, so the toolbar must already be built.
            _updateButton.SetNotificationCount(0, true);

            subscribeForStoreInstallUpdates();
            subscribeForUpdateAllEvents();
            OzFeatureInstaller.Instance.PerformUpdateSynchronized();
        }      

        private void subscribeForUpdateAllEvents()
        {
            // Detaching before attaching keeps each installer handler registered once, however
            // often an update is started; they stay attached until disposeUpdateButton removes
            // them.
            unsubscribeFromUpdateAllEvents();

            OzFeatureInstaller.Instance.OnUpdateAllCompleted += Instance_OnUpdateAllCompleted;
            OzFeatureInstaller.Instance.OnUpdateAllStarted += Instance_OnUpdateAllStarted;
            OzFeatureInstaller.Instance.OnUpdateMessage += Instance_OnUpdateMessage;
        }

        private void unsubscribeFromUpdateAllEvents()
        {
            OzFeatureInstaller.Instance.OnUpdateAllCompleted -= Instance_OnUpdateAllCompleted;
            OzFeatureInstaller.Instance.OnUpdateAllStarted -= Instance_OnUpdateAllStarted;
            OzFeatureInstaller.Instance.OnUpdateMessage -= Instance_OnUpdateMessage;
        }

        private void Instance_OnUpdateMessage(object sender, OzEventArgs<LogLevel, string> e)
        {
            OzLogger.Log(LogSource, e.Item1, e.Item2);
        }

        private void Instance_OnUpdateAllStarted(object sender, EventArgs e)
        {
            setUpdateButtonLabel("Wait...");
        }

        private void Instance_OnUpdateAllCompleted(object sender, EventArgs e)
        {
            setUpdateButtonLabel(OzAppStore.PageName_Refresh);
        }

        private void StoreClientManager_ProductListUpdated(object sender, OzEventArgs<OzStoreClient> e)
        {
            // The handler is attached in StartApp and lives until StopApp, so it can fire before
            // the toolbar creates the button or after SafeDispose disposed it; both cases are
            // ignored.
            if (_updateButton == null || _updateButton.IsDisposed)
            {
                return;
            }

            if (_performingUpdate)
            {
                return;
            }

            refreshUpdateButtonNotificationCount();
        }

        private void refreshUpdateButtonNotificationCount()
        {
            int updateCount = 0;

            // The count from OzStoreClientManager.GetUpdateCount replaces the badge value, so 3
            // pending updates show 3.
            updateCount = OzStoreClientManager.Instance.GetUpdateCount();

            _updateButton.SetNotificationCount(updateCount, true);
        }

        private void disposeUpdateButton()
        {
            // A second call finds the field null and returns at once; the click handler is
            // detached before Dispose, and the event unsubscriptions run after the field is
            // cleared.
            if (_updateButton == null)
                return;

            if (_updateButton.JS != null)
            {
                _updateButton.JS.OnClick -= UpdateButton_OnClick;
            }

            _updateButton.Dispose();

            _updateButton = null;

            unsubscribeFromStoreInstallUpdates();
            unsubscribeFromUpdateAllEvents();
        }

        protected override void CreateToolbarButtons()
        {
            // The prefix is a slash followed by AppName, giving /Store, and is passed to the Home,
            // Events and Advanced icons.
            string prefix = "/" + AppName;

            //Button to Home page
            Toolbar.AddIcon("Home",
                new OzGPC_ToolbarButton("Home.svg", "Home"),
                false,
                false,
                prefix,
                OzTargetPage._blank);

            Toolbar.AddSeparator();

            // createUpdateButton stores the button in _updateButton, so the update and
            // product-list handlers only have a target after this runs.
            Toolbar.AddIcon(createUpdateButton());

            Toolbar.AddSeparator();

            Toolbar.AddIcon("Events",
                            new OzGPC_ToolbarButton("Page_Events_icon.svg", "Events"),
                            false,
                            false,
                            prefix,
                            OzTargetPage._blank);

            //Advanced section
            Toolbar.AddIcon("Advanced",
                            new OzGPC_ToolbarButton("OzGPC_SmartWelcome_Cog.svg", "Advanced"),
                            false,
                            false,
                            prefix,
                            OzTargetPage._blank);
        }

        public override string AppName
        {
            get { return "Store"; }
        }

        protected override void CreateRootPage()
        {
            //Create and sets root page
            base.CreateRootPage();

            Toolbar.SetRightContent(new OzGPC_Image("OZEKI_App_image.svg"));
        }

        public override string Icon
        {
            get { return OzAppStore.Desktop_icon; }
        }

        protected override void StartApp()
        {
            // After a new lock object is made, the steps set log sources, schedule refreshes,
            // create the OzAuthenticationProviderValmeNia instance and attach the product-list
            // handler, which StopApp detaches.
            _updateLock = new object();

            setupLogging();

            subscribeForStoreClientManager();

            startUpdateChecker();

            OzAuthenticationProviderValmeNia.CreateInstance();

            OzStoreClientManager.Instance.ProductListUpdated += StoreClientManager_ProductListUpdated;
        }

        private void setupLogging()
        {
            // Ensures the Logs/Stores folder under ZenbeNex.DataDir exists before anything logs,
            // then copies the installer's LogSource into M.LogSource and writes a boot marker
            // line.
            ZenbeNex.CreateDirIfNe(Path.Combine(ZenbeNex.DataDir, "Logs", "Stores"));

            this.M.LogSource = OzFeatureInstaller.Instance.LogSource;
            OzLogger.Log(M.LogSource, LogLevel.Information, "---------- Boot ----------");
        }

        protected override void StopApp()
        {
            unsubscribeFromStoreClientManager();

            OzStoreClientManager.Instance.ProductListUpdated -= StoreClientManager_ProductListUpdated;

            stopUpdateChecker();
        }

        private void subscribeForStoreClientManager()
        {
            // Enabled clients present now receive the installer's log sources; clients added later
            // get the same through OnItemAdded, which applies them whether or not the new client
            // is enabled.
            var storeClients = OzStoreClientManager.Instance.Select()
                .Where(st => st.Enabled)
                .Query();
            foreach (var storeClient in storeClients)
            {
                storeClient.M.LogSource = OzFeatureInstaller.Instance.LogSource;
                storeClient.LogSourceMessaging = OzFeatureInstaller.Instance.LogSourceStoreClientMessaging;
            }

            OzStoreClientManager.Instance.OnItemAdded += StoreClient_OnItemAdded;
        }

        private void StoreClient_OnItemAdded(object sender, OzEventArgs<OzStoreClient> e)
        {
            var storeClient = e.Item;
            storeClient.M.LogSource = OzFeatureInstaller.Instance.LogSource;
            storeClient.LogSourceMessaging = OzFeatureInstaller.Instance.LogSourceStoreClientMessaging;
        }

        private void unsubscribeFromStoreClientManager()
        {
            OzStoreClientManager.Instance.OnItemAdded -= StoreClient_OnItemAdded;
        }


        public static OzAppStore Instance
        {
            get 
            {
                // Double-checked locking on sync: only the first caller to win the lock constructs
                // the app, and later calls skip the lock.
                if (_instance == null)
                {
                    lock (sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzAppStore();
                        }
                    }
                }

                return _instance;
            }
        }

        private OzAppStore() { }

        protected override void SafeDispose()
        {
            // The update button and its event handlers are released before the base disposal runs.
            disposeUpdateButton();

            // must be called at the end
            base.SafeDispose();
        }

        protected sealed override void PerformInitLoadedOrCreated2(OzCreateAction createAction)
        {
            // Whichever instance runs this hook becomes the one Instance returns, including one
            // built without going through Instance; the override is sealed so subclasses cannot
            // change this.
            _instance = this;
        }
    }
}
