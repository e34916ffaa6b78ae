/*
 * Provides the cluster admin grid for synchronized folder and file entries, plus a WebClient whose
 * requests can carry a timeout in seconds. Insert, update and delete requests are let through only
 * under the cluster role checks, and inserts and updates must first pass a path-overlap check
 * against all other stored entries. After each accepted change, AutoSave pushes the synchronized
 * list to every online computer. For an inserted or updated entry, it also sends that file or
 * folder to the other computers.
 */
using System;
using System.Collections.Generic;
using Ozeki;
using Ozeki.Base;

namespace Ozeki
{

    class OzClusterWebClient : System.Net.WebClient
    {
        /// <summary>
        /// Zero or negative leaves the request's own timeout unchanged; for example, 30 sets
        /// Timeout to 30000 milliseconds.
        /// </summary>
        public int TimeoutInSec = 0;

        protected override System.Net.WebRequest GetWebRequest(Uri uri)
        {
            System.Net.WebRequest webRequest = base.GetWebRequest(uri);
            if (TimeoutInSec > 0)
                webRequest.Timeout = TimeoutInSec * 1000;

            return webRequest;
        }
    }
    /// <summary>
    /// The grid with form used to edit the <see cref="OzSynchronizedFolder">OzSynchronizedFolder</see> configuration.
    /// </summary>
    public class OzGPC_SynchronizedFoldersGridWithForm : OzGPC_GWF<OzSynchronizedFolder>
    {
        /// <summary>
        /// Initializes the OzGPC_SynchronizedFoldersGridWithForm.
        /// </summary>
        /// <param name="grid">The <see cref="OzGPC_Grid{OzSynchronizedFolder}">OzGPC_Grid</see> that lists the synchronized folders.</param>
        public OzGPC_SynchronizedFoldersGridWithForm(OzGPC_Grid<OzSynchronizedFolder> grid) :
            base(grid, OzEntityDescription.Create(typeof(OzSynchronizedFolder)), false)
        {
        }

        /// <summary>
        /// Handles the form's insert, accepting it when the cluster is not running or when this
        /// computer is the Master.
        /// </summary>
        protected override void Form_OnDataForInsertAvailable(object sender, OzAjaxUpdateArgs_WithItem e)
        {
            if (!OzClusterManager.Instance.IsStarted || OzClusterManager.Instance.IsStarted && OzClusterComputerManager.Instance.MyComputer.CurrentRole == OzClusterNodeRole.Master)
            {
                OzSynchronizedFolder newConfig = (OzSynchronizedFolder)e.Item;

                // Validation runs before the base insert, so a rejected entry is never stored or
                // synchronized.
                if (!CheckConfigIsValid(newConfig))
                    return;

                base.Form_OnDataForInsertAvailable(sender, e);
                // Called after the base insert so the pushed list already includes the new entry.
                AutoSave(newConfig);
            }
            else
            {
                OnDenied();
            }
        }

        private void OnValidationFailed(string msg)
        {
            OzGPC_ListDialog.ShowMessage(this, new OzGPC_MessageBox(msg, "", Ozeki.OzMessageBoxType.Ok));
            OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Debug, msg);
        }

