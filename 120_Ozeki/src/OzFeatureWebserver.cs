/*
 * Sets up and runs the web server as a feature. Initialization first applies a one-time
 * certificate file rename. Unless the static Disabled flag is set, it then loads the
 * configuration, registers the log sources and per-category log files, plugs the session
 * serializers in and initializes the GUI server. DoStart connects the GUI server and the websocket
 * server, and DoStop disconnects them in reverse order. The configuration loaded by loadConfig
 * decides which of the three log sources are registered and given files, so it has to be read
 * before those steps. EnableGUI and DisableGUI switch the GUI listener, guarded by GUIEnabled, and
 * the singleton Instance also runs OzWebserverGui.Setup when it is first created.
 */
using System;
using System.Collections.Concurrent;
using System.IO;

namespace Ozeki
{
    /// <summary>
    /// A webszerver feature
    /// </summary>
    [OzA_NiceTypeName("Webserver")]
    public class OzFeatureWebserver : OzFeature
    {

        /// <summary>
        /// Published to CyneTra at initialization.
        /// </summary>
        public const string JSVersion = "25";

        #region Properties

        /// <summary>
        /// Logs the http requests to a file
        /// </summary>
        public static bool TraceHttpRequest = false;

        /// <summary>
        /// When true, DoInitialize stops right after the certificate upgrade step and DoStart
        /// returns at once, so the configuration, log files and servers are not set up; DoStop has
        /// no such check.
        /// </summary>
        public static bool Disabled = false;

        #endregion

        /// <summary>
        /// Computed on every read from ZenbeNex.DataDir, giving DataDir/Web/WWWRoot joined with the
        /// platform's path separator.
        /// </summary>
        public static string WWWRoot
        {
            get { return Path.Combine(ZenbeNex.DataDir, "Web", "WWWRoot"); }
        }

        public static string GetGuiURL()
        {
            // Asks the GUI server for its service URL, giving https as the preferred scheme.
            return OzWebserverGui.Instance.GetPreferredServiceURL("https://");
        }

        /// <summary>
        /// Set by loadConfig during DoInitialize and read by registerLogSources, createLogFiles and
        /// DoStart, so it stays null before initialization or when Disabled ends it early.
        /// </summary>
        public static OzConf_WebServer Config;

        /// <summary>
        /// Tracks whether the GUI listener is on, so EnableGUI and DisableGUI act only on a real
        /// change of state and repeated calls do nothing.
        /// </summary>
        public bool GUIEnabled;

        #region LogSource's

        /// <summary>
        /// Created once as statics; the constructor keeps all three out of the syslog, while
        /// registerLogSources and createLogFiles attach them to the events page and to files
        /// according to Config.
        /// </summary>
        public static OzLogSource LogSourceGpc = OzLogSource.Create("Webserver");
        public static OzLogSource LogSourceWebsocket = OzLogSource.Create("Websocket");
        public static OzLogSource LogSourceRequestFilters = OzLogSource.Create("Filters");

        #endregion


        #region Initialization
        protected override void DoInitialize()
        {
            // Runs before the Disabled check, so the certificate rename happens even when the web
            // server is switched off; the runner gets the target version, a path and the callback
            // that does the work.
            OzFeatureVersionUpgrade.Instance.RunUpgrade(new Version(10, 3, 168), @"Config/Certificates/Web_Localhost.pfx", upgradeTo10_3_168);

            if (Disabled)
                return;

            // Order matters: Config has to be loaded before registerLogSources and createLogFiles
            // read its flags, and the session serializer hooks are set before the GUI server is
            // initialized.
            CyneTra.JSVersion = JSVersion;
            loadConfig();
            registerLogSources();
            createLogFiles();
            OzHttpSession.Serializer = OzSerialize.Serialize_Env;
            OzHttpSession.DeSerializer = OzSerialize.Deserialize_Env;

            OzWebserverGui.Instance.Initialize();
        }

