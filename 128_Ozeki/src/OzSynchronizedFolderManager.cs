/*
 * Singleton store of synchronized folders, persisted, with duplicate ConfigPath values rejected.
 * Construction loads the stored entries, drops those whose path was not found, and schedules a
 * background job ten seconds later. When this node is master, that job drains pending file events
 * from every folder. It then has the config synchronizer requeue earlier failed events and send
 * the new batch to remote computers.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Ozeki
{
    public class OzSynchronizedFolderManager : OzItemManager<OzSynchronizedFolder>
    {
        private static OzSynchronizedFolderManager _instance = null;

        private void StartSyncronizationInBackground()
        {
            OzFeatureBackground.Instance.BackgroundThreadCPUAsync.RunJobAsync("OzSynchronizedFolderManager/StartSyncronizationInBackground", FileSyncronizationEvery10Second);
        }

        private bool _fileSyncInProgress;
        private object _fileSyncLock;

        /// <summary>
        /// The unlocked flag check lets an overlapping call return without waiting for the lock.
        /// The check is repeated under the lock.
        /// </summary>
        private void FileSyncronizationEvery10Second()
        {
            if(_fileSyncInProgress)
            {
                return;
            }

            lock(_fileSyncLock)
            {
                if(_fileSyncInProgress)
                {
                    return;
                }

                if(OzClusterComputerManager.Instance.MyComputer == null)
                {
                    return;
                }

                // Returning here leaves each folder's pending events untouched until a later call
                // on a master.
                if(OzClusterComputerManager.Instance.MyComputer.CurrentRole != OzClusterNodeRole.Master)
                {
                    return;
                }

                _fileSyncInProgress = true;
                List<FileSystemEventArgs> argsList = new List<FileSystemEventArgs>();

                foreach (var syncedFolder in Select().Query())
                {
                    List<FileSystemEventArgs> eventArgsCreated = syncedFolder.GetAndClearFileArgs();
                    argsList.AddRange(eventArgsCreated);
                }

                // Earlier failed events are moved to the sending queue before the newly drained
                // events are passed on.
                OzClusterConfigSynchronizer.Instance.MoveFailedFileEventsToSendingQueue();
                OzClusterConfigSynchronizer.Instance.SendAndDeleteFilesOnRemoteComputers(argsList);

                _fileSyncInProgress = false;
            }

        }

        private void AddConstraint_UniquePath()
        {
            // Rejects a folder whose ConfigPath equals that of one already stored.
            OzConstraint_RejectDuplicates<OzSynchronizedFolder> constraint = new OzConstraint_RejectDuplicates<OzSynchronizedFolder>(x => x.ConfigPath);
            AddConstraint(constraint);
        }

        public static OzSynchronizedFolderManager Instance
        {
            get
            {

                if (_instance == null)
                {
                    // Creation goes through CreateInstance, which repeats the null check under
                    // _sync so that only one manager is built.
                    _instance = CreateInstance();
                }

                return _instance;
            }
        }

        private static readonly object _sync = new object();

        public static OzSynchronizedFolderManager CreateInstance()
        {
            lock (_sync)
            {
                if (_instance == null)
                {
                    _instance = new OzSynchronizedFolderManager();
                }

                return _instance;
            }
        }

        private OzSynchronizedFolderManager()
        {
            OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzSynchronizedFolder), this);
            AddConstraint_UniquePath();

            MakePersistent("AppData", "Cluster", "SynchronizedFolders", "SyncFolder_");

            // Entries whose IsPathExist is false after loading are removed from the store.
            if (this.Count > 0)
            {
                Remove(x => !x.IsPathExist);
            }

            // The lock and flag are set before the job is scheduled, so the job never sees a null
            // lock.
            _fileSyncLock = new object();
            _fileSyncInProgress = false;
            OzFeatureBackground.Instance.BackgroundThreadCPUAsync.Schedule("OzSynchronizedFolderManager/Constructor", StartSyncronizationInBackground, TimeSpan.FromSeconds(10));
        }
    }
}
