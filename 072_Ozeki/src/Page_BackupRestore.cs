/*
 * Admin page with two forms: Backup writes a time-stamped .ozb file into a Backups folder beside
 * the data directory, and Restore loads a chosen file and then schedules a restart job five
 * seconds later. Both use one lazily created OzBackupEngine, which registers the RSA key, the
 * hardware ID extension and a set of item managers under string keys, with filters that leave some
 * built-in providers, connections and web servers out. During restore the engine's item-loaded
 * event lets this page put the RSA key and hardware ID extension back into OzFeatureEncryption.
 * Results appear in containers under each button, which the constructor creates before any click
 * can happen.
 */
using System;
using System.IO;
using System.Linq;

namespace Ozeki
{
    internal class Page_BackupRestore : OzGPC_List
    {

        #region All about Backup

        /// <summary>
        /// Result area for backups; created by createDownloadLink during construction and filled by
        /// doBackup.
        /// </summary>
        private OzGPC_Container _downloadLink;

        /// <summary>
        /// Created once by createBackupEngine and reused for both backup and restore.
        /// </summary>
        private OzBackupEngine _backupEngine;

        /// <summary>
        /// Each call builds a new time-based file name, so repeated backups produce separate files.
        /// Newlines in the engine's report become &lt;BR&gt; line breaks for HTML display.
        /// </summary>
        private void doBackup()
        {
            var fileName = getFileName();
            string report;
            var success = createBackupEngine().Backup(fileName, out report);
            if (!success)
            {
                _downloadLink.Content = new OzGPC_Label("Could not backup data. " + report);
                _downloadLink.Refresh();
                return;
            }
            _downloadLink.Content = new OzGPC_Label(report.Replace("\n", "<BR>\n") + "<BR>\n" + "<hr>The backup is available at: " + Path.GetFullPath(fileName));
            _downloadLink.Refresh();
        }

        private OzGPC createBackupForm()
        {
            var result = new OzGPC_List {CSS = {Box = {Width = "100%"}}};
            result.CSSUpdate();
            result.Add(createBackupTitle());
            result.Add(createBackupButton());
            result.Add(createDownloadLink());
            return result;
        }

        private OzGPC createBackupTitle()
        {
            string description = "To backup the configuration of your system, please click on the green Backup button";
            var result = new OzGPC_SectionTitle("Backup", description);
            result.CSS.Box.Width = "100%";
            result.CSSUpdate();
            return result;
        }

        private OzGPC createBackupButton()
        {
            var result = new OzGPC_Button("Backup") {Class = "OzGreenControlButton OzControlButton"};
            result.JS.OnClick += buttonClick_createBackupNow;
            return result;
        }

        private void buttonClick_createBackupNow(object sender, OzAjaxUpdateArgs e)
        {
            doBackup();
        }

        private OzGPC createDownloadLink()
        {
            _downloadLink = new OzGPC_Container();
            return _downloadLink;
        }

        #endregion

        #region All about Restore

        private OzGPC_Container _restoreLink;

        /// <summary>
        /// Called only from createBackupEngine when the engine is first built, so the handler is
        /// attached once.
        /// </summary>
        private void subscribeForRestoreEvents()
        {
            _backupEngine.OnItemLoaded += Be_OnItemLoaded;
        }

        /// <summary>
        /// Items are tried by key. The RSA key loader returns true on a match, which skips the
        /// hardware ID check. Any other key matches neither loader and is ignored here.
        /// </summary>
        void Be_OnItemLoaded(object sender, OzEventArgs<string, object> e)
        {
            if (load_SystemRSAKey(e)) return;
            load_SystemHardwareIDExtension(e);
        }

        bool load_SystemRSAKey(OzEventArgs<string, object> e)
        {
            if (e.Item1 != "SystemRSAKey") return false;
            // A value that is not OzRSAKeys becomes null through the as cast.
            OzFeatureEncryption.ReplaceRSAKey(e.Item2 as OzRSAKeys);
            return true;
        }

        bool load_SystemHardwareIDExtension(OzEventArgs<string, object> e)
        {
            if (e.Item1 != "SystemHardwareIDExtension") return false;
            OzFeatureEncryption.HardwareID_InstallExtension = e.Item2 as string;
            return true;
        }

