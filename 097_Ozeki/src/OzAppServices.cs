/*
 * Defines the services app: its name, icon and messaging mode, its default label, and the page
 * tree it registers. CreatePages hangs a hidden node off the site map root and limits it to
 * administrators. It then attaches a title bar, menu and toolbar before adding pages under it. The
 * page names declared here are shared with the toolbar, which links to pages by these same
 * strings.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = nameof(OzAppServices), Namespace = "Ozeki")]
    public class OzAppServices : OzApp
    {
        public const string Desktop_Icon = "cog.svg";
        private static readonly object _sync = new object();
        private static OzAppServices _instance;
        /// <summary>
        /// These strings become both sitemap page names and toolbar link targets, so renaming one
        /// changes both places.
        /// </summary>
        public const string PageName_Services_Home = "Home";
        public const string PageName_Services_Authentication = "Authentication";
        public const string PageName_Services_Users = "User list";
        public const string PageName_Services_About = "About";

        public override string AppName { get => "Services"; }

        public override string Slogen { get => "Provide services to users"; }

        public override string Icon { get => Desktop_Icon; }
        public override string BrandName { get => string.Empty; }

        public override OzMessagingModeType MessagingMode { get => OzMessagingModeType.Mod_Execute_Normal; }
        protected override OzAppLabeling DefaultLabel()
        {
            return OzAppLabeling_Services.Instance;
        }

        public static OzAppServices Instance
        {
            get
            {
                if (_instance == null)
                    lock (_sync)
                        if (_instance == null)
                            _instance = new OzAppServices();
                return _instance;
            }
        }

        /// <summary>
        /// Replaces whatever Instance built lazily with the object the framework loaded or created,
        /// so later Instance calls return that object.
        /// </summary>
        protected sealed override void PerformInitLoadedOrCreated2(OzCreateAction createAction)
        {
            _instance = this;
        }

        public override void CreatePages()
        {
            AppSitemap = OzSiteMap.Instance.AddChild(AppName, OzVisibility.Hidden, string.Empty);
            AppSitemap.Prefix = AppName;
            AppSitemap.AllowedUserGroups.Add(OzUserGroupManager.Instance.GroupAdministrators);
            var titleContainer = new OzGPC_SessionContainer<OzGPC_TitleBarWithX>();
            // The title bar, and later the About page, receive this app as their initialization
            // parameter.
            titleContainer.InitParam = new OzAppServices[] { this };
            AppSitemap.SetTitle(titleContainer);
            AppSitemap.SetMenu(new OzGPC_AppMenu(CreateMenu()));
            AppSitemap.SetToolbar(new OzGPC_ToolbarForServices());

            var sitemap_services = AppSitemap.AddChild("File", OzVisibility.Visible, string.Empty);
            sitemap_services.AddChildType(PageName_Services_Home, typeof(Page_Services), OzVisibility.Visible, "Home.svg", OzSessionType.Services);
            sitemap_services.AddChildType(PageName_Services_Authentication, typeof(Page_Manager<OzAuthenticationProvider>), OzVisibility.Visible, "Authentication_top_menu.svg", OzSessionType.Services);

            var sitemap_help = AppSitemap.AddChild("Help", OzVisibility.Visible, string.Empty);
            sitemap_help.AddChildTypeWithInitParam(PageName_Services_About, typeof(Page_About), new OzAppServices[] { this }, OzVisibility.Visible, "OzekiLogo_top_menu.svg", OzSessionType.Services);

            // The user list sits directly under the hidden root with no menu entry, so the
            // toolbar's Users button is how it is reached.
            AppSitemap.AddChildType(PageName_Services_Users, typeof(Page_Users), OzVisibility.Hidden, string.Empty, OzSessionType.Services);

            // Registers a details page for OzSrv entries, the item type listed on the Home page.
            AppSitemap.AddDetailsPage<OzSrv>(true);
        }
    }
}
