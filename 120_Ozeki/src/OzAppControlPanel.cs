/*
 * Defines the administrators-only Control Panel app as a lazily created singleton. CreatePages
 * builds its hidden sitemap node with a title bar, menu and toolbar, then adds the built-in pages,
 * the entity details pages and any page builders queued in RegisteredSitemapNodes. The menu links
 * reach into Page_ControlPanel_Home and Page_Help by passing their navigation panel selection
 * parameters. A static, lock-guarded SettingsPages list holds settings page types registered by
 * other code, and it does not depend on the singleton existing.
 */
using System;
using System.Collections.Generic;

namespace Ozeki
{
    public class OzAppControlPanel : OzApp
    {
        #region Fields

        public static readonly string FullUsersPageUrl = "/Control+Panel/?a=Users";
        /// <summary>
        /// Page_ControlPanel_Home.IndexB selects a navigation node only when the request URL starts
        /// with this prefix, so a request for FullUsersPageUrl, "/Control+Panel/?a=Users", fails
        /// that check.
        /// </summary>
        public static readonly string ControlPanelHome = "/Control+Panel/?a=Home";

        private static readonly object sync = new object();
        private static OzAppControlPanel _instance;
        private const string settingsPanelID = "Settings_NavigationPanel";

        public const string UsersPageUrl = "Users";
        public const string SystemSubMenu = "System&System_SelectedPanel";
        private const string General_settings = "General settings";
        private const string Connections = "Connections";
        private const string Routes = "Routes";
        private const string Users = "Users";
        private const string Serial_ports = "Serial ports";

        public const string PageName_Settings = "Settings";
        public const string PageName_Users = "Users";
        public const string PageName_SystemInformation = "System";
        public const string PageName_EntityHelp = "EntityHelp";

        #endregion Fields

        #region Properties

        public override string AppName
        {
            get
            {
                return "Control Panel";

            }
        }

        public override string Slogen
        {
            get
            {
                return "Configure your system";
            }
        }

        public override string Icon
        {
            get
            {
                return "napoleon_redchest.svg";
            }
        }

        public override string BrandName
        {
            get
            {
                return "";
            }
        }

        public override OzMessagingModeType MessagingMode
        {
            get
            {
                return OzMessagingModeType.NonMessaging;
            }
        }

        #endregion Properties

        protected override OzAppLabeling DefaultLabel()
        {
            // Returns the shared labeling singleton, so the app always reports the same product
            // name, icon and description.
            var result = OzAppLabeling_ControlPanel.Instance;


            return result;

        }

        /// <summary>
        /// Builds the app menu tree rooted at the home node and limited to the administrators
        /// group, with File, Settings and Help branches; CreatePages wraps the result in the app
        /// menu component.
        /// </summary>
        public override OzGSN CreateMenu()
        {
            OzGSN main = new OzGSN(PageName_Home)
            {
                Prefix = AppName //title part
            };
            //access rights
            var ag = OzUserGroupManager.Instance.GroupAdministrators;
            main.AllowedUserGroups.Add(ag);
            var file = main.AddChild(PageName_File, OzVisibility.Visible, "");
            file.AddChildType(PageName_Home, PageName_Home, typeof(Page_ControlPanel_Home), OzVisibility.Visible, "Home.svg");

            var system = main.AddChild("Settings", OzVisibility.Visible, "");

            system.AddChildType("Settings", General_settings, typeof(Page_ControlPanel_Home), OzVisibility.Visible, "OzGPC_SmartWelcome_Cog.svg");
            // The node key passes Settings_NavigationPanel_SelectedPanel, which
            // Page_ControlPanel_Home reads, URL-decodes and matches against node titles; here it
            // selects the node whose label text is "Connections".
            system.AddChildType("Home&Settings_NavigationPanel_SelectedPanel=" + Connections, Connections, typeof(Page_ControlPanel_Home), OzVisibility.Visible, "PowerCord_top_menu.svg");
            system.AddChildType("Home&Settings_NavigationPanel_SelectedPanel=" + Routes, Routes, typeof(Page_ControlPanel_Home), OzVisibility.Visible, "RouteLeftToRight_top_menu.svg");
            system.AddChildType("Users", UsersPageUrl, typeof(Page_ControlPanel_Home), OzVisibility.Visible, "TwoUsers_top_menu.svg");
            // The entry is hidden in the menu, but its key still sends "Serial ports" as the
            // selected panel name; if Page_ControlPanel_Home has no node with that exact title, it
            // falls back to Connections.
            system.AddChildType("Home&Settings_NavigationPanel_SelectedPanel=" + Serial_ports, Serial_ports, typeof(Page_ControlPanel_Home), OzVisibility.Hidden, "serial_ports_top_menu.svg");
            //help
            var help = main.AddChild(PageName_Help, OzVisibility.Visible, "");
            help.AddChildType(PageName_Help, PageName_Help, typeof(Page_Help), OzVisibility.Visible, "Info.svg");
            help.AddChildType(PageName_Events, PageName_Events, typeof(Page_SystemEvents), OzVisibility.Visible, "sysevents_top_menu.svg");
            AddHelp(help, typeof(Page_SystemReset), "system_reset_top_menu.svg");
            return main;
        }

