using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ozeki.GUI.Elements;
using System.IO;
using Ozeki.GUI.Common;

namespace Ozeki
{

    /// <summary>
    /// Displays the start menu in desktop.
    /// </summary>
    [OzA_Model(typeof(OzGPC_StartMenu_Model), "WindowsMenu")]
    public class OzGPC_StartMenu : OzGPC_MenuResponsive
    {
        /// <summary>
        /// Store the authenticated user's username when the Desktop loads.
        /// </summary>
        string _userID;

        OzGPC_WindowsStartButton _menu;
        OzGPC_MobileStartButton _mobileMenu;

        /// <summary>
        /// The resource key of the icon used for the programs menu
        /// </summary>
        public const string Programs_icon = "SmartDevices_toolbar.svg";

        /// <summary>
        /// The resource key of the icon used for the control panel menu item
        /// </summary>
        public const string ControlPanel_icon = "napoleon_redchest.svg";
        /// <summary>
        /// The resource key of the icon used for the desktop menu item
        /// </summary>
        public const string Desktop_icon = "StartMenu_Desktop_icon.svg";
        /// <summary>
        /// The resource key of the icon used for the help menu
        /// </summary>
        public const string Help_icon = "Info.svg";
        /// <summary>
        /// The resource key of the icon used for the log out menu item
        /// </summary>
        public const string Logout_icon = "exit_icon.svg";
        /// <summary>
        /// Stores whether the programs menu has been initialized. It can be only intialized once,
        /// because the parent sitemap GUIDs are internal dependencies.
        /// </summary>
        bool _initedProgramsMenu = false;
        /// <summary>
        /// This is the root GUID of the Programs directory in the start menu.
        /// All registered menu items are placed under this GUID.
        /// </summary>
        OzGSN _programsGSN;
        /// <summary>
        /// Add all menu items to this static list to display external links in the Help section of the Desktop's start menu.
        /// </summary>
        static List<OzStartMenuItem> _startMenuItems;

        /// <summary>
        /// The path of the user's start menu.
        /// </summary>
        string _startMenuPath;
        /// <summary>
        /// The path of the directory in the user's start menu that contains links to Programs.
        /// </summary>
        string _startMenuProgramsPath;

        /// <summary>
        /// Overrides the base HeadElements method and adds script and stylesheet references.
        /// </summary>
        protected override List<OzHtmlHead> HeadElements()
        {
            List<OzHtmlHead> res = base.HeadElements();

            res.Add(new OzHtmlHead_CSS("StartMenu.css"));
            res.Add(new OzHtmlHead_Script("StartMenu.js"));

            return res;
        }
        /// <summary>
        /// Builds the start menu at most once per instance, in a fixed order: Programs first, then
        /// Control Panel and Desktop, then Help, then Log out, with separators between the groups.
        /// </summary>
        private void addMenuItems(OzHttpRequestParams r)
        {
          
            // Once built, later calls return at once, so the menu is never filled twice with
            // duplicate items.
            if (_initedProgramsMenu) return;
            // Without a programs path the method returns before setting the flag, so a later call
            // can still build the menu.
            if (string.IsNullOrEmpty(_startMenuProgramsPath)) return;  //< no start menu programs path
               
            //Programs
            addPrograms(r);                   

            //Control
            _menu.AddSeparator();
            addControlPanel(r);
            addDesktop();


            //Help
            _menu.AddSeparator();
            addHelpItems(r);

            //Logout
            _menu.AddSeparator();            
            addLogout();


            // Set only after every group has been added; an exception in any step leaves the flag
            // false.
            _initedProgramsMenu = true;
        }

        /// <summary>
        /// Immediately after the first logon, when the start menu page shows up, the list of
        /// applications the user is allowed to use are loaded.
        /// </summary>        
        public override void IndexB(OzHttpRequestParams r)
        {
            // Only the first request that carries a user fills the menu; later requests from
            // another user in the same instance keep the first user's menu and permissions.
            if (string.IsNullOrEmpty(_userID))
            {
                _userID = r.Session.UserID;
                // The directories must exist and both paths must be set before addMenuItems,
                // because it returns early when the programs path is empty.
                createStartMenuDirectoriesInFileSystem(r.Session.UserID);
                addMenuItems(r);
            }
        }
        