        /// <summary>
        /// Returns false when the entry clashes with another stored entry; only the folder branch
        /// shows a message. Files clash only on an identical path, while folders clash on equal,
        /// parent or child paths.
        /// </summary>
        private bool CheckConfigIsValid(OzSynchronizedFolder newConfig)
        {
            // The entry's own stored copy (same ID, when updating) is no other entry, so it is left out.
            List<OzSynchronizedFolder> allConfigs = OzSynchronizedFolderManager.Instance.Select().Where(x => x.ID != newConfig.ID).Query();

            if (newConfig.Type == FileOrDir.File)
            {
                if (allConfigs.Any(x => x.ConfigPath == newConfig.ConfigPath))
                {
                    return false;
                }
                else
                    return true;
            }
            else
            {
                string combinedString = string.Empty;
                // The trailing backslash makes Uri.IsBaseOf treat the folder itself as the base;
                // without it, the last segment is dropped, so C:\cfg would count as a base of
                // C:\other.
                if (!newConfig.ConfigPath.EndsWith("\\"))
                {
                    combinedString = newConfig.ConfigPath + "\\";
                }
                else
                    combinedString = newConfig.ConfigPath;

                // A path that is not absolute makes the Uri constructor throw.
                Uri newConfigUri = new Uri(combinedString);

                foreach (var config in allConfigs)
                {
                    if (!config.ConfigPath.EndsWith("\\"))
                    {
                        combinedString = config.ConfigPath + "\\";
                    }
                    else
                        combinedString = config.ConfigPath;

                    Uri configUri = new Uri(combinedString);

                    // Example: new C:\cfg becomes C:\cfg\, and stored C:\cfg\sub becomes
                    // C:\cfg\sub\; the first is a base of the second, so the insert is refused.
                    if (configUri == newConfigUri ||
                        configUri.IsBaseOf(newConfigUri) ||
                        newConfigUri.IsBaseOf(configUri))
                    {
                        OnValidationFailed("You already have a path, which is base or sub path of the specified path. Please specify the path that includes the largest amount of configurations.");
                        return false;
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Updates require both a running cluster and the Master role, unlike insert and delete,
        /// which also allow a stopped cluster.
        /// </summary>
        protected override void Form_OnUpdatedDataAvailable(object sender, OzAjaxUpdateArgs_WithItem e)
        {
            if (OzClusterManager.Instance.IsStarted && OzClusterComputerManager.Instance.MyComputer.CurrentRole == OzClusterNodeRole.Master)
            {
                OzSynchronizedFolder newConfig = (OzSynchronizedFolder)e.Item;
                if (!CheckConfigIsValid(newConfig))
                    return;

                base.Form_OnUpdatedDataAvailable(sender, e);
                AutoSave(newConfig);
            }
            else
            {
                OnDenied();
            }
        }

        protected override void DeleteButton_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            if (!OzClusterManager.Instance.IsStarted || OzClusterManager.Instance.IsStarted && OzClusterComputerManager.Instance.MyComputer.CurrentRole == OzClusterNodeRole.Master)
            {
                base.DeleteButton_OnClick(sender, e);
                // With no entry passed, AutoSave only resends the synchronized list.
                AutoSave();
            }
            else
                OnDenied();
        }

        /// <summary>
        /// Shows the refusal in a dialog and logs it at Debug level.
        /// </summary>
        private void OnDenied()
        {
            string msg = "You have to be a Master to modify the service configurations!";

            OzGPC_ListDialog.ShowMessage(this, new OzGPC_MessageBox(msg, "", Ozeki.OzMessageBoxType.Ok));
            OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Debug, msg);
        }

        /// <summary>
        /// Saving synchronized folder configuration files to avoid the necessity of manual saving. Since the other computers start new configurations, they have to be overwritten.
        /// </summary>
        public void AutoSave(OzSynchronizedFolder config = null)
        {
            OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Info, "Service configurations saved successfully!");

            // Without a running cluster, nothing is sent; only the log line above is written.
            if (!OzClusterManager.Instance.IsStarted)
                return;

            // Only computers whose state is Online receive the updated list.
            var onlineComputers = OzClusterComputerManager.Instance.Select().Where(x => x.State == OzComputerState.Online).Query();
            foreach (var computer in onlineComputers)
            {
                OzClusterConfigSynchronizer.Instance.SendSynchronizedFilesAndDirectoriesToComputer(computer);
            }

            if (config == null || !OzClusterManager.Instance.IsStarted)
                return;

            // A file entry is wrapped as a Changed event built from its directory and file name,
            // then passed to the remote send-and-delete routine. A folder entry is sent as a whole
            // to all computers.
            if (config.Type == FileOrDir.File)
            {
                List<System.IO.FileSystemEventArgs> deleted = new List<System.IO.FileSystemEventArgs>();
                deleted.Add(new System.IO.FileSystemEventArgs(System.IO.WatcherChangeTypes.Changed, System.IO.Path.GetDirectoryName(config.ConfigPath), System.IO.Path.GetFileName(config.ConfigPath)));

                OzClusterConfigSynchronizer.Instance.SendAndDeleteFilesOnRemoteComputers(deleted);
            }
            else
            {
                OzClusterConfigSynchronizer.Instance.SendFolderToAllComputers(config);
            }
        }
    }
}
