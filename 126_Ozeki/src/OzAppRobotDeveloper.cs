/*
 * Defines the Robot Developer app as a single instance that builds its menus and pages, starts
 * user-written C# robot scripts through SolvaVexExecutor_Robot and forwards every incoming message
 * to them. StartApp clears the outbox and can start the saved script, either immediately or after
 * a configured delay. StartFirst clears and stores the first-run flag, turns on port auto-connect
 * and starts the app. CreatePages must run before the menu is rendered, because the menu reads
 * HomeGSN, which createAppPages sets. Settings come from OzAppRobotDeveloper_ConfigManager.
 */
using System;
using System.Security.Permissions;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Robot Developer")]
    [DataContract(Name = "OzAppRobotDeveloper", Namespace = "Ozeki")]
    public class OzAppRobotDeveloper : OzAppExeBase
    {
        private static readonly object sync = new object();

        static OzAppRobotDeveloper _instance;
        /// <summary>
        /// Double-checked locking: the unlocked test skips the lock once the instance exists, and
        /// the locked test stops two threads from both constructing one.
        /// </summary>
        public static OzAppRobotDeveloper Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (sync)
                    {
                        if (_instance == null) _instance = new OzAppRobotDeveloper();
                    }
                }
                return _instance;
            }
        }

        private OzAppRobotDeveloper()
        {
        }

        protected sealed override void PerformInitLoadedOrCreated2(OzCreateAction createAction)
        {
            // Whichever object the framework initializes replaces any lazily created one, so
            // Instance returns it from then on.
            _instance = this;
        }

        /// <summary>
        /// Determines whether the OzApp is able to manage multiple instances.
        /// </summary>
        public override bool IsMultiInstance()
        {
            return true;
        }

        /// <summary>
        /// Regex pattern for determining whether this page instance should 
        /// be used for displaying the request URI
        /// </summary>
        public override string InstanceMatchPattern()
        {
            // Example: "Robot Developer" becomes "Robot.Developer", giving
            // \/Robot.Developer\/\?a=Home(&File=File__[^&]*)?, which matches
            // "/Robot.Developer/?a=Home" with or without a File parameter; the unescaped dot
            // matches any character.
            var appName = AppName.Replace(" ", ".");
            return @"\/" + appName + @"\/\?a=Home(&File=File__[^&]*)?";
        }

        protected override OzApplicationInstance CreateApplicationInstance(OzHttpRequestParamsBasic r, OzApplicationInstanceType type = OzApplicationInstanceType.Default)
        {
            OzApplicationInstance ai = base.CreateApplicationInstance(r, type);
            // An instance without a URL is discarded rather than returned.
            if (ai == null || string.IsNullOrEmpty(ai.URL)) return null;

            // set the file name as the name of page instance
            string filePathSecret;
            // Without a File parameter the base instance keeps its default name.
            if (!r.RequestParamList.TryGetValue("File", out filePathSecret)) return ai;
            // Any decoding or file error is swallowed, leaving the default name, and the instance
            // is still returned.
            try
            {
                // TrimStart with a character array removes any leading run of the characters found
                // in "File__"; the rest is decoded from Base64 into a path.
                var filePath = CyneTraStrings.DecodeFromBase64String(filePathSecret.TrimStart("File__".ToCharArray()));
                // Only a path that exists on disk renames the instance, and then to its bare file
                // name.
                if (!string.IsNullOrEmpty(filePath) && System.IO.File.Exists(filePath))
                {
                    ai.Name = System.IO.Path.GetFileName(filePath);
                }
            }
            catch
            {
                // ignore
            }

            return ai;
        }

        protected override bool IsLogToFile()
        {
            return true;
        }

        protected override void CreatePowers()
        {
            base.CreatePowers();
            CreatePower(typeof(OzPowerEventLog));
            CreatePower(typeof(OzPowerChat_ForwardOutToNetwork_FriendsAsSubscribers));
        }

        private OzConf_RobotDeveloper AppConfig;

        private bool firstRunChecked;

        /// <summary>
        /// The app should start only when the user reaches the app's web page for the first time.
        /// </summary>
        public void StartFirst()
        {
            // Runs at most once per StartApp cycle, since StartApp resets this flag.
            if (firstRunChecked) return;
            firstRunChecked = true;
            AppConfig = OzAppRobotDeveloper_ConfigManager.Instance.SelectByType<OzConf_RobotDeveloper>();
            // The flag is cleared and stored before ports connect and the app starts, so later
            // visits skip these steps.
            if (!AppConfig.FirstRun) return;
            AppConfig.FirstRun = false;
            OzConfigManager.Instance.UpdateItem(AppConfig); // makes persistence

            // auto connect to ports
            subscribeForPortEvents();

            base.StartApp();
        }

        public void AutoStartScript()
        {
            AppConfig = OzAppRobotDeveloper_ConfigManager.Instance.SelectByType<OzConf_RobotDeveloper>();
            // Nothing runs unless the configuration enables auto-run.
            if (!AppConfig.AutoRunScript) return;

            // A delay of 0 starts the script now; otherwise, for example, StartDelay 30 schedules
            // startScript 30 seconds from now on the background CPU queue.
            if (AppConfig.StartDelay == 0)
            {
                startScript();
            }
            else
            {
                OzLogger.Log(LogSource, LogLevel.Information,
                    "The robot script is scheduled to start automatically in " + AppConfig.StartDelay + " seconds.");
                OzFeatureBackground.Instance.BackgroundThreadCPUAsync.Schedule(
                    "OzAppRobotDeveloper/AutoStartScript",
                    startScript,
                    OzDateTime.Now.AddSeconds(AppConfig.StartDelay),
                    false);
            }
        }

        private void startScript()
        {
            OzLogger.Log(LogSource, LogLevel.Information, "The robot script is starting now.");
            // Load returns the saved sketch, or the example program when none is saved.
            string launchScript = SolvaVexExecutor_Robot.Instance.Load();
            SolvaVexExecutor_Robot.Instance.Run(launchScript);
        }

        private void subscribeForPortEvents()
        {
            // auto connect to ports
            var pu = OzConfigManager.Instance.SelectByType<OzConf_Port>();
            // Autoconnect is stored in the port configuration before the ports are connected.
            pu.Autoconnect = true;
            OzConfigManager.Instance.UpdateItem(pu); // persist
            OzPortManager.Instance.ConnectToPorts();
        }

        protected override void StartApp()
        {
            // Reset so StartFirst can run again after the app restarts.
            firstRunChecked = false;
            // The outbox is emptied before the script starts, so messages queued earlier are
            // dropped instead of sent.
            ClearOutbox();
            AutoStartScript();
            base.StartApp();
        }

        public void ClearOutbox()
        {
            Msg.Qm.Out.Clear();
        }

        public override OzProcResult In(OzMessageDeliveryTask task)
        {
            OzMessage msg = task.Message; // Get the received message

            // Every message goes to the script executor, which ignores it while no script runs;
            // the result is Accepted either way.
            SolvaVexExecutor_Robot.Instance.OnMessageReceived(msg);

            return OzProcResult.Accepted;
        }

        public override string AppName
        {
            get
            {
                return "Robot Developer";
            }
        }

        public override string Slogen
        {
            get
            {
                return "Program your robots in C#.Net";
            }
        }

        private const string Desktop_icon = "RobotController_desktop.svg";

        public override string Icon
        {
            get { return Desktop_icon; }
        }

        public string HomeURLWithFilePath
        {
            // Appends a {File} placeholder to the home URL, to be filled in with a file parameter.
            get { return HomeURL + "&File={File}"; }
        }

        public override OzItemManager<OzConf> GetConfigManager()
        {
            return OzAppRobotDeveloper_ConfigManager.Instance;
        }

        public const string PageName_Libs = "Libraries";
        public const string PageName_Ports = "Ports";
        public const string PageName_Connections = "Connections";
        public const string PageName_ConnectionHelp = "Connection help";
        public const string PageName_Settings = "Settings";

        public override OzGSN CreateMenu()
        {
            // Builds the visible menu tree of File, Sketch, Tools and Help under a Home root
            // prefixed with the app name.
            OzGSN appMenu = new OzGSN("Home")
            {
                Prefix = AppName,
            };

            #region File Menu
            var file = appMenu.AddChild("File", OzVisibility.Visible);
            // File holds only a hidden empty node here; OzGPC_AppMenuRobotController adds the New,
            // Open, Save, Save as and exit entries for each request.
            file.AddChild(new OzGSN(), OzVisibility.Hidden);
            #endregion

            #region Sketch Menu
            var sketch = appMenu.AddChild("Sketch", OzVisibility.Visible);

            sketch.AddChildType(PageName_Libs, typeof(Page_Libraries), OzVisibility.Visible, "drink-cocktail.svg");
            #endregion

            #region Tools Menu
            OzGSN tools = appMenu.AddChild("Tools", OzVisibility.Visible);
            tools.AddChildType(PageName_Ports, typeof(Page_SerialPortConfig), OzVisibility.Visible, "serial_ports_top_menu.svg");
            tools.AddChildType(PageName_Connections, typeof(Page_Connections), OzVisibility.Visible, "services_icon.svg");
            tools.AddSeparator();
            tools.AddChildType(PageName_Settings, typeof(Page_RobotController_Settings), OzVisibility.Visible, "OzGPC_SmartWelcome_Cog.svg");
            #endregion

            var help = appMenu.AddChild("Help", OzVisibility.Visible);
            help.AddChildType("About", typeof(Page_About_RobotController), OzVisibility.Visible, "OzekiLogo_top_menu.svg");
            help.AddChildType(PageName_ConnectionHelp, typeof(Page_CHelp), OzVisibility.Visible, "OzConnectionManager_icon.svg");

            return appMenu;
        }

        /// <summary>
        /// Set by createAppPages; OzGPC_AppMenuRobotController reads it to find the home page for
        /// the File menu actions.
        /// </summary>
        public OzGSN HomeGSN
        {
            get; private set;
        }

        public override void CreatePages()
        {
            // The root node comes first, because createAppPages adds children to AppSitemap.
            createRootNode();
            createAppPages();
        }

        private void createRootNode()
        {
            // The app root is hidden and limited to the administrators group; the title bar,
            // toolbar and menu are session containers with one instance per app.
            AppSitemap = OzSiteMap.Instance.AddChild(AppName, OzVisibility.Hidden);
            AppSitemap.Prefix = AppName;
            AppSitemap.AllowedUserGroups.Add(OzUserGroupManager.Instance.GroupAdministrators);
            OzGPC_SessionContainer session = new OzGPC_SessionContainer<OzGPC_TitleBarWithX>(OzSessionType.PerApp, this);
            OzGPC_SessionContainer session1 = new OzGPC_SessionContainer<OzGPC_Toolbar_RobotController>(OzSessionType.PerApp, AppName);
            OzGPC_SessionContainer session2 = new OzGPC_SessionContainer<OzGPC_AppMenuRobotController>(OzSessionType.PerApp, CreateMenu());
            AppSitemap.SetTitle(session);
            AppSitemap.SetToolbar(session1);
            AppSitemap.SetMenu(session2);
        }

        private void createAppPages()
        {
            OzGPC_SessionContainerRobotControllerHome session = new OzGPC_SessionContainerRobotControllerHome(OzSessionType.PerApp);
            HomeGSN = AppSitemap.AddChild("Home", session, OzVisibility.Hidden);

            // The menu's page types are registered again as hidden children with per-app sessions,
            // so each page has a node under the app root.
            AppSitemap.AddChildType(PageName_Libs, typeof(Page_Libraries), OzVisibility.Hidden, "", OzSessionType.PerApp);
            AppSitemap.AddChildType(PageName_Ports, typeof(Page_SerialPortConfig), OzVisibility.Hidden, "", OzSessionType.PerApp);
            AppSitemap.AddChildType(PageName_Connections, typeof(Page_Connections), OzVisibility.Hidden, "", OzSessionType.PerApp);
            AppSitemap.AddChildType("About", typeof(Page_About_RobotController), OzVisibility.Hidden, "", OzSessionType.PerApp);
            AppSitemap.AddChildType(PageName_ConnectionHelp, typeof(Page_CHelp), OzVisibility.Hidden, "", OzSessionType.PerApp);
            AppSitemap.AddChildType(PageName_Settings, typeof(Page_RobotController_Settings), OzVisibility.Hidden, "", OzSessionType.PerApp);
        }
    }
}