        /// <summary>
        /// This function is empty, because there are currently no menu items the administrator could choose from.
        /// </summary>
        /// <param name="requestParams">The parameters of the HTTP request that has been received.</param>
        protected override void CreateMenu(OzHttpRequestParams requestParams = null)
        {
        }

        #region Programs

        /// <summary>
        /// Each shortcut file is added on its own, so one bad file is logged and skipped instead of
        /// stopping the rest of the Programs list.
        /// </summary>
        private void populatePrograms(OzHttpRequestParams r)
        {
            //add shortcut links

            List<string> programsFilesInStartMenu = ZenbeNex.ListFilesRecursive(_startMenuProgramsPath);
            string userID = r.Session.UserID;

            foreach (string f in programsFilesInStartMenu)
            {
                try
                {
                    AddAppToProgramsFromFile(f, userID);
                }
                catch (Exception x)
                {
                    OzLogger.Log(OzFeatureDesktop.Instance.LogSource, LogLevel.Error, "Cannot add to start menu / programs: '" + f + "'. " + x.Message);
                }
            }
        }
        /// <summary>
        /// Checks a shortcut.
        /// </summary>
        /// <param name="x">The ozeki managed item.</param>
        /// <param name="url">The URL the shortcut links to.</param>
        private bool CheckShortCut(OzC x, string url)
        {
            // Only OzApp items can match a shortcut; any other item type never matches.
            OzApp a = x as OzApp;
            if (a == null)
            {
                return false;
            }

            if (a.ShortCut == null)
            {
                // Creates the app's shortcut on first comparison so that ReferredURL can be read
                // below.
                a.CreateShortCut();
            }

            return a.ShortCut.ReferredURL == url;
        }
        /// <summary>
        /// Adds one shortcut file to both the desktop and the mobile menu, only when it refers to
        /// an installed app with a sitemap the user may view.
        /// </summary>
        private void AddAppToProgramsFromFile(string file, string userID)
        {

            string url;
            if (this._menu == null) return;
            using (OzDesktopShortcut link = new OzDesktopShortcut(file))
            {
                if (string.IsNullOrEmpty(link.ReferredURL)) return;

                url = link.ReferredURL;
                // The first installed app whose own shortcut URL equals the file's URL is taken;
                // later duplicates are ignored.
                OzApp referredApp = OzAppMan_Installed.Instance.FirstOrDefault((x) => CheckShortCut(x, url)) as OzApp;
                if(referredApp == null) return;

                if (referredApp.AppSitemap == null)
                {  
                    return;
                }

                if (!referredApp.AppSitemap.CanView(userID))
                    return;

                // The menu links to the app's HomeURL, not to the URL stored in the file.
                url = referredApp.HomeURL;

                // The display name is the path relative to the programs directory with forward
                // slashes, for example "\Tools\Editor.lnk" becomes "/Tools/Editor" and the GSN
                // "Programs/Tools/Editor".
                string dn = file.Replace(_startMenuProgramsPath, string.Empty);
                dn = dn.Replace("\\", "/");

                // Strips the 4-character ".lnk" extension; the check is case-sensitive, so ".LNK"
                // stays.
                if (dn.EndsWith(".lnk")) dn = dn.Remove(dn.Length - 4, 4);

                OzGSN gsn = new OzGSN("Programs" + dn);

                string icon = link.SRC;

                // Subdirectories in the file path become nested submenus under the Programs root.
                this._menu.AddChild(this._programsGSN, gsn, url, icon, null, null, "Home/");
                this._mobileMenu.AddAppLink(dn, url, icon, referredApp);
            }
        }