        /// <summary>
        /// The node key becomes "Help&amp;Help_NavigationPanel_SelectedPanel=" plus the type's
        /// position in Page_Help.HelpPages, so the link depends on registration order, and a type
        /// not in that list gives an index of -1; the caption comes from the type's
        /// OzA_NiceTypeName.
        /// </summary>
        private void AddHelp(OzGSN helpMenu, Type type, string iconString)
        {
            helpMenu.AddChildType("Help&" + Page_Help.GetNodeUrl(type), OzA_NiceTypeName.Get(type).Name, typeof(Page_Help), OzVisibility.Visible, iconString);
        }

        public override void CreatePages()
        {
            // The root node is hidden in the site map, and its Prefix and administrators-only
            // group match the menu root built in CreateMenu.
            AppSitemap = OzSiteMap.Instance.AddChild(AppName, OzVisibility.Hidden, "");
            AppSitemap.Prefix = AppName;
            var ag = OzUserGroupManager.Instance.GroupAdministrators;
            AppSitemap.AllowedUserGroups.Add(ag);
            //title
            AppSitemap.SetTitle(new OzGPC_SessionContainer<OzGPC_TitleBarWithX> { InitParam = new object[] { this } });
            //menu
            AppSitemap.SetMenu(new OzGPC_AppMenu(CreateMenu()));
            //toolbar
            AppSitemap.SetToolbar(new OzGPC_Toolbar_AppControlPanel(this));
            createStandardPages();
            createDetailsPages();
            // Registered builders run last, after the built-in and details pages exist, so they
            // can extend the finished AppSitemap.
            createRegisteredPages();
        }

        private void createStandardPages()
        {
            AppSitemap.AddChildType(PageName_Home, typeof(Page_ControlPanel_Home), OzVisibility.Visible, "OzGPC_SmartWelcome_Cog.svg");
            AppSitemap.AddChildType(Users, typeof(Page_AuthenticationSettings), OzVisibility.Visible, "User_top_menu.svg");
            AppSitemap.AddChildType(PageName_Events, typeof(Page_SystemEvents), OzVisibility.Visible, "Info.svg");
            AppSitemap.AddChildType(PageName_Help, typeof(Page_Help), OzVisibility.Visible, "Info.svg");
            AppSitemap.AddChildType(PageName_Settings, typeof(Page_SystemSettings), OzVisibility.Visible, "Info.svg");
            createEntityHelp();
        }

        /// <summary>
        /// The entity help page is session based and, unlike the rest of the app, also open to the
        /// system users group; Ajax and websockets are turned off on its main layout.
        /// </summary>
        private void createEntityHelp()
        {
            //content from layout
            var layout = AppSitemap.AddChildLayoutType(PageName_EntityHelp, typeof(Page_EntityHelp), OzSessionType.SessionBased);
            //access rights
            var ag = OzUserGroupManager.Instance.GroupAdministrators;
            layout.AllowedUserGroups.Add(ag);
            var ag2 = OzUserGroupManager.Instance.GroupSystemUsers;
            layout.AllowedUserGroups.Add(ag2);
            var pl = layout.PageLayout as OzGPL_Main;
            pl.AjaxDisabled = true;
            pl.WebsocketDisabled = true;


        }

        private void createDetailsPages()
        {
            // Each entity type gets a details page that supports deletion; connections use the
            // custom Page_ConnectionDetails view.
            AppSitemap.AddDetailsPage<OzUser>(deletePage: true);
            AppSitemap.AddDetailsPage<OzRoutingRule>(deletePage: true);
            AppSitemap.AddDetailsPage<OzC>(typeof(Page_ConnectionDetails), deletePage: true);
            AppSitemap.AddDetailsPage<OzThreadModule>(deletePage: true);
        }

        /// <summary>
        /// Each entry is called once with AppSitemap when CreatePages runs, so builders must be
        /// added before that call.
        /// </summary>
        public List<Action<OzGSN>> RegisteredSitemapNodes { get; set; }

        private void createRegisteredPages()
        {
            foreach (var item in RegisteredSitemapNodes)
            {
                item(AppSitemap);
            }
        }




        /// <summary>
        /// Adds a settings page type under the shared lock; registering the same type twice still
        /// leaves one entry.
        /// </summary>
        public static void RegisterSettingsPage(Type s)
        {
            lock (syncSettingsPages)
            {
                if (SettingsPages.Contains(s))
                {
                    return;
                }
                SettingsPages.Add(s);
            }
        }

        /// <summary>
        /// Removes the type under the same lock; a type that was never registered is ignored.
        /// </summary>
        public static void UnRegisterSettingsPage(Type s)
        {
            lock (syncSettingsPages)
            {
                if (!SettingsPages.Contains(s))
                {
                    return;
                }
                SettingsPages.Remove(s);
            }
        }

        #region Singleton

        /// <summary>
        /// Double-checked locking: the outer null test skips the lock once the instance exists, and
        /// the inner test stops two threads that both saw null from creating two instances.
        /// </summary>
        public static OzAppControlPanel Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzAppControlPanel();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// The constructor resets the sitemap node list; settings pages registered through the static
        /// list before the singleton is created are kept.
        /// </summary>
        protected OzAppControlPanel()
        {
            RegisteredSitemapNodes = [];
        }

        #endregion Singleton

        /// <summary>
        /// Lock object shared by RegisterSettingsPage and UnRegisterSettingsPage.
        /// </summary>
        private static object syncSettingsPages = new object();
        public static List<Type> SettingsPages = [];
    }
}
