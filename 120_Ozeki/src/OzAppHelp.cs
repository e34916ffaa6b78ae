/*
 * Provides the Help application as one lazily created shared instance and builds its site map,
 * menu and toolbar. CreatePages first registers the About navigation-panel page types in the
 * static AboutPages list. It then derives the About URL fragments from their positions in that
 * list, and adds the app node with its title, menu, password, two-factor, About and remote access
 * children. Page_HelpApp_About reads the same list as its panel list, so list order equals panel
 * index. A single lock object guards both instance creation and list changes.
 */
using System;
using System.Collections.Generic;

namespace Ozeki
{
    public class OzAppHelp : OzApp
    {
        public const string Desktop_icon = "Info.svg";
        private static OzAppHelp _instance;

        /// <summary>
        /// Double-checked creation: the outer null test skips the lock once the instance exists,
        /// and the inner test stops two threads that both passed the outer test from creating two
        /// instances.
        /// </summary>
        public static OzAppHelp Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzAppHelp();
                        }
                    }
                }

                return _instance;
            }
        }

        public const string PageName_Search = "Search";
        public const string Icon_Search = "magnifier.svg";

        public const string PageName_Password = "Password";
        public const string PageName_2FA = "2FA";

        /// <summary>
        /// These three fragments are null until CreatePages fills them with "About&amp;" plus the
        /// panel query built from the page's AboutPages position.
        /// </summary>
        public string PageName_HelpAbout;
        public string PageName_HelpRemoteAccess;
        public string PageName_Help_Connections;

        public OzGSN AboutPage;
        public OzGSN RemoteAccessPage;

        private OzAppHelp()
        {
        }

        public override string AppName => PageName_Help;
        public override string BrandName => String.Empty;

        public override string Icon => Desktop_icon;


        /// <summary>
        /// Example: an AppName of "Help" gives "/Help/?a=About"; the name is URL-encoded so spaces
        /// or symbols in it keep the path valid.
        /// </summary>
        public override string HomeURL => $"/{OzHttpUtility.UrlEncode(AppName)}/?a=About";

        public override OzMessagingModeType MessagingMode => OzMessagingModeType.NonMessaging;

        public override OzGSN CreateMenu()
        {
            var m = new OzGSN(PageName_Home);
            m.Prefix = AppName;

            var mf = m.AddChild(PageName_File, OzVisibility.Visible, "");
            mf.AddChildType(PageName_Password, typeof(Page_ChangePassword), OzVisibility.Visible, "passw_change_top_menu.svg");
            mf.AddChildType(PageName_2FA, typeof(Page_TwoFactorSetup), OzVisibility.Visible, "lock-locked.svg");
            // The literal panel 1 selects the remote access panel only while Page_RemoteAccess is
            // the second type in AboutPages, as registerHelpAboutNavpanelPages registers it on an
            // empty list.
            mf.AddLink("Remote access",
                "/?a=About&About_NavigationPanel_SelectedPanel=1" + CyneTraStrings.NoCacheRandomString(),
                "OzGPC_RemoteAccessPage_icon.svg", OzTargetPage._self);
            var mHelp = m.AddChild(PageName_Help, OzVisibility.Visible, "");
            mHelp.AddChildType(PageName_About, typeof(Page_HelpApp_About), OzVisibility.Visible, "OzekiLogo_top_menu.svg");

            return m;
        }

        protected override void SetupAccess()
        {
            AppSitemap.AllowedUserGroups.Add(OzUserGroupManager.Instance.GroupSystemUsers);
        }


        public override void CreatePages()
        {
            // GetNodeUrl takes the panel index from the position of the type in AboutPages, so
            // these URLs depend on registration order and the pages are registered first.
            registerHelpAboutNavpanelPages();
            PageName_HelpAbout =
                "About&" + Page_HelpApp_About.GetNodeUrl(typeof(Page_About));
            PageName_HelpRemoteAccess =
                "About&" + Page_HelpApp_About.GetNodeUrl(typeof(Page_RemoteAccess));
            PageName_Help_Connections =
                "About&" + Page_HelpApp_About.GetNodeUrl(typeof(Page_CHelp));

            AppSitemap = OzSiteMap.Instance.AddChild(AppName);
            AppSitemap.Prefix = AppName;

            AppSitemap.SetTitle(new OzGPC_SessionContainer<OzGPC_TitleBarWithX> { InitParam = new[] { this } });
            AppSitemap.SetMenu(new OzGPC_AppMenu(CreateMenu()));

            // Password and 2FA nodes get no extra groups here, so they are reachable by whoever
            // the app node allows.
            AppSitemap.AddChildType(PageName_Password, typeof(Page_ChangePassword));
            AppSitemap.AddChildType(PageName_2FA, typeof(Page_TwoFactorSetup));
            AboutPage = AppSitemap.AddChildType(PageName_About, typeof(Page_HelpApp_About));
            // About and remote access nodes add the Administrators group on top of the system
            // users allowed on the app node.
            AboutPage.AllowedUserGroups.Add(OzUserGroupManager.Instance.GroupAdministrators);

            // This node is keyed by the "About&...SelectedPanel=..." fragment rather than a plain
            // name, so the fragment must already be computed above.
            RemoteAccessPage = AppSitemap.AddChildType(PageName_HelpRemoteAccess, typeof(Page_RemoteAccess));
            RemoteAccessPage.AllowedUserGroups.Add(OzUserGroupManager.Instance.GroupAdministrators);

            CreateToolbarButtons();
        }

        protected override void CreateToolbarButtons()
        {
            var container = new OzGPC_SessionContainerWithType(typeof(OzGPC_Toolbar_Help));
            AppSitemap.SetToolbar(container);
        }

        /// <summary>
        /// On an empty list this order gives the panel indexes About 0, RemoteAccess 1, CHelp 2 and
        /// Memory 3.
        /// </summary>
        private void registerHelpAboutNavpanelPages()
        {
            RegisterAboutPage(typeof(Page_About));
            RegisterAboutPage(typeof(Page_RemoteAccess));
            RegisterAboutPage(typeof(Page_CHelp));
            RegisterAboutPage(typeof(Page_Memory));
        }

        private static readonly object _sync = new object();
        /// <summary>
        /// Shared by every caller; a type's position is its panel index, and a type appears at most
        /// once.
        /// </summary>
        public static List<Type> AboutPages = new List<Type>();

        /// <summary>
        /// A type already present keeps its first position, so repeated registrations never shift
        /// the indexes that existing URLs point to.
        /// </summary>
        public static void RegisterAboutPage(Type s)
        {
            lock (_sync)
            {
                if (!AboutPages.Contains(s))
                {
                    AboutPages.Add(s);
                }
            }
        }
    }
}