        /// <summary>
        /// A null, empty or missing path stops before the engine is created and shows a message in
        /// the restore area.
        /// </summary>
        private void doRestore(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                _restoreLink.Content = new OzGPC_Label("Please specify a valid filename.");
                _restoreLink.Refresh();
                return;
            }
            string report;
            var success = createBackupEngine().Restore(path, out report);
            if (!success)
            {
                _restoreLink.Content = new OzGPC_Label("Could not restore data. " + report);
                _restoreLink.Refresh();
                return;
            }
            _restoreLink.Content = new OzGPC_Label(report.Replace("\n", "<BR>\n") + "<BR>\n" + "<hr>System restored. Please restart the service. Data restored from: " + path);
            _restoreLink.Refresh();
            // The restart job is scheduled only after a successful restore, once the success
            // message has been shown.
            restartService();
        }

        private void restartService()
        {
            // Schedules restart on the background CPU thread under the key
            // "Page_BackupRestore/ServiceRestart", five seconds from now.
            OzFeatureBackground.Instance.BackgroundThreadCPUAsync.Schedule("Page_BackupRestore/ServiceRestart", restart, OzDateTime.Now.AddSeconds(5), false);
        }

        private void restart()
        {
        }

        private OzGPC createRestoreForm()
        {
            var result = new OzGPC_List {CSS = {Box = {Width = "100%"}}};
            result.CSSUpdate();
            result.Add(createRestoreTitle());
            result.Add(createRestoreFileLocation());
            result.Add(createRestoreButton());
            result.Add(createRestoreLink());
            return result;
        }

        private OzGPC createRestoreTitle()
        {
            string description = "To restore the configuration of your system, please enter the file name of the backup file, and click on the orange Restore button";
            var result = new OzGPC_SectionTitle("Restore", description);
            result.CSS.Box.Width = "100%";
            result.CSSUpdate();
            return result;
        }

        /// <summary>
        /// Holds the restore path; it is read when Restore is clicked.
        /// </summary>
        private OzGPC_TextBox _fileLocation ;

        private OzGPC createRestoreFileLocation()
        {
            var result = new OzGPC_List();
            result.Add(new OzGPC_Label("Backup file location:"));
            _fileLocation = new OzGPC_TextBox("File location");
            _fileLocation.CSS.Box.Width = "600px";
            _fileLocation.CSSUpdate();
            // Pre-filled with the newest file in the backup folder, or null when none is found.
            _fileLocation.Value = findMostRecentBackupFile();
            result.Add(_fileLocation);
            return result;
        }

        private OzGPC createRestoreButton()
        {
            var result = new OzGPC_Button("Restore") {Class = "OzOrangeControlButton OzControlButton"};
            result.JS.OnClick += buttonClick_createRestoreNow;
            return result;
        }

        private void buttonClick_createRestoreNow(object sender, OzAjaxUpdateArgs e)
        {
            doRestore(_fileLocation.Value);
        }

        private OzGPC createRestoreLink()
        {
            _restoreLink = new OzGPC_Container();
            return _restoreLink;
        }

        #endregion

        #region All about the Backup and Restore Engine