        /// <summary>
        /// Renames Web_Localhost.pfx in the certificate folder to a name that carries the
        /// hardware-based hash, overwriting any file already there; if the old file is missing it
        /// does nothing. The log line strips the folder prefix from both paths with
        /// Substring(Root.Length).
        /// </summary>
        private void upgradeTo10_3_168(OzLogSource logSource)
        {
            string Root = OzCertificate.Dir;
            string dir = Root;
            string old = Path.Combine(dir, "Web_Localhost.pfx");
            if (!File.Exists(old))
                return;

            OzLogger.Log(logSource,LogLevel.Debug,"Working dir: "+ Root);
            string timbre = ZaltaVel.FileHashFromHardwareId;
            var name_new = Path.Combine(dir, "Web_Localhost_" + timbre + ".pfx");
            File.Move(old, name_new, true);
            OzLogger.Log(logSource,LogLevel.Debug,"File renamed: "+old.Substring(Root.Length)+" --> " + name_new.Substring(Root.Length) );
        }

        /// <summary>
        /// Registers the 404 and Close pages in the sitemap, each with the main layout.
        /// </summary>
        protected override void DoAddSitemapNodes()
        {
            addPage_404();
            addPage_Close();
        }

        private void addPage_404()
        {
            OzGPL_404 p404 = new OzGPL_404();

            var page404 = OzSiteMap.Instance.AddChild("404", "404", p404, OzVisibility.Visible);
            page404.PageLayout = new OzGPL_Main();
            // The guest group is added only when its ID is not already a key, so running this
            // twice does not add it twice.
            if (!page404.AllowedUserGroups.ContainsKey(OzUserGroupManager.Instance.GroupGuests.ID))
                page404.AllowedUserGroups.Add(OzUserGroupManager.Instance.GroupGuests);
        }

        private void addPage_Close()
        {
            Page_Close p1 = new Page_Close();

            var page = OzSiteMap.Instance.AddChild("Close", "Close", p1, OzVisibility.Visible);
            page.PageLayout = new OzGPL_Main();
            if (!page.AllowedUserGroups.ContainsKey(OzUserGroupManager.Instance.GroupGuests.ID))
                page.AllowedUserGroups.Add(OzUserGroupManager.Instance.GroupGuests);
        }


        private void loadConfig()
        {
            Config = OzWebserverGui.LoadOrCreateConfig();
        }

        protected override OzFeature[] DoGetDependencies()
        {
            // These features are listed as dependencies of this one.
            return new OzFeature[]
            {
                OzFeatureNet.Instance,
                OzFeatureLogging.Instance,
                OzFeatureEmbeddedResources.Instance,
                OzFeatureMyComputer.Instance,
                OzFeatureEncryption.Instance,
                OzFeatureServers.Instance,
                OzFeatureExtensionsPlatform.Instance
            };
        }

        /// <summary>
        /// Called from the constructor, so the three log sources are kept out of the syslog before
        /// the feature is initialized.
        /// </summary>
        private void setupLogging()
        {
            excludeLogSources();
        }

        private void registerLogSources()
        {
            // Each source appears on the system events page only when its config flag is on.
            if (Config.LogHttpRequests) Page_SystemEvents.RegisterLogSource("Webserver", LogSourceGpc);
            if (Config.LogWssRequests) Page_SystemEvents.RegisterLogSource("Websocket", LogSourceWebsocket);
            if (Config.LogRequestFilters) Page_SystemEvents.RegisterLogSource("Webfilters", LogSourceRequestFilters);
        }

        private void excludeLogSources()
        {
            OzSystemLogger.ExcludeFromSyslog(LogSourceGpc);
            OzSystemLogger.ExcludeFromSyslog(LogSourceWebsocket);
            OzSystemLogger.ExcludeFromSyslog(LogSourceRequestFilters);
        }

        private void createLogFiles()
        {
            // Each enabled category gets its own file consumer, so access, socket and filter logs
            // go to three separate files.
            if (Config.LogHttpRequests)
            {
                OzLogConsumerFile fileLogConsumer = new OzLogConsumerFile(new OzLogConsumerFileConfig("webserver_access.log"));
                OzSystemLogger.RegisterLogConsumer(OzFeatureWebserver.LogSourceGpc, fileLogConsumer);
            }
            if (Config.LogWssRequests)
            {
                OzLogConsumerFile fileLogConsumer = new OzLogConsumerFile(new OzLogConsumerFileConfig("webserver_socket.log"));
                OzSystemLogger.RegisterLogConsumer(OzFeatureWebserver.LogSourceWebsocket, fileLogConsumer);
            }
            if (Config.LogRequestFilters)
            {
                OzLogConsumerFile fileLogConsumer = new OzLogConsumerFile(new OzLogConsumerFileConfig("webserver_filtres.log"));
                OzSystemLogger.RegisterLogConsumer(OzFeatureWebserver.LogSourceRequestFilters, fileLogConsumer);
            }
        }

