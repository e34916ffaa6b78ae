/*
 * Sets up a PHP web site inside the host application and plugs it into the existing web server.
 * Initialization first wires a dedicated log file, then resolves a version-specific web root and
 * the PHP executable, locates or installs the site's data and config directories, and starts the
 * user creator with them. Starting inserts a PHP request filter only when initialization reached
 * its end. All resolved paths live in static fields, and the feature itself is a lazily created
 * singleton.
 */
using Ext.PHP.Windows;

namespace Ozeki
{
	/// <summary>
	/// A PHP web server
	/// </summary>
	[OzA_NiceTypeName("MyOzeki")]
	public class OzFeatureMyOzeki : OzFeature
	{
		private static readonly object _sync = new object();

        /// <summary>
        /// PHP executable
        /// </summary>
        public static string PathPHPExe;

        /// <summary>
        /// Absolute path of the directory on the harddisk containing the web site
        /// </summary>
        public static string PathWWWRoot;


        /// <summary>
        /// Data directory for the web site
        /// </summary>
        public static string DataDir;
        /// <summary>
        /// Config directory of the web site
        /// </summary>
        public static string ConfigDir;
        /// <summary>
        /// Registrations directory for the web site
        /// </summary>
        public static string RegDir;

        /// <summary>
        /// Place HTTP requests in log
        /// </summary>
        public static bool LogHttpRequests;

        /// <summary>
        /// Was initialization successful?
        /// </summary>
        public static bool IsInitialized;

		/// <summary>
		/// Exclusive. Log source assigned to this instance
		/// </summary>
		public static OzLogSource LogSourceListener;


        protected override void DoInitialize()
		{
            setupLogging();

            // The web root is chosen per master version, so a different version looks in a
            // different directory and, finding no config there, installs a fresh copy.
            string phpVersionDir = "v" + OzFeatureMyComputer.MasterVersion.ToString(3);

            PathWWWRoot = System.IO.Path.Combine(ZenbeNex.OzekiDir(), "Common", "PHP.Ozeki", phpVersionDir);
            PathWWWRoot = CyneTraStrings.PreparePath(PathWWWRoot);

            PathPHPExe = OzPHP_ResourceManager.PhpExe();

            OzLogger.Log(LogSource, LogLevel.Debug, "Root dir: " + PathWWWRoot);
            OzLogger.Log(LogSource, LogLevel.Debug, "PHP exe: " + PathPHPExe);

            string error;
            // Because of short-circuiting, getDataDir is skipped when ozekiconfig is missing.
            // Either failure leads to an install followed by exactly one retry of the lookup. Any
            // early return leaves IsInitialized false, which makes DoStart do nothing.
            if (!configDirExists(PathWWWRoot) || !getDataDir(PathWWWRoot, out DataDir, out ConfigDir, out error))
            {
                if (!OzMyOzekiSetup.Install(PathWWWRoot, out error))
                {
                    OzLogger.Log(LogSource, LogLevel.Error, "Could not setup myozeki system. " + error);
                    return;
                }

                if (!getDataDir(PathWWWRoot, out DataDir, out ConfigDir, out error))
                {
                    OzLogger.Log(LogSource, LogLevel.Error, "Could not myozeki data directory. " + error);
                    return;
                }
            }

            OzLogger.Log(LogSource, LogLevel.Debug, "Data dir: " + DataDir);
            OzLogger.Log(LogSource, LogLevel.Debug, "Config dir: " + ConfigDir);

            // Must follow the directory lookup, since the registrations path is built from
            // DataDir.
            setupUserCreator();

            IsInitialized = true;
        }

        private void setupUserCreator()
        {
            RegDir = System.IO.Path.Combine(DataDir, "registrations");

            OzMyOzekiUserCreator.Instance.RegDir = RegDir;
            OzMyOzekiUserCreator.Instance.ConfigDir = ConfigDir;
            OzMyOzekiUserCreator.Instance.Start();
        }