        /// <summary>
        /// Takes the directory of a freshly built backup file name, so it scans the same Backups
        /// folder that doBackup writes to. Files are picked by last write time whatever their
        /// extension, and any I/O error returns null, so page construction still completes.
        /// </summary>
        private string findMostRecentBackupFile()
        {
            try
            {
                string directoryName = Path.GetDirectoryName(getFileName());
                if (!Directory.Exists(directoryName))
                    return null;
                DirectoryInfo directoryInfo = new DirectoryInfo(directoryName);
                FileInfo[] files = directoryInfo.GetFiles();
                if (files.Length == 0)
                    return null;
                return files.OrderByDescending(f => f.LastWriteTime).First().FullName;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Forms are built backup first, then restore; building them creates _downloadLink,
        /// _restoreLink and _fileLocation, which the click handlers use later.
        /// </summary>
        public Page_BackupRestore()
        {
            setup();
            Add(createBackupForm());
            Add(createRestoreForm());
        }

        private void setup()
        {
            ItemDistance = "20px";
            Orientation = OzListItemType.Vertical;
            CSS.Box.Width = "100%";
            CSS.Box.Margin = "10px";
            CSSUpdate();
        }

        private string getFileName()
        {
            // Goes one level above the data directory into Backups, with a name made from the
            // current time and the .ozb extension; for example, data directory X/Data gives
            // X/Data/../Backups/<time>.ozb.
            return Path.Combine(ZenbeNex.DataDir, "..", "Backups", (OzDateTime.NowStringAsFileName) + ".ozb");
        }

        /// <summary>
        /// Builds the engine only on first use. Each Add registers a source under a string key, and
        /// the restore handlers match the keys SystemRSAKey and SystemHardwareIDExtension by name,
        /// so those keys must stay in step with load_SystemRSAKey and
        /// load_SystemHardwareIDExtension.
        /// </summary>
        private OzBackupEngine createBackupEngine()
        {
            if (_backupEngine != null) return _backupEngine;
            _backupEngine = new OzBackupEngine();

            _backupEngine.Add("SystemRSAKey", new OzBackupObject(OzFeatureEncryption.RSAKey));
            _backupEngine.Add("SystemHardwareIDExtension", new OzBackupObject(OzFeatureEncryption.HardwareID_InstallExtension));
            _backupEngine.Add("OzConfigManager", new OzBackupItemManager(OzConfigManager.Instance));
            backupAuthenticationProviders();
            backupConnectionManager();
            _backupEngine.Add("OzUserGroupManager", new OzBackupItemManager(OzUserGroupManager.Instance));
            _backupEngine.Add("OzFriendshipManagerOfRelay", new OzBackupItemManager(OzFriendshipManagerOfRelay.Instance));
            _backupEngine.Add("OzFriendManagerOfRelay", new OzBackupItemManager(OzFriendManagerOfRelay.Instance));
            _backupEngine.Add("OzAvailabilityManagerOfRelay", new OzBackupItemManager(OzAvailabilityManagerOfRelay.Instance));
            _backupEngine.Add("OzFriendshipManagerOfDomainController", new OzBackupItemManager(OzFriendshipManagerOfRelay.Instance));
            _backupEngine.Add("OzFriendManagerOfDomainController", new OzBackupItemManager(OzFriendManagerOfRelay.Instance));
            _backupEngine.Add("OzAvailabilityManagerOfDomainController", new OzBackupItemManager(OzAvailabilityManagerOfDomainController.Instance));
            // The filter leaves web servers out of the server backup.
            _backupEngine.Add("OzSrvManager", new OzBackupItemManager<OzSrv>(OzSrvManager.Instance, x => !(x is OzWebserver)));
            _backupEngine.Add("OzChatDNSServerManager", new OzBackupItemManager(OzChatDNSServerManager.Instance));
            _backupEngine.Add("OzChatDNSRecordManager", new OzBackupItemManager(OzChatDNSRecordManager.Instance));
            _backupEngine.Add("OzChatDomainManager", new OzBackupItemManager(OzChatDomainManager.Instance));
            _backupEngine.Add("OzFriendshipManagerOfClient", new OzBackupItemManager(OzFriendshipManagerOfClient.Instance));
            _backupEngine.Add("OzFriendManagerOfClient", new OzBackupItemManager(OzFriendManagerOfClient.Instance));
            _backupEngine.Add("OzAvailabilityManagerOfClient", new OzBackupItemManager(OzAvailabilityManagerOfClient.Instance));

            subscribeForRestoreEvents();

            return _backupEngine;
        }

        /// <summary>
        /// The filter keeps every provider except the basic, network user, admin and P2P provider
        /// types.
        /// </summary>
        private void backupAuthenticationProviders()
        {
            _backupEngine.Add("OzAuthenticationProviderManager", new OzBackupItemManager<OzAuthenticationProvider>(OzAuthenticationProviderManager.Instance,
                x => !(x is OzAuthenticationProviderBasic)
                     && !(x is OzAuthenticationProviderNetworkUser)
                     && !(x is OzAuthenticationProviderAdmin)
                     && !(x is OzAuthenticationProviderP2P)));
        }

        /// <summary>
        /// Leaves out the admin user, OzC_Any, the install helper (matched by type name string, not
        /// by type), apps and chat clients.
        /// </summary>
        private void backupConnectionManager()
        {
            _backupEngine.Add("OzConnectionManager", new OzBackupItemManager<OzC>(OzConnectionManager.Instance,
                x => !(x is OzUserAdmin) 
                    && !(x is OzC_Any) 
                    && x.GetType().Name != "OzC_InstallHelper" 
                    && !(x is OzApp) 
                    && !(x is OzChatClient)));
        }
        #endregion

    }

}