        #endregion

        #region Starting and Stopping

        protected override void DoStart()
        {
            if (Disabled)
                return;

            // Logs a boot marker to both sources, makes sure the configured web root exists,
            // connects the GUI server and hands it to the service manager without starting it,
            // then connects the websocket server and logs the active filter list.
            base.DoStart();
            OzLogger.Log(LogSourceGpc, LogLevel.Debug, "--------------- Boot Web ---------------");
            OzLogger.Log(LogSourceWebsocket, LogLevel.Debug, "--------------- Boot Socket ---------------");

            ZenbeNex.CreateDirIfNe(Config.WWWRoot);
            OzWebserverGui.Instance.Connect();
            OzSrvManager.Instance.AddWithoutStart(OzWebserverGui.Instance);

            enableGPCEvaluationDebugging();
            OzWebsocketServerDotnet.Instance.Connect();
            OzWebserverGui.Instance.LogCurrentFilterList();
        }

        public void EnableGUI()
        {
            if (GUIEnabled)
                return;
            OzWebserverGui.Instance.EnableListener();
            GUIEnabled = true;
        }

        public void DisableGUI()
        {
            if (!GUIEnabled)
                return;
            OzWebserverGui.Instance.DisableListener();
            GUIEnabled = false;
        }




        protected override void DoStop()
        {
            // Disconnects the websocket server first and then the GUI server, the reverse of
            // DoStart, before the base stop runs.
            OzWebsocketServerDotnet.Instance.Disconnect();
            OzWebserverGui.Instance.Disconnect();
            base.DoStop();
        }
        #endregion

        #region Debugging setup
        /// <summary>
        /// Maps a GPC ID to the tick at which its evaluation started; logGPCEvalStarted adds the
        /// entry and logGPCEvalEnded removes it to work out the elapsed time.
        /// </summary>
        private ConcurrentDictionary<string, int> gpcEvalLog;

        private void enableGPCEvaluationDebugging()
        {
            var config = OzFeatureLogging.ConfigOfLogging;
            bool wantLogExecTimes = config.IncludeExecTimes;
        }

        /// <summary>
        /// Records the start tick; TryAdd keeps the first tick when the same ID is already being
        /// timed, and any exception is swallowed.
        /// </summary>
        private void logGPCEvalStarted(OzGPC gpc)
        {
            try
            {
                // t0
                gpcEvalLog.TryAdd(gpc.ID, Environment.TickCount);
            }
            catch
            {
                // ignored
            }
        }

        private void logGPCEvalEnded(OzGPC gpc,OzHttpRequestParams requestParams)
        {
            try
            {
                
                // t1 
                if (gpcEvalLog.TryRemove(gpc.ID, out var t0))
                {
                    
                    // A negative difference is dropped. Example: start 5000 and end 5250 gives 250
                    // ms, logged as ExceptionHandled; an end of 6500 gives 1500 ms, logged as
                    // Error; 80 ms is not logged at all.
                    int t_delta = Environment.TickCount - t0;
                    if (t_delta < 0)
                        return;
                    if (t_delta > 100)
                    {
                        LogLevel logLevel = LogLevel.ExceptionHandled;
                        if (t_delta > 1000)
                            logLevel = LogLevel.Error;
                        OzLogger.Log(LogSourceGpc,logLevel, "GPC eval of " + gpc.GetType().Name + " (" +gpc.ToString()+") took " + t_delta + " ms");
                    }
                }
            }
            catch
            {
                // ignored
            }
        }
        #endregion

        #region Singleton

        private static OzFeatureWebserver _instance;
        private static readonly object _sync = new object();
        public static OzFeatureWebserver Instance
        {

            get
            {
                // Double-checked lock: the second check inside the lock stops two threads from
                // each building an instance, and OzWebserverGui.Setup runs once, right after the
                // first instance is made, while the lock is held.
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance != null)
                            return _instance;
                        _instance = new OzFeatureWebserver();
                        OzWebserverGui.Setup();
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Protected, so instances come from Instance or from a subclass.
        /// </summary>
        protected OzFeatureWebserver()
        {
            this.setupLogging();
        }

        #endregion



    }
}
