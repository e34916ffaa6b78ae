/*
 * Singleton feature for the file manager. Drive nodes report deletions and renames to it, and it
 * re-raises them through OnFileDeleted and OnFileRenamed so other code can react without watching
 * drives directly. Starting the feature starts the drive presence monitor, whose drive-information
 * changes OzFM_Device listens to. It declares the communication and background features as
 * dependencies, and the background feature provides the thread used for folder counting.
 */
using System;
using System.Linq.Expressions;

namespace Ozeki
{
    [OzA_NiceTypeName("File manager")]
    public class OzFeatureFileManager : OzFeature
    {
        private static readonly object _sync = new object();
        private static OzFeatureFileManager _instance;

        protected override void DoInitialize() { }
        protected override void DoAddSitemapNodes()
        {
            SetupRedirections();
        }
        private void SetupRedirections() { }
        protected override void DoRegisterTypes() { }
        protected override OzFeature[] DoGetDependencies()
        {
            return new OzFeature[] { OzFeatureCommunication.Instance, OzFeatureBackground.Instance };
        }

        public event EventHandler<OzFileWatcherRenamedArgs> OnFileRenamed;

        /// <summary>
        /// Raises OnFileRenamed; OzFM_Drive calls it after updating its own tree for a rename.
        /// </summary>
        public void CallOnFileRenamed(OzFileWatcherRenamedArgs args)
        {
            OnFileRenamed.Raise(this, args);
        }

        public event EventHandler<OzFileWatcherEventArgs> OnFileDeleted;

        /// <summary>
        /// Raises OnFileDeleted; OzFM_Drive calls it after removing the node for the deleted path.
        /// </summary>
        public void CallOnFileDeleted(OzFileWatcherEventArgs args)
        {
            OnFileDeleted.Raise(this, args);
        }

        protected override void DoStart()
        {
            OzFeatureMyComputer.DiskDriveMonitor.StartDetectDrivePresenceMonitor();
        }

        protected override void DoStop()
        {
        }

        /// <summary>
        /// Double-checked locking: the unlocked read serves the common case, and the second check
        /// inside the lock keeps two threads from each creating an instance.
        /// </summary>
        public static OzFeatureFileManager Instance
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

                    _instance = new OzFeatureFileManager();

                    return _instance;
                }
            }
        }

        /// <summary>
        /// The constructor is protected, so outside code obtains the feature through Instance.
        /// </summary>
        protected OzFeatureFileManager() { }
    }
}
