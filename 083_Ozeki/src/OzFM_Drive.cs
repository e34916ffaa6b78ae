/*
 * Turns a file-manager directory node into a drive node: it adds volume details, formats a display
 * name and keeps the subtree current through a recursive file-system watcher. Watcher events are
 * handled one at a time under a lock. Creations add nodes, deletions remove them, and renames
 * either update a file node or rebuild a directory node. Before a creation or deletion is applied,
 * DriveChange re-reads the drive's free space and label and notifies the parent if they changed.
 * Deletions and renames are then forwarded to OzFeatureFileManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;


namespace Ozeki
{
    [OzA_NiceTypeName("File Manager drive")]
    public class OzFM_Drive : OzFM_Directory
    {
        /// <summary>
        /// This value is passed to RefreshDirectory along with a starting level of 0 after the base
        /// directory refresh.
        /// </summary>
        public const Int32 DefaultRefreshLevel = 2;

        public override OzFM_ItemType Type
        {
            get { return OzFM_ItemType.Drive; }
        }
        public override string GetIconPath()
        {
            return "hard_drive_icon.svg";
        }

        public override string Name
        {
            get
            {
                return base.Name;
            }
            // Directory separators are stripped from the value. With VolumeLabel "Data" and value
            // "D:\" on Windows, the result is "Data  (D:)", with two spaces. With no label, a
            // fixed drive becomes "Local Disk (D:)", and any other drive keeps the raw value.
            // VolumeLabel and DriveType must therefore be set before Name.
            set
            {
                var isFixed = DriveType == DriveType.Fixed;
                if (!String.IsNullOrEmpty(VolumeLabel))
                {
                    base.Name = VolumeLabel + "  (" + value.Replace(Path.DirectorySeparatorChar.ToString(), "") + ")";
                }
                else
                {
                    if (isFixed)
                    {
                        base.Name = "Local Disk (" + value.Replace(Path.DirectorySeparatorChar.ToString(), "") + ")";
                    }
                    else
                    {
                        base.Name = value;
                    }
                }

            }
        }
        public string VolumeLabel { get; set; }
        public string DriveFormat { get; set; }
        public DriveType DriveType { get; set; }
        public long FreeSpaceInBytes { get; set; }
        public override void FM_Refresh()
        {
            base.FM_Refresh();
            RefreshDirectory(this, 0, DefaultRefreshLevel);
        }

        public override void FM_LazyRefresh()
        {
            base.FM_LazyRefresh();
            // Matching compares against the raw RootDirectory.FullName. When no drive matches, the
            // stored values stay unchanged.
            DriveInfo refreshedDriveInfo = OzHDDInformationProvider.Instance.GetDriveInfos().Find(x =>
            {
                if (this.AbsolutePath == x.RootDirectory.FullName)
                    return true;
                return false;
            });

            if (refreshedDriveInfo == null)
                return;

            // VolumeLabel is assigned before Name so that the Name setter formats the name with
            // the new label.
            VolumeLabel = refreshedDriveInfo.VolumeLabel;
            Name = refreshedDriveInfo.Name;
            FreeSpaceInBytes = refreshedDriveInfo.AvailableFreeSpace;

        }

        /// <summary>
        /// The drive's state is refreshed first. The parent node is then looked up from the
        /// directory part of the created path, and if that directory has no node in the tree the
        /// event is dropped.
        /// </summary>
        private void HandleFileCreated(OzFileWatcherEventArgs e)
        {
            try
            {
                DriveChange();

                OzFM fmItem = GetOzFM(e);
                if (fmItem == null)
                {
                    return;
                }
                CreateNewFile(e.FullPath, fmItem);
            }
            catch (Exception ex)
            {
                OzLogger.Log(M.LogSource, LogLevel.Critical, ex.Message);
            }
        }

        private void CreateNewFile(string fullPath, OzFM parentNode)
        {
            // A directory takes priority. A path that no longer exists when the event is handled
            // matches neither branch and adds nothing.
            if (Directory.Exists(fullPath))
            {
                DirectoryInfo info = new DirectoryInfo(fullPath);
                OzFM_Directory newDir = InitFMDirectory(info, parentNode);
                if (newDir != null)
                {
                    // A new directory is filled from disk before it is attached, so its children
                    // exist when the parent adds it.
                    newDir.FM_Refresh();
                    parentNode.Add(newDir);
                }
            }
            else if (File.Exists(fullPath))
            {
                FileInfo info = new FileInfo(fullPath);
                OzFM_File newFile = InitFMFile(info, parentNode);
                if (newFile == null)
                    return;
                parentNode.Add(newFile);

            }
        }

        private void HandleFileRenamed(OzFileWatcherRenamedArgs e)
        {
            try
            {
                // The parent is looked up from the old path. A file node is then renamed in place,
                // while a directory node is removed and rebuilt from the new path, which reloads
                // its contents.
                OzFileWatcherEventArgs deleteArgs = new OzFileWatcherEventArgs(WatcherChangeTypes.Renamed, e.OldFullPath, e.OldName);
                OzFM fmItem = GetOzFM(deleteArgs);
                if (fmItem == null)
                {
                    return;
                }
                OzFM renamedItem = fmItem.FirstOrDefault(x => x.AbsolutePath == e.OldFullPath);
                if (renamedItem == null)
                    return;
                if (renamedItem.Type == OzFM_ItemType.File)
                {
                    renamedItem.Name = Path.GetFileName(e.FullPath);
                    renamedItem.AbsolutePath = e.FullPath;
                    fmItem.UpdateItem(renamedItem);
                }
                else
                {
                    fmItem.Remove(renamedItem);
                    CreateNewFile(e.FullPath, fmItem);
                }
            }
            catch (Exception ex)
            {
                OzLogger.Log(M.LogSource, LogLevel.Critical, ex.Message);
            }
        }

        private void HandleFileDeleted(OzFileWatcherEventArgs e)
        {
            try
            {
                DriveChange();
                OzFM fmItem = GetOzFM(e);
                if (fmItem == null)
                {
                    return;
                }
                // Only a direct child of the parent node with exactly the deleted path is removed.
                // If none is found, the event is ignored.
                OzFM removeItem = fmItem.FirstOrDefault(x => x.AbsolutePath == e.FullPath);
                if (removeItem == null)
                    return;
                fmItem.Remove(removeItem);
            }
            catch (Exception ex)
            {
                OzLogger.Log(M.LogSource, LogLevel.Critical, ex.Message);
            }
        }

        private void DriveChange()
        {
            // Save the current drive state. If the hashcode is different we refresh the item
            int hashCode = GetHashCode();
            // FM_LazyRefresh can change VolumeLabel and FreeSpaceInBytes, and the hash below mixes
            // both in. For example, a file deletion that frees space changes the hash and triggers
            // UpdateItem on the parent.
            FM_LazyRefresh();
            if (hashCode != GetHashCode())
            {
                if (ParentDir != null)
                    ParentDir.UpdateItem(this);
            }
        }

        private OzFM GetOzFM(OzFileWatcherEventArgs args)
        {
            string directoryPath = Path.GetDirectoryName(args.FullPath);
            return GetOzFM(directoryPath);
        }

        public int GetHashCode()
        {
            // Base hash, label hash and free-space hash are combined with XOR.
            return base.GetHashCode() ^ VolumeLabel.GetHashCode() ^ FreeSpaceInBytes.GetHashCode();
        }

        public void CreateFileSystemWatcher()
        {
            // On iOS, or when there is no path, no watcher is created, so the drive receives no
            // live updates.
            if (CyneTraWindows.IsRunningOniOS() || String.IsNullOrEmpty(AbsolutePath))
            {
                return;
            }
            _fileWatcher = OzFileWatcherFactory.Instance.CreateFileWatcher(AbsolutePath, "*.*");
            // Subdirectories are included, so a single watcher per drive reports changes anywhere
            // beneath its root.
            _fileWatcher.IncludeSubdirectories = true;
            _fileWatcher.OnCreated += OnCreatedFile;
            _fileWatcher.OnDeleted += OnDeletedFile;
            _fileWatcher.OnRenamed += OnRenamedFile;
            _fileWatcher.StartWatcher();
        }
        public void DisposeFileSystemWatcher()
        {
            // The null check and the reset below make repeated calls harmless.
            if (_fileWatcher == null)
            {
                return;
            }
            _fileWatcher.StopWatcher();
            _fileWatcher.OnCreated -= OnCreatedFile;
            _fileWatcher.OnDeleted -= OnDeletedFile;
            _fileWatcher.OnRenamed -= OnRenamedFile;

            _fileWatcher.Dispose();
            _fileWatcher = null;
        }
        private void OnCreatedFile(object sender, OzFileWatcherEventArgs e)
        {
            // The lock serializes this drive's watcher events, so creation, deletion and rename
            // handling never interleave on the tree.
            lock (_sync)
            {
                HandleFileCreated(e);
            }
        }

        private void OnDeletedFile(object sender, OzFileWatcherEventArgs e)
        {
            lock (_sync)
            {
                HandleFileDeleted(e);
                // The feature-wide event is raised after the local tree has been updated, and it
                // is raised even if that update failed and was logged.
                OzFeatureFileManager.Instance.CallOnFileDeleted(e);
            }
        }

        private void OnRenamedFile(object sender, OzFileWatcherRenamedArgs e)
        {
            lock (_sync)
            {
                HandleFileRenamed(e);
                OzFeatureFileManager.Instance.CallOnFileRenamed(e);
            }
        }

        private readonly object _sync = new object();
        private IOzFileWatcher _fileWatcher;

        public OzFM_Drive(OzFM parentDir) :
            base(parentDir) { }

        protected override void SafeDispose()
        {
            // The watcher is stopped first, so no event handler runs against a node that is being
            // disposed.
            DisposeFileSystemWatcher();
            base.SafeDispose();
        }
    }
}
