/*
 * Builds and maintains the root node of the file-manager tree, whose children are the machine's
 * drives plus nodes supplied by file-system provider connections. FM_Refresh syncs those children
 * against two live sources: the drive list from OzHDDInformationProvider and the
 * IOzFileSystemProvider items in OzConnectionManager. It first removes children that neither
 * source still lists, then adds drives and providers not yet present. The constructor subscribes
 * to drive-change and connection add/delete events so each of them triggers a full refresh, and
 * SafeDispose detaches those handlers again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;


namespace Ozeki
{
    [OzA_NiceTypeName("File Manager device")]
    public class OzFM_Device : OzFM
    {
        /// <summary>
        /// Sentinel path of the root node, returned by AbsolutePath and matched by IsPathEqualWith;
        /// it is not a real file-system path.
        /// </summary>
        public const string FILEMANAGER_ROOT = "FILEMANAGER_ROOT";

        /// <summary>
        /// Any exception stops the rest of the sync, is logged at Critical with its message only,
        /// and is not rethrown, so the completion trace below is still written.
        /// </summary>
        public override void FM_Refresh()
        {
            OzLogger.Log(OzFeatureDesktop.Instance.LogSource, LogLevel.Trace, "Filemanager refresh started at " + Environment.StackTrace.ToString());
            try
            {
                IEnumerable<OzC> allFileSystemProviders;
                IEnumerable<OzC> toAddFileSystemProviders;
                // Both "to add" sequences are deferred LINQ filters, so they are only evaluated by
                // the foreach loops below, after removeNonListedItems has run.
                findFileSystemProviderCs(out allFileSystemProviders, out toAddFileSystemProviders);

                List<DriveInfo> allDriveInfos;
                IEnumerable<DriveInfo> toAddDriveInfos;
                findSystemDrives(out allDriveInfos, out toAddDriveInfos);

                // Removal runs before any additions, so the removal list is built from the
                // children as they were before this refresh.
                removeNonListedItems(allFileSystemProviders, allDriveInfos);

                // Each drive's Select().Contains check runs while this loop adds drives, so a
                // drive added earlier in the loop is already visible to the checks for later ones.
                foreach (DriveInfo drive in toAddDriveInfos)
                {
                    addDrive(drive);
                }

                foreach (OzC conn in toAddFileSystemProviders)
                {
                    addFileSystemProvider(conn);
                }

            }
            catch (Exception e)
            {
                OzLogger.Log(M.LogSource, LogLevel.Critical, e.Message);

            }
            OzLogger.Log(OzFeatureDesktop.Instance.LogSource, LogLevel.Trace, "Filemanager refresh completed");
        }

        private void removeNonListedItems(IEnumerable<OzC> allFileSystemProviders, List<DriveInfo> allDriveInfos)
        {
            List<OzFM> itemsToRemove = findItemsToRemove(allFileSystemProviders, allDriveInfos);
            Remove(itemsToRemove);
        }

        /// <summary>
        /// A child is removed only if both tests fail: its AbsolutePath matches no drive root,
        /// mapped through getAbsolutePath, and its Name matches no provider connection. For
        /// example, a provider node named "Cloud" survives even though no drive has that path.
        /// </summary>
        private List<OzFM> findItemsToRemove(IEnumerable<OzC> allFileSystemProviders, List<DriveInfo> allDriveInfos)
        {
            return Select()
                .Where(x => allDriveInfos.FirstOrDefault(d => getAbsolutePath(d.RootDirectory.FullName) == x.AbsolutePath) == null)
                .Query()
                .Where(x => allFileSystemProviders.FirstOrDefault(d => d.Name == x.Name) == null)
                .ToList();
        }

        /// <summary>
        /// InitFMDrive returns null when reading the drive's properties throws, and such a drive is
        /// skipped. Otherwise the drive's own FM_Refresh runs before it is attached here.
        /// </summary>
        private void addDrive(DriveInfo drive)
        {
            OzFM_Drive driveItem = InitFMDrive(drive);
            if (driveItem == null)
            {
                return;
            }
            driveItem.FM_Refresh();
            Add(driveItem);
        }

        /// <summary>
        /// A connection that is not an IOzFileSystemProvider, or whose CreateFMDrive result is not
        /// an OzFM, is silently skipped.
        /// </summary>
        private void addFileSystemProvider(OzC conn)
        {
            IOzFileSystemProvider driveItem = conn as IOzFileSystemProvider;
            if (driveItem == null)
            {
                return;
            }
            OzFM addable = driveItem.CreateFMDrive(this) as OzFM;
            if (addable == null)
            {
                return;
            }
            Add(addable);
        }

        private void findFileSystemProviderCs(out IEnumerable<OzC> allFileSystemProviders, out IEnumerable<OzC> toAddFileSystemProviders)
        {
            allFileSystemProviders = OzConnectionManager.Instance.Select().Query()
               .Where(x => x is IOzFileSystemProvider);
            // A provider counts as present when an existing child has the same Name. Drives, in
            // contrast, are matched by path.
            toAddFileSystemProviders = allFileSystemProviders.Where(x => !Select().Contains(item => item.Name == x.Name));
        }

        private void findSystemDrives(out List<DriveInfo> allDriveInfos, out IEnumerable<DriveInfo> toAddDriveInfos)
        {
            allDriveInfos = OzHDDInformationProvider.Instance.GetDriveInfos();
            toAddDriveInfos = allDriveInfos.Where(x =>
            {
                // The drive root goes through getAbsolutePath here, so on Android the comparison
                // uses the same mapped path that InitFMDrive stores.
                if (Select().Contains(item => item.AbsolutePath == getAbsolutePath(x.RootDirectory.FullName)))
                {
                    return false;
                }
                return true;
            });
        }

        #region subscribe-unsubscribe
        /// <summary>
        /// The handlers are attached to singleton and static event sources, which hold a reference
        /// to this node until unsubscribe removes the handlers in SafeDispose.
        /// </summary>
        private void subscribe()
        {
            OzFeatureMyComputer.DiskDriveMonitor.OnDriveInformationChanged += OzHDDInformation_OnDriversChanged;
            OzConnectionManager.Instance.OnItemAdded += Instance_OnItemAdded;
            OzConnectionManager.Instance.OnItemDeleted += Instance_OnItemDeleted;
        }
        private void unsubscribe()
        {
            OzFeatureMyComputer.DiskDriveMonitor.OnDriveInformationChanged -= OzHDDInformation_OnDriversChanged;
            OzConnectionManager.Instance.OnItemAdded -= Instance_OnItemAdded;
            OzConnectionManager.Instance.OnItemDeleted -= Instance_OnItemDeleted;
        }

        /// <summary>
        /// Any drive-information change triggers a full re-sync rather than an update of a single
        /// drive.
        /// </summary>
        private void OzHDDInformation_OnDriversChanged(object sender, EventArgs e)
        {
            FM_Refresh();
        }

        /// <summary>
        /// Only connections that implement IOzFileSystemProvider cause a refresh. Events with a
        /// null payload are ignored.
        /// </summary>
        private void Instance_OnItemAdded(object sender, OzEventArgs<OzC> e)
        {
            if (e == null || e.Item == null)
                return;
            if (!(e.Item is IOzFileSystemProvider))
                return;

            FM_Refresh();
        }

        private void Instance_OnItemDeleted(object sender, OzEventArgs<OzC> e)
        {
            if (e == null || e.Item == null)
                return;
            if (!(e.Item is IOzFileSystemProvider))
                return;

            FM_Refresh();
        }

        #endregion
        public override OzFM_ItemType Type
        {
            get { return OzFM_ItemType.Device; }
        }
        public OzFM_Device() :
            base()
        {
            subscribe();
        }

        public OzHardwareCategory HardwareCategory { get; set; }

        public override string AbsolutePath
        {
            get { return FILEMANAGER_ROOT; }
        }

        public override string GetIconPath()
        {
            return GetDeviceIcon();
        }

        /// <summary>
        /// Desktop, laptop and server categories share one icon. Unknown and any unlisted value
        /// fall through to the generic icon.
        /// </summary>
        private string GetDeviceIcon()
        {
            switch (HardwareCategory)
            {
                case OzHardwareCategory.DesktopPC:
                case OzHardwareCategory.Laptop:
                case OzHardwareCategory.ServerPC:
                    return "mycomputer_icon.svg";
                case OzHardwareCategory.MobilePhone:
                    return "mobile_device_icon.svg";
                case OzHardwareCategory.Tablet:
                    return "tablet_device_icon.svg";
                case OzHardwareCategory.Unknown:
                default:
                    return "unknown_device_icon.svg";
            }
        }

        /// <summary>
        /// The object initializer assigns DriveType and VolumeLabel before Name, which matters
        /// because OzFM_Drive's Name setter reads both to format the display name. Properties such
        /// as TotalSize can throw for a drive that is not ready; the catch then logs the error and
        /// returns null.
        /// </summary>
        private OzFM_Drive InitFMDrive(DriveInfo info)
        {
            try
            {
                string path = getAbsolutePath(info.RootDirectory.FullName);
                OzFM_Drive newDir = new OzFM_Drive(this)
                {
                    DriveType = info.DriveType,
                    VolumeLabel = info.VolumeLabel,
                    Name = info.Name,
                    AbsolutePath = path,
                    TotalSizeInBytes = info.TotalSize,
                    FreeSpaceInBytes = info.AvailableFreeSpace,
                    DriveFormat = info.DriveFormat,
                };

                // The watcher is started before the drive has been refreshed or added to this
                // node.
                newDir.CreateFileSystemWatcher();
                return newDir;
            }
            catch (Exception e)
            {
                OzLogger.Log(M.LogSource, LogLevel.Critical, e.Message);
                return null;
            }
        }
        /// <summary>
        /// On Android, "/storage/emulated" becomes "/storage/emulated/0", for example. Every other
        /// path is returned unchanged.
        /// </summary>
        private string getAbsolutePath(string fullName)
        {
            if (CyneTraWindows.IsRunningOnAndroid() && fullName == "/storage/emulated")
            {
                return "/storage/emulated/0";
            }
            return fullName;
        }

        /// <summary>
        /// Every path is treated as lying beneath the root.
        /// </summary>
        public override bool IsSubPathOf(string path)
        {
            return true;
        }

        /// <summary>
        /// Only the sentinel string counts as equal to the root.
        /// </summary>
        public override bool IsPathEqualWith(string path)
        {
            return path == FILEMANAGER_ROOT;
        }

        private static readonly char[] _separator = new char[] { Path.DirectorySeparatorChar };

        /// <summary>
        /// Unsubscribing before base disposal detaches this node from the event sources before the
        /// base class tears it down.
        /// </summary>
        protected override void SafeDispose()
        {
            unsubscribe();
            base.SafeDispose();
        }
    }
}