        /// <summary>
        /// Creates the programs directory in the start menu.
        /// </summary>
        private void addPrograms(OzHttpRequestParams r)
        {
            _programsGSN = new OzGSN("Programs");
            _menu.AddChild(null, _programsGSN, "", "", null, null, "Home/");

            populatePrograms(r);

            // Takes index 0 because the Programs root is the first child added to the menu; adding
            // anything to the menu before addPrograms would style the wrong item.
            OzGPC_SubMenuItem item = (this._menu.Model.ItemsCopy[0] as OzGPC_SubMenuItem);

            if (item != null)
            {
                item.SetIcon(Programs_icon);
                item.MenuNameLabel.CSS.Text.FontWeight = OzFontWeight.Bold;
                item.MenuNameLabel.CSSUpdate();
            }
        }
        /// <summary>
        /// Adds a link in the start menu to a file on the server's disk.
        /// </summary>
        /// <param name="name">The name of the link.</param>
        /// <param name="icon">The resource path of an image icon file.</param>
        public void AddLink(string name, string icon = "")
        {
            // Calls the overload with an empty URL, so the item has no link target.
            this.AddLink(name, "", icon);
        }
        /// <summary>
        /// Adds a direct link in the start menu, that is after the Control Panel/ Desktop link,
        /// with an optional icon.
        /// </summary>
        /// <param name="name">The name or label of the link.</param>
        /// <param name="url">The page's URL to link to.</param>
        /// <param name="icon">The resource key of the image icon file.</param>
        public OzGSN AddLink(string name, string url, string icon = "")
        {
            
            // The name may contain "/" to place the item in a submenu, as "Help/..." does below.
            OzGSN gsn = new OzGSN(name, url);

            this._menu.AddChild(null, gsn, url, icon, null, null, "Home/");

            return gsn;
        }

        #endregion

        #region ControlPanel

        private void addControlPanel(OzHttpRequestParams r)
        {
            // Users who may not view the Control Panel get no link to it.
            if (!OzAppControlPanel.Instance.AppSitemap.CanView(r.Session.UserID)) return;

            string url = OzAppControlPanel.Instance.HomeURL;
            string icon = ControlPanel_icon;
            string text = OzAppControlPanel.Instance.AppName;
            this.AddLink(text, url, icon);
            this._mobileMenu.AddMainLink(text, url, icon);
            
        }

        private void addDesktop()
        {
            string text = "Desktop";
            // The random suffix stops the browser from serving a cached Desktop page.
            string url = "/?a=" + text + CyneTraStrings.NoCacheRandomString();
            string icon = Desktop_icon;
            this.AddLink(text, url, icon);
            this._mobileMenu.AddMainLink(text, url, icon);            
        }
        #endregion

        /// <summary>
        /// Other software parts can add links to the Desktop's start menu.
        /// Store the registered items in this list when AddMenuItems is called by the application.
        /// This data will be used in the Help menu.
        /// </summary>
        public static List<OzStartMenuItem> StartMenuItems
        {
            // Created on first access; the list is static and shared by every start menu in the
            // process.
            get
            {
                if (_startMenuItems == null)
                    _startMenuItems = new List<OzStartMenuItem>();

                return _startMenuItems;
            }
        }
        
        /// <summary>
        /// Adds the Help group only when the help app has a sitemap the user may view; the order is
        /// password, two-factor, remote access, registered items, then About.
        /// </summary>
        private void addHelpItems(OzHttpRequestParams r)
        {                        
            OzGSN gsn = OzAppHelp.Instance.AppSitemap;
            if (gsn == null) return;

            if (!gsn.CanView(r.Session.UserID)) return;

            //Create the parent item 'Help'
            this.AddLink("Help", Help_icon);

            //Create the items                            
            AddChangePassword();
            AddSetUpTwoFactorAuthentication(r);            
            AddSeparator();

            //Remote Access
            AddRemoteAccessPage(r);


            //Add items in response to registered items, in the form of: Help/subpage1, Help/subpage2...
            addRegisteredHelpMenuItems(r);

            AddAboutPage(r);
        }

        private void AddRemoteAccessPage(OzHttpRequestParams r)
        {
            if (!OzAppHelp.Instance.RemoteAccessPage.CanView(r.Session.UserID)) return;
            AddHelp(OzAppHelp.Instance.AppName, OzAppHelp.Instance.PageName_HelpRemoteAccess, typeof(Page_RemoteAccess));
        }