        protected override void DoStart()
        {
            if (!IsInitialized)
            {
                return;
            }

            OzHttpRequestFilterPHP php = new OzHttpRequestFilterPHP();
            php.PHPExe = OzPHP_ResourceManager.PhpCgiExe();
            php.WWWRoot = PathWWWRoot;
            // The integration callback gets a chance to alter each PHP request before it runs.
            php.ModifyPHPRequest = OzMyOzekiIntegration.IntegrateOzeki10UsersAndSessions;

            OzWebserverGui.Instance.InsertFilter(php);

            OzAuthenticationProviderLocalUsers.Create();
        }

        protected override OzFeature[] DoGetDependencies()
        {
            // Lists the features this one relies on, including the web server that DoStart inserts
            // its filter into.
            return new OzFeature[] { OzFeatureCommunication.Instance, OzFeatureAuthentication.Instance, OzFeatureServers.Instance, OzFeatureWebserver.Instance };
        }

        /// <summary>
        /// Checks only for the ozekiconfig folder under the root. The local ConfigDir hides the
        /// static field, so the static is left unchanged.
        /// </summary>
        private bool configDirExists(string wwwRoot)
        {
            string ConfigDir = System.IO.Path.Combine(wwwRoot, "ozekiconfig");
            if (!System.IO.Directory.Exists(ConfigDir))
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Starts from the defaults wwwRoot/ozekidata and wwwRoot/ozekiconfig. A dirs.php file can
        /// replace either one through its datadir and configdir keys, and a key that is absent
        /// keeps its default. The result is true only when both final directories exist. If
        /// dirs.php is missing or cannot be read, the check is made on the defaults alone, and in
        /// the unreadable case error may be set even though the return is true.
        /// </summary>
        private bool getDataDir(string wwwRoot, out string dataDir, out string configDir, out string error)
        {
            dataDir = System.IO.Path.Combine(wwwRoot, "ozekidata");
            configDir = System.IO.Path.Combine(wwwRoot, "ozekiconfig");

            bool success = System.IO.Directory.Exists(dataDir) && System.IO.Directory.Exists(configDir);
            error = null;

            string dirsFile = System.IO.Path.Combine(wwwRoot, "ozekiconfig", "dirs.php");
            if (!System.IO.File.Exists(dirsFile))
            {
                return success;
            }

            string[] lines;
            if (!ZenbeNex.ReadFileLines(dirsFile, out lines, out error))
            {
                return success;
            }

            string[] lines2 = OzPHPConfigFile.RemoveCommentsAndEmptyLines(lines);

            string s;
            if (OzPHPConfigFile.GetValueFromConfigFile(lines2, "configdir", out s))
            {
                configDir = s;
            }
            if (OzPHPConfigFile.GetValueFromConfigFile(lines2, "datadir", out s))
            {
                dataDir = s;
            }

            success = System.IO.Directory.Exists(dataDir) && System.IO.Directory.Exists(configDir);
            return success;
        }





        private void setupLogging()
		{
			// log source for this feature
			setupFeatureLogSource();
		}

		private void setupFeatureLogSource()
		{
			// The relative path MyOzeki/Webserver.txt gives this feature its own log file.
			// Excluding the source from the syslog keeps these entries out of the shared system
			// log.
			OzLogConsumerFile log1 = new OzLogConsumerFile(new OzLogConsumerFileConfig(System.IO.Path.Combine("MyOzeki", "Webserver.txt")));
			OzSystemLogger.RegisterLogConsumer(LogSource, log1);

			OzSystemLogger.ExcludeFromSyslog(LogSource);
		}
		




		#region Singleton stuff

		/// <summary>
		/// Double-checked creation: the first check avoids taking the lock once the instance
		/// exists. The second check, inside the lock, stops two racing threads from each creating
		/// an instance.
		/// </summary>
		public static OzFeatureMyOzeki Instance
		{
			get
			{
				if (_instance != null)
				{
					return _instance;
				}

				lock (_sync)
				{
					if (_instance != null)
					{
						return _instance;
					}

					_instance = new OzFeatureMyOzeki();
					return _instance;
				}
			}
		}
		private static OzFeatureMyOzeki _instance;

		/// <summary>
		/// Private so the only way to get the feature is through Instance.
		/// </summary>
		private OzFeatureMyOzeki()
		{
		}

		#endregion


	}
}
