/*
 * Registers the cluster application with the host framework: it supplies product identity values,
 * builds the site map of cluster pages, and drives the cluster services through the app lifecycle.
 * CreateApp sets the alert manager and releases the shared cluster IP. StartApp then starts the
 * synchronized-folder manager, the boot timer, the keep-alive manager and the HTTP server. StopApp
 * stops those and releases the cluster IP again. The object is reached through Instance, which is
 * either set by the framework's load/create hook or created lazily.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// OzApp extension with custom settings.
    /// </summary>
    [DataContract(Name = "OzAppCluster", Namespace = "Ozeki")]
    public class OzAppCluster : OzApp
    {

        /// <summary>
        /// Icon file name returned by the Icon property.
        /// </summary>
        public const string Desktop_icon = "OzAppCluster_desktop.svg";
        /// <summary>
        /// These names are the site map entry titles, and the cluster widgets link to pages by the
        /// same text (for example ?a=Computers and ?a=Synchronized services), so renaming one here
        /// breaks those links.
        /// </summary>
        public const string PageName_Computers = "Computers";
        public const string PageName_SynchronizedServices = "Synchronized services";
        public const string PageName_SynchronizedFolders = "Synchronized files";
        public const string PageName_Alerts = "Alerts";
        public const string PageName_ClusterIPAddress = "Cluster IP address";
        public const string PageName_BootDelay = "Cluster boot delay";

        #region Product details

        public override string ProductCode
        {
            get { return "OZ2CLU"; }
        }

        /// <summary>
        /// AppName is also the site map root title and prefix, and the cluster widgets URL-encode
        /// it into their link paths.
        /// </summary>
        public override string AppName
        {
            get { return "Cluster"; }
        }

        public override string Slogen
        {
            get { return ""; }
        }

        public override string Icon
        {
            get
            {
                return Desktop_icon;
            }
        }
        #endregion

        #region Instance
        /// <summary>
        /// Lock for the lazy creation in Instance; _instance can also be assigned by
        /// PerformInitLoadedOrCreated2.
        /// </summary>
        private static readonly object sync = new object();
        private static OzAppCluster _instance;
        
        #endregion

        /// <summary>
        /// Called once the framework has loaded or created this app object; it records this object
        /// as the shared instance so Instance returns it instead of building another one.
        /// </summary>
        protected sealed override void PerformInitLoadedOrCreated2(OzCreateAction createAction)
        {
            _instance=this;
        }
        public static OzAppCluster Instance  
        {
            get 
            { 
                // Double-checked lock: the outer test avoids locking once the instance exists, and
                // the inner test stops two threads that both saw null from each creating an
                // object.
                if(_instance == null) 
                {
                    lock(sync)
                    {
                        if(_instance == null)
                            _instance = new OzAppCluster();
                    }
                }                 
                return OzAppCluster._instance; 
            } 
        }        
        /// <summary>
        /// Private, so outside code can only obtain the object through Instance.
        /// </summary>
        private OzAppCluster() {}

        /// <summary>
        /// Cluster settings are held by the config manager singleton, which persists them under the
        /// Config/Cluster path with the clustersetting_ prefix.
        /// </summary>
        public override OzItemManager<OzConf> GetConfigManager()
        {
            return OzAppClusterConfigManager.Instance;
        }

        protected override bool IsLogToFile()
        {
            // Return true if this APP should log to file as well. In that case you don't have to repeat logging in the APP, it will automatically be done from now on.
            return true;
        }

        public override void CreatePages()
        {
            #region Site map
            // The root entry is hidden. It carries the title bar, which receives this app as its
            // init parameter, along with the menu and the cluster toolbar. The File and
            // Configuration children hold the pages users actually open.
            AppSitemap = OzSiteMap.Instance.AddChild(AppName, OzVisibility.Hidden, "");
            AppSitemap.Prefix = AppName;
            OzGPC_SessionContainer<OzGPC_TitleBarWithX> titleBar = new OzGPC_SessionContainer<OzGPC_TitleBarWithX>();
            titleBar.InitParam = new object[] { this };
            AppSitemap.SetTitle(titleBar);
            AppSitemap.SetMenu(new OzGPC_AppMenu(CreateMenu()));
            AppSitemap.SetToolbar(new OzGPC_ToolbarForCluster(this, null));

            AppSitemap.AddChild("File", OzVisibility.Visible, "").
                        AddChildType("Home", typeof(Page_Cluster_Home), OzVisibility.Visible, "Home.svg", OzSessionType.Normal);
            OzGSN sconfig = AppSitemap.AddChild("Configuration", OzVisibility.Visible, "");
            // The Configuration pages are added in this order: IP address, boot delay, computers,
            // services, files, alerts.
            sconfig.AddChildType(PageName_ClusterIPAddress, typeof(Page_ClusterIPAddress), OzVisibility.Visible, "ClusterIP_top_menu.png", OzSessionType.Normal);
            sconfig.AddChildType(PageName_BootDelay, typeof(OzGPC_BootDelay), OzVisibility.Visible, "BootDelay_top_menu.png", OzSessionType.Normal);
            sconfig.AddChildType(PageName_Computers, typeof(Page_ClusterComputers), OzVisibility.Visible, "LCDMonitor_top_menu.svg", OzSessionType.Normal);
            sconfig.AddChildType(PageName_SynchronizedServices, typeof(Page_ServiceSelector), OzVisibility.Visible, "Wrench_top_menu.svg", OzSessionType.Normal);
            sconfig.AddChildType(PageName_SynchronizedFolders, typeof(OzGPC_SynchronizedFolders), OzVisibility.Visible, "Floppy_top_menu.svg", OzSessionType.Normal);
            
            sconfig.AddChildType(PageName_Alerts, typeof(Page_Alert), OzVisibility.Visible, "Alerts_top_menu.png", OzSessionType.Normal);
            // Adds a details page for cluster alert items, alongside the Alerts list page added
            // above.
            AppSitemap.AddDetailsPage<OzClusterAlert>(true);
            #endregion Site map

        }

        /// <summary>
        /// Releasing the cluster IP at creation means the node starts without holding the shared
        /// address.
        /// </summary>
        protected override void CreateApp()
        {

            AlertManager = OzClusterAlertManager.Instance;
            OzClusterNetwork.Instance.ReleaseClusterIP();
        }

        protected override void StartApp()
        {
            // The starter's log source is set before anything is started, so its messages go to
            // this app's log.
            DormeTorStarter.LogSource = this.LogSource;
            OzSynchronizedFolderManager.CreateInstance();
            OzClusterManager.Instance.StartBootTimer();

            OzClusterKeepAliveManager.Instance.Start();
            OzClusterHTTPServer.Instance.Start();
        }



        /// <summary>
        /// Stops in a fixed order: keep-alive and the HTTP server first, then the cluster manager's
        /// program-stop handling, and the shared IP is released last.
        /// </summary>
        protected override void StopApp()
        {
            OzClusterKeepAliveManager.Instance.Stop();
            OzClusterHTTPServer.Instance.Stop();
            OzClusterManager.Instance.ProgramStop();


            OzClusterNetwork.Instance.ReleaseClusterIP();
        }

        #region OzApp users

        /// <summary>
        /// Set in CreateApp to the alert manager singleton; null before that.
        /// </summary>
        public OzClusterAlertManager AlertManager;


        #endregion OzApp users

    }
}