        private void AddAboutPage(OzHttpRequestParams r)
        {
            if (!OzAppHelp.Instance.AboutPage.CanView(r.Session.UserID)) return;
            AddSeparator();
            AddHelp(OzAppHelp.Instance.AppName, OzAppHelp.Instance.PageName_HelpAbout, typeof(Page_About));
        }

        private void AddChangePassword()
        {
            string url = "/Help/?a=Password" + CyneTraStrings.NoCacheRandomString();
            string icon = "passw_change_top_menu.svg";
            // The separator is added to the returned GSN, so it follows this item inside the Help
            // submenu.
            this.AddLink("Help/Change password", url, icon).AddSeparator();
            _mobileMenu.AddHelpLink("Change password", url, icon);
        }

        private void AddSetUpTwoFactorAuthentication(OzHttpRequestParams r)
        {
            // Two-factor setup is offered only when the user's connection supports it.
            if (!OzPowerTwoFactorAuth.IsConnectionSupported(r.Session.UserID)) return;
            string url = "/Help/?a=2FA" + CyneTraStrings.NoCacheRandomString();
            string icon = "lock-locked.svg";
            this.AddLink("Help/Set up Two-Factor Authentication", url, icon).AddSeparator();
            _mobileMenu.AddHelpLink("Set up Two-Factor Authentication", url, icon);
        }

        private void addRegisteredHelpMenuItems(OzHttpRequestParams r)
        {
            // No registered items means nothing to add; the list is never created here.
            if (_startMenuItems == null) return;
          
            // Only registered items whose name begins with "Help/" are shown here; others are
            // ignored.
            foreach (OzStartMenuItem item in _startMenuItems.Where((x) => { return x.Name.StartsWith("Help/"); }))
            {
                // Items without a GSN are skipped, so registering one needs a GSN for it to
                // appear.
                if (item.GSN != null && item.GSN.CanView(r.Session.UserID))
                {
                    AddHelp(item.Name, item.Link, item.Icon);
                }
            }
        }
        private void AddHelp(string appName, string link, Type type)
        {
            string name = OzA_NiceTypeName.Get(type).Name;
            // The app name is URL-encoded because it forms a path segment, for example
            // "/Help/?a=About".
            string _url = "/" + OzHttpUtility.UrlEncode(appName) + "/?a=" + link;

            string icon = OzEntityDescription.GetIcon(type);
            this.AddLink("Help/" + name, _url, icon);
            _mobileMenu.AddHelpLink(name, _url, icon);
        }

        private void AddHelp(string name, string link, string icon)
        {
            this.AddLink(name, link, icon);
            _mobileMenu.AddHelpLink(name, link, icon);
        }


        private void addLogout()
        {
            string text = "Log out";
            // The Logout=true flag on the login page ends the session; the random suffix avoids a
            // cached response.
            string url = "/?a=Login&Logout=true" + CyneTraStrings.NoCacheRandomString();
            string icon = Logout_icon;
            this.AddLink(text, url, icon);
            this._mobileMenu.AddMainLink(text, url, icon);
        }

        //---------------------------------------------------------------------- 
        
        /// <summary>
        /// Constructor
        /// </summary>
        public OzGPC_StartMenu() : base(0)
        {

            // The desktop menu hides on small screens and the mobile button takes its place; both
            // are filled with the same links.
            _menu = new OzGPC_WindowsStartButton();
            _menu.HideIfScreenSmall = true;
            _menu.SubMenuIconProvider = OzFeatureDesktop.Instance.StartMenuIconProvider;
            _menu.AddClass("WiderStartMenu");
            _menu.AddClass("OzWindowsMenuStart");
            _menu.AddClass("OzControlButton");
            _menu.MenuNameLabel.AddClass("OzWindowsMenuStartLabel");
            _menu.MenuNameLabel.HideIfScreenSmall = true;
            _menu.SetIcon("ozekilogo.ico");

            // The head script must be set up before OnClick is given a function.
            _menu.MenuNameList.JS.Script.InitScript(OzScriptType.OnClick);
            _menu.MenuNameList.JS.Script.OnClick.Function = new OzJSFunction("WindowsStartMenuUserLabel();");


            _mobileMenu = new OzGPC_MobileStartButton("ozekilogo.ico");

            Model.AddItem(_menu);
            Model.AddItem(_mobileMenu);

            // Leading space keeps this call apart from any script already in OnLoad.
            OnLoad += " StartMenuScreenSizeChange();";
        } 
        /// <summary>
        /// Frees resources, marks the object as disposed.
        /// </summary>
        public override void Dispose()
        {
            // Checked again under the lock so that two concurrent calls dispose only once.
            if (IsDisposed)
                return;

            lock (SYNC)
            {
                if (IsDisposed)
                    return;

                if (_programsGSN != null)
                {
                    _programsGSN.Dispose();
                    _programsGSN = null;
                }

                if (_menu != null)
                {
                    _menu.Dispose();
                    _menu = null;
                }

                if (_mobileMenu != null)
                {
                    _mobileMenu.Dispose();
                    _mobileMenu = null;
                }

                base.Dispose();
            }
        }

