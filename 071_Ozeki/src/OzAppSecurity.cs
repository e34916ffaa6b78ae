/*
 * Defines the Security app: one shared instance, its name, icon, configuration manager, messaging
 * mode and label, and the page tree it builds. CreatePages is where the UI is set up. It adds a
 * hidden sitemap node that only the administrators group may open and gives that node a title bar,
 * a menu and a toolbar. It then hangs the File pages, the certificate details page and the
 * Help/About page beneath it. Every helper works on AppSitemap, so they must run after CreatePages
 * has assigned it.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzAppSecurity", Namespace = "Ozeki")]
    public class OzAppSecurity : OzApp
    {
        /// <summary>
        /// Lock object that guards the first creation of the shared instance in Instance.
        /// </summary>
        private static readonly object sync = new object();

        /// <summary>
        /// Icon file used both for the app itself and for the Home entry under File.
        /// </summary>
        public const string Desktop_icon = "OzAppCertManager_desktop.svg";

        /// <summary>
        /// Sitemap names under which addStandardPages registers the File pages.
        /// </summary>
        public const string PageName_HTTPS = "Https";
        public const string PageName_Crypt = "Crypt";
        public const string PageName_Hash = "Hash";
        public const string PageName_Config = "Configuration";
        public const string PageName_Log = "Log";
        public const string PageName_Sign = "Sign";


        //https://csharpindepth.com/Articles/Singleton
        #region Singleton
        private static OzAppSecurity _instance;
        /// <summary>
        /// Double-checked locking. The unlocked null test skips the lock once an instance exists.
        /// The second test inside the lock stops two threads that both saw null from each building
        /// an instance.
        /// </summary>
        public static OzAppSecurity Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzAppSecurity();
                        }
                    }
                }

                return _instance;
            }
        }

        private OzAppSecurity()
        {

        }
        #endregion

        /// <summary>
        /// When the framework finishes loading or creating an instance, that instance replaces the
        /// cached one. From then on Instance returns it, even if another one was built earlier
        /// through the private constructor.
        /// </summary>
        protected sealed override void PerformInitLoadedOrCreated2(OzCreateAction createAction)
        {
            _instance = this;
        }

        public override string AppName => "Security";

        public override string Slogen => "";

        public override string Icon => Desktop_icon;

        public override OzItemManager<OzConf> GetConfigManager() => OzSecurityConfigManager.Instance;

        public override OzMessagingModeType MessagingMode => OzMessagingModeType.Mod_Execute_Normal;

        protected override OzAppLabeling DefaultLabel()
        {
            return OzAppLabeling_Security.Instance;
        }

        /// <summary>
        /// AppSitemap is assigned first because every later call, including the add helpers, works
        /// on it. The node stays hidden from navigation, and AllowedUserGroups limits it to
        /// administrators.
        /// </summary>
        public override void CreatePages()
        {
            AppSitemap = OzSiteMap.Instance.AddChild(AppName, OzVisibility.Hidden, "");
            AppSitemap.Prefix = AppName;
            AppSitemap.AllowedUserGroups.Add(OzUserGroupManager.Instance.GroupAdministrators);
            // The title bar is wrapped in a session container, and InitParam hands this app to the
            // title bar it holds.
            OzGPC_SessionContainer<OzGPC_TitleBarWithX> titleBar = new OzGPC_SessionContainer<OzGPC_TitleBarWithX>();
            titleBar.InitParam = new object[] { this };
            AppSitemap.SetTitle(titleBar);

            //Add appDefaultMenu
            AppSitemap.SetMenu(new OzGPC_AppMenu(CreateMenu()));

            //add the app toolbar during the pagecreation
            this.AppSitemap.SetToolbar(new OzGPC_ToolbarForSecurity(this));

            //add pages
            addStandardPages();
            addDetailsPages();
            addAboutPage();
        }

        /// <summary>
        /// Each File entry pairs a sitemap name with the page type to create and an icon. Home
        /// reuses the app's desktop icon.
        /// </summary>
        private void addStandardPages()
        {
            OzGSN fileGSN = AppSitemap.AddChild("File", OzVisibility.Visible, "");
            fileGSN.AddChildType("Home", typeof(Page_Cert), OzVisibility.Visible, Desktop_icon);
            fileGSN.AddChildType(PageName_HTTPS, typeof(Page_Https), OzVisibility.Visible, "Lock_www_toolbar.svg");
            fileGSN.AddChildType(PageName_Sign, typeof(Page_Sign), OzVisibility.Visible, "Signature_toolbar.svg");
            fileGSN.AddChildType(PageName_Hash, typeof(Page_Hash), OzVisibility.Visible, "Axe_toolbar.svg");
            fileGSN.AddChildType(PageName_Crypt, typeof(Page_Encryption), OzVisibility.Visible, "IOIOI_top_menu.svg");
        }

        private void addDetailsPages()
        {
            // Registers a details page for OzCertificate items directly under the app node.
            AppSitemap.AddDetailsPage<OzCertificate>(true);
        }

        private void addAboutPage()
        {
            // The About page receives this app through its init parameters, the same way the title
            // bar does.
            var HelpGSN = AppSitemap.AddChild("Help", OzVisibility.Visible);
            HelpGSN.AddChildTypeWithInitParam("About", typeof(Page_About), new object[] { this }, OzVisibility.Visible, "OzekiLogo_top_menu.svg");
        }


    }
}
