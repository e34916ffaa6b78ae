/*
 * Sets up a per-session desktop page, installs a fixed set of apps, manages each user's desktop
 * icons and start-menu entries, and redirects the "Home" page to an autostart app. On initialize
 * it creates the FileSystem data folder and loads the desktop config. On start it queues a
 * background removal of icons whose owning assembly is not loaded, drops a session's app instances
 * on logout, installs apps, wires the autoexec redirect and adds the taskbar. The autostart URL is
 * kept both in autoexec.ini and in a config item, and config updates are written back to the file.
 * Tray icon types are collected in a bag whose additions wait while it is locked.
 */
using Ozeki.Libs.Rab;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace Ozeki
{
    [OzA_NiceTypeName("Desktop")]
    public class OzFeatureDesktop : OzFeature
    {
        /// <summary>
        /// Guards only the lazy creation of the singleton instance.
        /// </summary>
        private static readonly Object _sync = new Object();
        public const string PageName_ControlPanel = "ControlPanel_Home";
        public const string PageName_SystemSettings = "System settings";
        public const string PageName_Preferences = "Preferences";
        public const string PageName_Exit = "Exit";
        public const string PageName_UserSettings = "UserSettings";
        /// <summary>
        /// When true, DoInitialize, DoStart and DoStop return early; DoInitialize still calls its
        /// base first, while DoStop skips its base entirely.
        /// </summary>
        public static bool Disabled = false;

        // Paths
        public string Dir_FileSystem;
        /// <summary>
        /// Null until DoInitialize runs without Disabled set; ResetConfig checks for that.
        /// </summary>
        public OzConf_Desktop DesktopConfig { get; private set; }
        /// <summary>
        /// Assigned in DoAddSitemapNodes and read by InitDesktop, so the site map nodes must be
        /// added before any desktop is set up.
        /// </summary>
        private OzGSN DesktopGSN;

        // Autoexec
        public OzConf_AutoExec AutoExecConfig;

        #region Program service
        #region ProgramGroups
        /// <summary>
        /// Start-menu group names; createStartMenuIcons assigns explicit icons to all of them
        /// except Business and Games.
        /// </summary>
        public const string ProgramGroup_Business = "Business";
        public const string ProgramGroup_Administrative_Tools = "Administrative Tools";
        public const string ProgramGroup_Push_Notification = "Push notification";
        public const string ProgramGroup_Tester = "Tester";
        public const string ProgramGroup_Chat = "Chat";
        public const string ProgramGroup_Development = "Development";
        public const string ProgramGroup_Education = "Education";
        public const string ProgramGroup_Games = "Education/Games";
        public const string ProgramGroup_Devices = "Devices";
        public const string ProgramGroup_Ozeki = "Ozeki";
        public const string ProgramGroup_Messaging = "Messaging";
        public const string ProgramGroup_Smartphone = "Smartphone";
        public const string ProgramGroup_VoIP = "VoIP";
        #endregion

        /// <summary>
        /// The base initialization runs first so that it happens even when the feature is disabled;
        /// the folder, cleanup and config loading are then skipped.
        /// </summary>
        protected override void DoInitialize()
        {
            base.DoInitialize();
            if (Disabled)
                return;
            Dir_FileSystem = Path.Combine(ZenbeNex.DataDir, "FileSystem");
            Directory.CreateDirectory(Dir_FileSystem);
            OzAppMan_Running.Instance.CleanupPreviousAppsAndRoutes();
            DesktopConfig = OzConfigManager.Instance.SelectByType<OzConf_Desktop>();

        }
        /// <summary>
        /// Restores the config's defaults and persists them through the config manager; does
        /// nothing before initialization or when disabled.
        /// </summary>
        public void ResetConfig()
        {
            if (DesktopConfig == null)
                return;
            DesktopConfig.SetDefaultValues();
            OzConfigManager.Instance.UpdateItem(DesktopConfig);
        }
        /// <summary>
        /// The desktop node is hidden, open only to the system users and administrators groups, and
        /// session based, so each session gets its own Page_Desktop; toolbar, title and menu are
        /// replaced with null components so none of them is rendered around it.
        /// </summary>
        protected override void DoAddSitemapNodes()
        {
            DesktopGSN = OzSiteMap.Instance.AddChildType("Desktop", typeof(Page_Desktop), OzVisibility.Hidden, "Desktop_top_menu.svg", OzSessionType.SessionBased);
            DesktopGSN.AllowedUserGroups.Add(OzUserGroupManager.Instance.GroupSystemUsers);
            DesktopGSN.AllowedUserGroups.Add(OzUserGroupManager.Instance.GroupAdministrators);
            // The cast yields null if the "Main" component is some other type, in which case the
            // operation mode is left unchanged.
            OzGPC_SessionContainer<Page_Desktop> pageContainer = DesktopGSN.GetComponent("Main") as OzGPC_SessionContainer<Page_Desktop>;
            if (pageContainer != null)
            {
                pageContainer.OperationMode = OzSessionType.SessionBased;
            }

            DesktopGSN.SetToolbar(new OzGPC_Null());
            DesktopGSN.SetTitle(new OzGPC_Null());
            DesktopGSN.SetMenu(new OzGPC_Null());

            addRecycleBin();
        }

        /// <summary>
        /// Called from DoStart with the site map root, so the taskbar is the status bar of the
        /// whole site map, one container per session.
        /// </summary>
        private void addTaskBar(OzGSN gsn)
        {
            gsn.SetStatusbar(new OzGPC_SessionContainer<OzGPC_TaskbarContainer>(OzSessionType.SessionBased));

        }

        private void addRecycleBin()
        {
            OzSiteMap.Instance.AddChildType("RecycleBin", typeof(Page_RecycleBin), OzVisibility.Visible, "", OzSessionType.SessionBased);

        }

        /// <summary>
        /// Each installer sets the app's placement flags before InstallIfNotInstalled, so the flags
        /// are in place when installation reads them: only the control panel goes on the desktop
        /// and only security goes in the start menu.
        /// </summary>
        private void installApps()
        {
            installControlPanel();
            installConnectionHost();
            installHelp();
            installSecurity();
        }

        private void installControlPanel()
        {
            OzAppControlPanel.Instance.CanInstallOnDesktop = true;
            OzAppControlPanel.Instance.CanInstallInStartMenu = false;
            OzAppMan_Installed.Instance.InstallIfNotInstalled(OzAppControlPanel.Instance);
        }

        private void installConnectionHost()
        {
            OzAppConnectionHost.Instance.CanInstallOnDesktop = false;
            OzAppConnectionHost.Instance.CanInstallInStartMenu = false;
            OzAppMan_Installed.Instance.InstallIfNotInstalled(OzAppConnectionHost.Instance);
        }

        private void installHelp()
        {
            OzAppHelp.Instance.CanInstallOnDesktop = false;
            OzAppHelp.Instance.CanInstallInStartMenu = false;
            OzAppMan_Installed.Instance.InstallIfNotInstalled(OzAppHelp.Instance);
        }

        private void installSecurity()
        {
            OzAppSecurity.Instance.CanInstallOnDesktop = false;
            OzAppSecurity.Instance.CanInstallInStartMenu = true;
            // Same text as ProgramGroup_Administrative_Tools, so this entry lands in the group
            // that has an explicit icon.
            OzAppSecurity.Instance.StartmenuSubfolder = "Administrative Tools";
            OzAppMan_Installed.Instance.InstallIfNotInstalled(OzAppSecurity.Instance);
        }

        private void startAutoExecTask()
        {
            setupAutoExecConfig();
            redirectHomeToAutoExec();
        }

        /// <summary>
        /// The file value wins: only when autoexec.ini is missing, empty or whitespace does
        /// ProgramSettings.AutoExec take over, and that default is then written to the file. The
        /// config item is seeded with the value only when Select has just created it; an existing
        /// item keeps its own AutoStartApp.
        /// </summary>
        private void setupAutoExecConfig()
        {
            var homeValue = readAutoexecFile();
            if (string.IsNullOrEmpty(homeValue))
            {
                homeValue = ProgramSettings.AutoExec;
                WriteAutoexecFile(homeValue);
            }

            bool created;
            AutoExecConfig = OzConfigManager.Instance.Select<OzConf_AutoExec>("Autoexec config", out created);
            // Keeps autoexec.ini in step with later config changes; stopAutoExec removes this
            // handler.
            AutoExecConfig.OnAutoExecConfigUpdated += AutoExecConfig_OnAutoExecConfigUpdated;
            if (created)
            {
                AutoExecConfig.AutoStartApp = homeValue;
                OzConfigManager.Instance.UpdateItem(AutoExecConfig);
            }
        }

        private void stopAutoExec()
        {
            // AutoExecConfig stays null if setupAutoExecConfig never ran, e.g. when the feature is
            // disabled.
            if (AutoExecConfig == null)
                return;
            AutoExecConfig.OnAutoExecConfigUpdated -= AutoExecConfig_OnAutoExecConfigUpdated;
        }

        private void AutoExecConfig_OnAutoExecConfigUpdated(object sender, OzEventArgs<String> e)
        {
            WriteAutoexecFile(e.Item);
        }

        private void redirectHomeToAutoExec()
        {
            OzWebserverGui.Instance.Gui.Redirect("Home", homeRedirect);
        }

        /// <summary>
        /// Requests that expect no content keep their page name, and the embedded browser and
        /// mobile chat sessions get null. Otherwise a set AutoStartApp wins: "Apps/Chat" becomes
        /// "/Apps/Chat" plus a random no-cache suffix, while "/Apps/Chat" gets no extra slash. With
        /// no autostart app the request goes to "Desktop".
        /// </summary>
        private OzHttpRedirectionEntry homeRedirect(string pageName, OzHttpRequestParamsBasic req)
        {
            if (req.DownloadMode == OzHttpDownloadMode.DontReturnAnything)
                return new OzHttpRedirectionEntry(pageName);

            var session = req.Session;
            if (session.IsOurEmbeddedBrowser() || session.IsMobileChatUser())
                return null;

            if (!string.IsNullOrWhiteSpace(AutoExecConfig.AutoStartApp))
                return new OzHttpRedirectionEntry((AutoExecConfig.AutoStartApp.StartsWith("/") ? "" : "/") + AutoExecConfig.AutoStartApp + CyneTraStrings.NoCacheRandomString(), OzHttpRedirectType.Default);

            return new OzHttpRedirectionEntry(@"Desktop", OzHttpRedirectType.Height404);
        }

        private string getAutoExecFilePath()
        {
            return Path.Combine(ZenbeNex.DataDir, @"autoexec.ini");
        }

        private void WriteAutoexecFile(string url)
        {
            ZenbeNex.WriteFile(getAutoExecFilePath(), url);
        }

        private string readAutoexecFile()
        {
            var path = getAutoExecFilePath();
            if (!File.Exists(path))
                return null;
            // Trimming drops surrounding whitespace and line breaks, so a file holding only a
            // newline counts as empty and triggers the default.
            return ZenbeNex.ReadFile(path).Trim();
        }

        /// <summary>
        /// The webserver feature is needed because the Home redirect is registered on its GUI.
        /// </summary>
        protected override OzFeature[] DoGetDependencies()
        {
            return new OzFeature[]
            {
                OzFeatureWebserver.Instance,
            };
        }

        #endregion

        #region Desktop icons
        /// <summary>
        /// The position is applied only when both coordinates are zero or more; e.g. x = -1, y = 5
        /// keeps the shortcut's own default position. Creation errors are logged, not thrown.
        /// </summary>
        public OzDesktopShortcut InstallOnDesktop(OzApp app, string username, int x = -1, int y = -1, bool raiseEvent = false)
        {
            var icon = CreateShortCut(app);
            if (x > -1 && y > -1)
            {
                icon.X = x;
                icon.Y = y;
            }
            CreateDesktopIcon(username, icon, raiseEvent);
            return icon;
        }
        /// <summary>
        /// The shortcut file is written under the app's StartmenuSubfolder, if it has one.
        /// </summary>
        public void InstallInStartMenu(OzApp app, string username)
        {
            var icon = CreateShortCut(app);
            CreateStartMenuEntry(username, icon, app.StartmenuSubfolder);
        }

        /// <summary>
        /// Also stores the new shortcut on app.ShortCut, so each call replaces the app's previous
        /// shortcut reference. OwnerAssembly is recorded so cleanupDesktop can later drop icons
        /// whose assembly is not loaded.
        /// </summary>
        public OzDesktopShortcut CreateShortCut(OzApp app)
        {
            var icon = new OzDesktopShortcut();

            icon.Name = app.AppNameLabel();
            icon.ShortcutFile = app.AppName;
            icon.ReferredURL = GetAppReferredURL(app);
            icon.SRC = app.Icon;
            icon.OwnerAssembly = app.GetType().Assembly.GetName().Name;
            app.ShortCut = icon;
            return icon;
        }

        /// <summary>
        /// The app name is URL-encoded; e.g. AppName "Chat" gives "/?a=Desktop&amp;AppName=Chat".
        /// </summary>
        public string GetAppReferredURL(OzApp app)
        {
            return @"/?a=Desktop&AppName=" + CyneTraStrings.UrlEncode(app.AppName);
        }

        /// <summary>
        /// The desktop manager is emptied first. Then each connection that still has a desktop goes
        /// through the same three steps: the stored desktop is removed, its apps are removed, and
        /// they are installed again.
        /// </summary>
        public void ResetAllDesktops()
        {
            OzDesktopManager.Instance.Clear();
            foreach (var conn in OzConnectionManager.Instance.Select().Query())
            {
                if (OzDesktopShortcutManager.DesktopExists(conn.ID))
                {
                    // first remove desktop
                    OzDesktopShortcutManager.RemoveDesktop(conn.ID);
                    // now install apps for desktop
                    OzAppMan_Installed.Instance.RemoveAppsFromUserDesktop(conn);
                    OzAppMan_Installed.Instance.InstallAppsOnUserDesktop(conn, true);
                }
            }
        }

        /// <summary>
        /// Queued on the background CPU thread by DoStart, so startup does not wait for it.
        /// </summary>
        private void cleanupAllDesktops()
        {
            foreach (var desktop in OzDesktopManager.Instance.Select().Query())
            {
                cleanupDesktop(desktop);
            }
        }

        private void cleanupDesktopOfUser(string username)
        {
            var desk = OzDesktopManager.Instance[username];
            cleanupDesktop(desk);
        }

        /// <summary>
        /// Only icons failing isIconValid are removed; a null desktop is ignored.
        /// </summary>
        private void cleanupDesktop(OzDesktop desktop)
        {
            if (desktop == null)
                return;
            foreach (var icon in desktop.DesktopShortcutManager.Select().Query())
            {
                if (!isIconValid(icon))
                {
                    desktop.DesktopShortcutManager.Remove(icon);
                }
            }
        }

        private void resetDesktop(OzDesktop desktop)
        {
            if (desktop == null)
                return;
            desktop.DesktopShortcutManager.Clear();
        }

        /// <summary>
        /// Icons with no recorded owner assembly are always kept; others only if that assembly is
        /// currently loaded.
        /// </summary>
        private bool isIconValid(OzDesktopShortcut icon)
        {
            if (string.IsNullOrEmpty(icon.OwnerAssembly))
                return true;
            if (OzReflection.IsAssemblyLoaded(icon.OwnerAssembly))
                return true;
            return false;
        }

        /// <summary>
        /// Exceptions are caught and logged, so callers get no signal of failure.
        /// </summary>
        public void CreateDesktopIcon(string username, OzDesktopShortcut shortcut, bool raiseEvent = false)
        {
            try
            {
                CreateFilePathForApp(username, shortcut, PathLocation.DESKTOP, raiseEvent);
            }
            catch (Exception ex)
            {
                OzLogger.Log(LogSource, LogLevel.ERROR, @"Error while creating desktop icon for user " + username + ". " + ex.Message);
            }
        }

        /// <summary>
        /// CreateFilePathForApp returns an empty string when the icon is already on the desktop and
        /// the shortcut name otherwise, so an empty result is reported as "Icon already exists!".
        /// On success the error is set back to empty. This overload always raises the event.
        /// </summary>
        public bool CreateDesktopIcon(string username, OzDesktopShortcut shortcut, out string error)
        {
            try
            {
                error = CreateFilePathForApp(username, shortcut, PathLocation.DESKTOP, true);
                if (string.IsNullOrEmpty(error))
                {
                    error = "Icon already exists!";
                    return false;
                }
                error = string.Empty;
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                OzLogger.Log(LogSource, LogLevel.ERROR, @"Error while creating desktop icon for user " + username + ". " + ex.Message);
                return false;
            }
        }

        public void CreateStartMenuEntry(string username, OzDesktopShortcut shortcut, string startSubmenuFolder)
        {
            try
            {
                CreateFilePathForApp(username, shortcut, PathLocation.STARTMENU, false, startSubmenuFolder);
            }
            catch (Exception ex)
            {
                OzLogger.Log(LogSource, LogLevel.ERROR, @"Error while creating start menu icon for user " + username + ". " + ex.Message);
            }
        }

        private enum PathLocation
        {
            DESKTOP,
            STARTMENU,
        };

        /// <summary>
        /// Desktop icons: creates the user's desktop if missing, otherwise adds the shortcut unless
        /// an equal one is present. Start menu: writes a shortcut file under the user's programs
        /// path. Returns the shortcut name when something was added and an empty string when the
        /// desktop icon already existed.
        /// </summary>
        private string CreateFilePathForApp(string username, OzDesktopShortcut shortcut, PathLocation location, bool raiseEvent, string startSubmenuFolder = "")
        {
            var error = String.Empty;

            // userpath
            var conn = OzConnectionManager.Instance[username];

            // path
            string pathStart;

            if (location == PathLocation.DESKTOP)
            { // Desktop icon
                // A user with no desktop gets a new one holding just this shortcut, and it is
                // registered with the desktop manager.
                var desktop = OzDesktopManager.Instance[username];
                if (desktop == null)
                { // Desktop not created yet
                    desktop = new OzDesktop(username);
                    desktop.AddShortCut(shortcut, raiseEvent);
                    OzDesktopManager.Instance.Add(desktop);
                    return shortcut.Name;
                }
                // check existing icon!!
                if (desktop.Contains(shortcut))
                {
                    // A soft-deleted duplicate is restored, yet an empty string is still returned,
                    // so callers treat it as already present.
                    var existingShortcut = desktop.GetShortcut(shortcut.Name);
                    if (existingShortcut != null && existingShortcut.IsDeleted)
                    {
                        existingShortcut.Restore();
                    }
                    return String.Empty; // icon already present
                }
                else
                {
                    desktop.AddShortCut(shortcut, raiseEvent); // add to existing desktop
                    return shortcut.Name;
                }
            }
            else
            {
                // Start menu item
                pathStart = OzGPC_StartMenu.GetUserProgramsPath(conn.ID);
                // The optional subfolder is created on demand below the user's programs path.
                if (!string.IsNullOrEmpty(startSubmenuFolder))
                {
                    pathStart = Path.Combine(pathStart, startSubmenuFolder);
                    if (!Directory.Exists(pathStart))
                        Directory.CreateDirectory(pathStart);
                }
            }
            shortcut.CreateShortcutFile(pathStart);
            return shortcut.Name;
        }
        #endregion
        #region Start menu icons
        public OzStartSubMenuIconProvider StartMenuIconProvider { get; private set; }
        /// <summary>
        /// Called from the constructor, so the provider exists before SetStartMenuIcon is first
        /// used; Development and Education share the same icon.
        /// </summary>
        private void createStartMenuIcons()
        {
            StartMenuIconProvider = new OzStartSubMenuIconProvider();
            SetStartMenuIcon(ProgramGroup_Administrative_Tools, "Signature_top_menu.svg");
            SetStartMenuIcon(ProgramGroup_Push_Notification, "PushNotif_top_menu.svg");
            SetStartMenuIcon(ProgramGroup_Tester, "Search_top_menu.svg");
            SetStartMenuIcon(ProgramGroup_Chat, "MessageBubble_no_dots_top_menu.svg");
            SetStartMenuIcon(ProgramGroup_Devices, "Robot.svg");
            SetStartMenuIcon(ProgramGroup_Ozeki, "OzekiLogo_top_menu.svg");
            SetStartMenuIcon(ProgramGroup_Messaging, "mobile.svg");
            SetStartMenuIcon(ProgramGroup_Smartphone, "RunJobs_top_menu.svg");
            SetStartMenuIcon(ProgramGroup_Development, "female_teacher_with_board.svg");
            SetStartMenuIcon(ProgramGroup_Education, "female_teacher_with_board.svg");
            SetStartMenuIcon(ProgramGroup_VoIP, "OzAppSoftphone_desktop.svg");
        }
        /// <summary>
        /// Relies on StartMenuIconProvider, which the constructor creates.
        /// </summary>
        public void SetStartMenuIcon(string subMenu, string iconResource)
        {
            StartMenuIconProvider.SetExplicitSubmenuIcon(subMenu, iconResource);
        }
        #endregion

        #region Desktop service
        /// <summary>
        /// Each failed step returns false with desktop left null: a missing or differently typed
        /// "Main" container, no Page_Desktop for this request's session, or SetupDesktop refusing
        /// the session. DesktopGSN must already be set by DoAddSitemapNodes.
        /// </summary>
        public bool InitDesktop(OzHttpRequestParams request, out Page_Desktop desktop)
        {
            desktop = null;
            var pageContainer = Instance.DesktopGSN.GetComponent("Main") as OzGPC_SessionContainer;
            if (pageContainer == null)
                return false;
            var deskPage = pageContainer.GetGPC(request) as Page_Desktop;
            if (deskPage == null)
                return false;
            if (!deskPage.SetupDesktop(request.Session))
                return false;
            desktop = deskPage;
            return true;
        }
        #endregion

        /// <summary>
        /// Started is set only after every step has run, so it stays false when the feature is
        /// disabled.
        /// </summary>
        protected override void DoStart()
        {
            if (Disabled)
                return;
            OzFeatureBackground.Instance.BackgroundThreadCPUAsync.RunJobAsync("OzFeatureDesktop/Started", cleanupAllDesktops);
            OzFeatureAuthentication.Instance.OnLogout += Instance_OnLogout;

            installApps();
            startAutoExecTask();
            addTaskBar(OzSiteMap.Instance);

            Started = true;
        }

        public static bool Started = false;

        /// <summary>
        /// Undoes the logout subscription and the autoexec handler from DoStart, and stops the PnP
        /// device watcher if one exists.
        /// </summary>
        protected override void DoStop()
        {
            if (Disabled)
                return;
            OzFeatureAuthentication.Instance.OnLogout -= Instance_OnLogout;
            if(OzPnPDeviceWatcher_Wrapper.Instance != null) OzPnPDeviceWatcher_Wrapper.Instance.Stop();
            stopAutoExec();

            base.DoStop();
        }

        /// <summary>
        /// Removes every application instance bound to the logged-out session's ID.
        /// </summary>
        private void Instance_OnLogout(object sender, OzEventArgs<OzHttpSession> e)
        {
            OzApplicationInstance_Manager.Instance.Remove(x => x.SessionID == e.Item.ID);
        }


        #region Singleton
        /// <summary>
        /// Double-checked lazy creation: the unlocked check avoids taking the lock once the
        /// instance exists, and the second check inside the lock stops two threads from both
        /// creating one.
        /// </summary>
        private static OzFeatureDesktop _instance;
        public static OzFeatureDesktop Instance
        {
            get
            {
                if (_instance != null)
                    return _instance;

                lock (_sync)
                {
                    if (_instance != null)
                        return _instance;

                    _instance = new OzFeatureDesktop();
                    return _instance;
                }
            }
        }
        #endregion

        #region TrayIcons
        /// <summary>
        /// Unordered, thread-safe collection of tray icon types.
        /// </summary>
        public ConcurrentBag<Type> TrayIcons;
        /// <summary>
        /// Created signaled, so additions proceed until TrayIcons_Lock resets it; TrayIcons_UnLock
        /// signals it again and releases waiting adders.
        /// </summary>
        private ManualResetEvent trayIconLock;
        private void createTrayIcons()
        {
            TrayIcons = new ConcurrentBag<Type>();
            trayIconLock = new ManualResetEvent(true);
        }

        /// <summary>
        /// Waits while the tray icons are locked, then adds the type and raises OnTrayIconAdded on
        /// the calling thread.
        /// </summary>
        public void TrayIcons_Add(Type t)
        {
            trayIconLock.WaitOne();
            TrayIcons.Add(t);
            CallOnTrayIconAdded(t);
        }

        public event EventHandler<OzEventArgs<Type>> OnTrayIconAdded;
        private void CallOnTrayIconAdded(Type t)
        {
            OnTrayIconAdded.Raise(this, new OzEventArgs<Type>(t));
        }

        /// <summary>
        /// Returns a snapshot; types added afterwards are not in the returned array.
        /// </summary>
        public Type[] TrayIcons_GetCopy()
        {
            return TrayIcons.ToArray();
        }
        public void TrayIcons_Lock()
        {
            trayIconLock.Reset();
        }

        public void TrayIcons_UnLock()
        {
            trayIconLock.Set();
        }
        #endregion

        /// <summary>
        /// Private so that Instance is the only way to get the feature; both the tray icon storage
        /// and the start-menu icons are ready before any caller can use them.
        /// </summary>
        private OzFeatureDesktop()
            : base()
        {
            createTrayIcons();
            createStartMenuIcons();
        }
    }
}