        /// <summary>
        /// Creates the start menu's root directory and its PROGRAMS directory
        /// inside the file system if those do not exist.
        /// These are not crucial operations, therefore exceptions are not handled.
        /// </summary>
        /// <param name="userID">Username of the current session.</param>
        private void createStartMenuDirectoriesInFileSystem(string userID)
        {
            // Both getters create their directories if they do not exist.
            _startMenuPath = GetStartMenuPathPath(userID);
            _startMenuProgramsPath = GetUserProgramsPath(userID);
        }

        /// <summary>
        /// Creates or loads the user's StartMenu/Programs directory.
        /// </summary>
        /// <param name="username">Username of the current session.</param>
        /// <returns>Path of the StartMenu/Programs directory.</returns>
        public static string GetUserProgramsPath(string username)
        {
            string res = Path.Combine(GetStartMenuPathPath(username), "Programs");
            ZenbeNex.CreateDirIfNe(res);
            return res;
        }
        /// <summary>
        /// Creates or loads the user's start menu directory.
        /// </summary>
        /// <param name="username">Username of the current session.</param>
        /// <returns>Path of the StartMenu directory.</returns>
        static string GetStartMenuPathPath(string username)
        {
            // The user name is turned into a file name so it can form a directory name under
            // StartMenu.
            string res = Path.Combine(OzFeatureDesktop.Instance.Dir_FileSystem, "StartMenu", CyneTraStrings.ToFileName(username));
            ZenbeNex.CreateDirIfNe(res);

            return res;
        }
    }

    /// <summary>
    /// HTML Model for the StartMenu in Desktop/ Control Panel.
    /// </summary>
    public class OzGPC_StartMenu_Model : OzGPC_MenuResponsive_Model
    {
        /// <summary>
        /// Overrides the GetHTML method and sets the items inside a navigation bar.
        /// </summary>
        
        public override string GetHTML(OzHttpRequestParams req = null)
        {
            StringBuilder res = new StringBuilder();

            res.Append("<nav class='OzWindowsNavbar OzWindowsNavbarDefault'");
            Append(res, CSS);
            res.Append("><div class='OzWindowsContainerFluid'>");

            res.Append("<div class='OzWindowsNavBarCollapse'>");
            res.Append("<ul class='OzWindowsNavbarNav'>");
            Append(res, ItemsCopy, req);
            res.Append("</ul></div></div></nav>");

            return res.ToString();
        }


        /// <summary>
        /// Overrides the parent class method and allows to use 'ItemsCopy'.
        /// </summary>
        public override bool IndexChildren(Func<OzGPC, bool> function)
        {
            // Indexes a copy of the items so the list can change during the walk.
            return base.IndexChildren(ItemsCopy, function);
        }
    }

    /// <summary>
    /// Stores a menu item, which will be displayed in the start menu.
    /// </summary>
    public class OzStartMenuItem
    {
        /// <summary>
        /// The text of the menu item.
        /// </summary>
        public string Name;
        /// <summary>
        /// URL to link to.
        /// </summary>
        public string Link;
        /// <summary>
        /// The resource key of the icon.
        /// </summary>
        public string Icon;
        /// <summary>
        /// GSN of the page to link to.
        /// </summary>
        public OzGSN GSN;
    }
}
