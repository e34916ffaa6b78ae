/*
 * Runs the update settings app and relays update notices, dropped as files into a shared
 * PopupNotification folder, to every administrator as pending tray notifications. At start, files
 * already in the folder are read and deleted in one pass. A watcher then hands each newly created
 * file with an extension to a background job, which waits for the writer to release the file
 * before reading, deleting and relaying it. Both paths end in registerNotification, and the app
 * also lazily obtains its auto-update configuration from the config manager.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name="OzAppVeldaFen", Namespace="Ozeki")]
    public class OzAppVeldaFen : OzApp
    {
        /// <summary>
        /// Cached result of LoadConfig; null until the first call.
        /// </summary>
        private OzConf_AutoUpdate _config;

        /// <summary>
        /// Returns the cached config if set. Otherwise it looks the config up by ConfigID, and if
        /// the entry is missing or not an OzConf_AutoUpdate, creates a new one with that ID and
        /// adds it to the manager, so later calls reuse that object.
        /// </summary>
        public OzConf_AutoUpdate LoadConfig()
        {
            if(_config != null)
            {
                return _config;
            }

            if (OzConfigManager.Instance.ContainsKey(OzConf_AutoUpdate.ConfigID))
            {
                OzConf conf = OzConfigManager.Instance[OzConf_AutoUpdate.ConfigID];
                _config = conf as OzConf_AutoUpdate;
            }

            if (_config == null)
            {
                _config = new OzConf_AutoUpdate();
                _config.ID = OzConf_AutoUpdate.ConfigID;
                OzConfigManager.Instance.Add(_config);
            }

            return _config;
        }

        public override string AppName
        {
            get
            {
                return "VeldaFen";
            }
        }

        protected override void CreateRootPage()
        {
            base.CreateRootPage();
            this.Toolbar.SetRightContent(new OzGPC_Image("OZEKI_App_image.svg"));
        }

        public const string Desktop_icon = "OzIcon_household/desk-3.svg";
        public override string Icon { get => Desktop_icon; }

        protected override OzAppLabeling DefaultLabel()
        {
            return OzAppLabeling_VeldaFen.Instance;
        }

        /// <summary>
        /// Handles notice files present before the watcher starts, since the watcher only reports
        /// files created after it is enabled.
        /// </summary>
        private void pickupNotifications()
        {
            string[] notifications = getNotifications();
            if (notifications.Length == 0)
                return;

            foreach (var notification in notifications)
            {
                registerNotification(notification);
            }
        }

        private string[] getNotifications()
        {
            string notifDir = getPopupNotifDir();
            if (!Directory.Exists(notifDir))
            {
                return new string[] { };
            }

            string[] files = Directory.GetFiles(notifDir, "*", SearchOption.AllDirectories);
            var result = new List<string>();
            foreach (var file in files)
            {
                string content = readFile(file);
                // Deletion is attempted right after reading whatever the content, so an empty file
                // is discarded rather than left for the next start; only non-empty text becomes a
                // notice.
                removeFile(file);
                if (!string.IsNullOrEmpty(content))
                {
                    result.Add(content);
                }
            }

            return result.ToArray();
        }

        private void registerNotification(string message)
        {
            // One notification per member of the administrators group; the ID embeds the
            // administrator's ID, so an administrator with ID admin gets UpdateReady_admin.
            foreach (OzC administrator in OzUserGroupManager.Instance.GroupAdministrators.Members())
            {
                var notif = new OzPendingNotification();
                notif.ID = "UpdateReady_" + administrator.ID;
                notif.Icon = "OzAppLicense_desktop.svg";
                notif.Title = "Update";
                notif.TargetUser = administrator.ID;
                notif.Message = message;
                OzFeatureTrayIcon.Instance.AddPendingNotification(notif);
            }
        }

        private string getPopupNotifDir()
        {
            return Path.Combine(ZenbeNex.DataDirShared, "PopupNotification");
        }

        private string readFile(string filePath)
        {
            try
            {
                return File.ReadAllText(filePath);
            }
            catch (Exception)
            {
                return "";
            }
        }

        private void removeFile(string filePath)
        {
            try
            {
                if (!File.Exists(filePath))
                    return;

                File.Delete(filePath);
            }
            catch (Exception)
            {
            }
        }

        private FileSystemWatcher _watcher;
        private void setupNotifWatcher()
        {
            string notifDir = getPopupNotifDir();
            ZenbeNex.CreateDirIfNe(notifDir);

            _watcher = new FileSystemWatcher(notifDir);
            _watcher.IncludeSubdirectories = true;
            _watcher.Created += handleCreated;
            _watcher.EnableRaisingEvents = true;
        }

        private void handleCreated(object sender, FileSystemEventArgs e)
        {
            // Paths without an extension are ignored, which also skips newly created folders with
            // no dot in their name.
            if (string.IsNullOrEmpty(Path.GetExtension(e.FullPath)))
                return;

            string filePath = e.FullPath;
            processNotifFileAsync(filePath);
        }

        private void processNotifFileAsync(string filePath)
        {
            // Runs off the watcher's event thread, because processing can block for up to the wait
            // timeout.
            OzFeatureBackground.Instance.BackgroundThreadCPUAsync.RunJobAsync("OzAppVeldaFen/processNotifFile", () => processNotifFile(filePath));

        }

        private void processNotifFile(string filePath)
        {
            waitUntilFileReleased(filePath);
            string content = readFile(filePath);
            // If the file could not be read or is empty, it stays in place and no notice is sent;
            // the startup pass on a later start reads and deletes it.
            if (string.IsNullOrEmpty(content))
            {
                return;
            }

            removeFile(filePath);
            registerNotification(content);
        }

        /// <summary>
        /// Polls by opening the file for exclusive reading; an IOException means another process
        /// still holds it, so it sleeps one second and retries. It stops on success, when the file
        /// no longer exists, or when the slept time reaches the timeout: with 10000 ms that is at
        /// most ten waits.
        /// </summary>
        private static void waitUntilFileReleased(string filePath, int timeoutInMs = 10000)
        {
            int sumNotAvailableTime = 0;
            while (File.Exists(filePath) && sumNotAvailableTime < timeoutInMs)
            {
                try
                {
                    FileStream fileStream = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.None);
                    fileStream.Close();
                    break;
                }
                catch (IOException)
                {
                    System.Threading.Thread.Sleep(1 * 1000);
                    sumNotAvailableTime += 1000;
                }
            }
        }

        protected override void CreateGuiPages()
        {
            // The File and Help parents are hidden; Home and About are shown only to group
            // administrator sessions, and About receives this app as its init parameter.
            this.AppSitemap
                .AddChild("File", OzVisibility.Hidden, "")
                .AddChildType("Home", typeof(Page_VeldaFen_Home), OzVisibility.Visible, "Home.svg", OzSessionType.GroupAdministrators);


            this.AppSitemap.AddChild("Help", OzVisibility.Hidden, "").
                AddChildTypeWithInitParam("About", typeof(Page_About), new OzAppVeldaFen[] { this }, OzVisibility.Visible, "Info.svg", OzSessionType.GroupAdministrators);

            this.createDetailsPages();
        }

        private void createDetailsPages()
        {
        }

        protected override void StartApp()
        {
            this.setupLogging();
            // Existing files are handled first, then the watcher takes over for new ones;
            // LoadConfig then caches the config.
            pickupNotifications();
            setupNotifWatcher();
            LoadConfig();
        }

        protected override void StopApp()
        {
        }

        protected override void CreateToolbarButtons()
        {
            string parentPath = "/" + AppName;

            this.Toolbar.AddIcon(
                "Home",
                new OzGPC_ToolbarButton("Home.svg", "Home"),
                false, false,
                parentPath,
                OzTargetPage._self
            );

            this.Toolbar.AddSeparator(false);
            this.Toolbar.AddExitButton(false, false);
        }

        #region Singleton Instance
        private static readonly object sync = new object();
        private static OzAppVeldaFen _instance;
        public static OzAppVeldaFen Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzAppVeldaFen();
                        }
                    }
                }
                return _instance;
            }
        }
        #endregion

        private OzAppVeldaFen()
        {
        }

        protected override void SafeDispose()
        {
            base.SafeDispose();
        }

        /// <summary>
        /// Whenever the framework loads or creates the app, the singleton field points at that
        /// object, so Instance returns it instead of constructing another.
        /// </summary>
        protected sealed override void PerformInitLoadedOrCreated2(OzCreateAction createAction)
        {
            // set instance
            _instance = this;
        }

        private void setupLogging()
        {
            this.M.LogSource = OzLogSource.Create("VeldaFen");
            OzSystemLogger.ExcludeFromSyslog(this.M.LogSource);
            OzLogConsumerFile.CreateLogFile(this.M.LogSource, "VeldaFen");
        }
    }
}
