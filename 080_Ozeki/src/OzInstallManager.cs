/*
 * Keeps a persistent queue of software parts and products waiting to be installed, and installs
 * each one once all of its platform dependencies are present. Items enter through Add, where
 * MasterAdd rejects duplicates and CallOnItemAdded drops items superseded by a newer installed or
 * queued version before trying to install. Each successful install calls InstallOthers again, so
 * one pass drains everything installable in dependency order. Install, abort and the background
 * service jobs all take the shared static _sync lock. Helpers also resolve dependency closures
 * from a store, apply pending file swaps listed in install.txt, write shortcut reference files and
 * post install statistics.
 */
using Ozeki.Ext.Business.Sales;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Diagnostics;
using Ozeki.Ext.Services.Base;
using System.Collections.Specialized;

namespace Ozeki
{
    /// <summary>
    /// Singleton reached only through Instance, because the constructor is private.
    /// </summary>
    public class OzInstallManager : OzItemManager<OzInstallQueueItem>
    {
        /// <summary>
        /// A single static lock guards singleton creation, the install steps, aborts and the
        /// background stop/restart jobs. Monitor locks are reentrant, so nested calls on one thread
        /// do not deadlock.
        /// </summary>
        static readonly object _sync = new object();
        /// <summary>
        /// Set once inside the locked section of Instance.
        /// </summary>
        static OzInstallManager _instance;
        /// <summary>
        /// Filled by setupLogging from the installer feature's log source and used by the install,
        /// service and file helpers.
        /// </summary>
        OzLogSource _logSourceInstaller;

        /// <summary>
        /// Address that sendNotification posts the statistics query string to.
        /// </summary>
        public const string REQUEST_URI_STATISTICS = "http://www.stats-server.example/index.php?owpn=312";

        /// <summary>
        /// The placeholders stay in the string returned by GetStatQueryStringTemplate and are
        /// replaced with real ids only in getStatQueryString.
        /// </summary>
        const string VAR_HARDWARE_ID = "${HARDWAREID}";
        const string VAR_STATION_ID = "${STATIONID}";

        /// <summary>
        /// Compared with product.Name to choose which service to restart, and used as the service
        /// name in lookups.
        /// </summary>
        public const string PACKAGE_NAME_INSTALLER = "OzekiInstaller";

        public const string FOLDER_NAME_WATCHDOG = "WatchDog";

        /// <summary>
        /// Anchored pattern that needs exactly three numeric version parts after " v". For example,
        /// "Foo Bar v1.2.3" gives Name "Foo Bar" and Version 1.2.3, while "Foo v1.2" does not
        /// match.
        /// </summary>
        const string PATTERN_NAME_PLUS_VERSION = @"^(?<Name>.*) v(?<Version>[0-9]+\.[0-9]+\.[0-9]+)$";

        OzInstallManager()
        {
            MakePersistent("AppData", "AppStore", "InstallQueue", "InstallQueueItem_");

            // Runs after MakePersistent, so the log sources are set before any other member of the
            // instance is used.
            setupLogging();
        }


        /// <summary>
        /// Forwards the header's store URL and name-plus-version to the string overload.
        /// </summary>
        public void AbortInstallation(OzProductHeader header, string errorMessage)
        {
            this.AbortInstallation(header.StoreURL, header.NamePlusVersion, errorMessage);
        }


        /// <summary>
        /// Mindent leállít és kitöröl a Queue-ból, amely downloadURL és namePlusVersion-al kezdődik. Amennyiben az adott terméket nem tölti még le, akkor nem fog downloadot indítani.
        /// </summary>
        /// <param name="downloadUrl">Downloadal az adott üzenet mely tartalmazza a terméket. (Dependency)</param>
        /// <param name="namePlusVersion">Leállítandó termék neve.</param>
        public void AbortInstallation(string downloadUrl, string namePlusVersion, string errorMessage)
        {
            // The lock keeps removals and failure events from interleaving with an install that is
            // running in tryInstall_IfAllDependenciesAreInstalled.
            lock (_sync)
            {
                // The list holds only queued items that depend on namePlusVersion, directly or
                // transitively. An item named namePlusVersion itself is included only if its own
                // dependencies list it.
                var list = getDependentProducts(downloadUrl, namePlusVersion);

                foreach (var product in list)
                {
                    // Each dependent is removed first and then reported as failed with the same
                    // errorMessage.
                    removeSoftwareFromInstallQueue(product);
                    callOnSoftwareInstallationFailed(product, errorMessage);
                }
            }
        }
        /// <summary>
        /// Picks queued software whose StoreURL is a prefix of downloadUrl and whose platform
        /// dependencies contain namePlusVersion exactly. With recursive set, it then adds the
        /// dependents of each match. For example, if B depends on A and C depends on B, asking for
        /// A returns [B, C].
        /// </summary>
        List<OzProductSoftware> getDependentProducts(string downloadUrl, string namePlusVersion, bool recursive = true)
        {
            var m = this.Select(x => x.Software).Where(x => downloadUrl.StartsWith(x.StoreURL) && x.DependenciesOnPlatform.Contains(namePlusVersion))
                .ToList();

            if (!recursive) {
                return m;
            }

            // Enumerates a copy because m grows inside the loop, and changing a List<T> while
            // enumerating it throws.
            var clone = m.ToList();

            foreach (var product in clone) {
                List<OzProductSoftware> the = getDependentProducts(downloadUrl, product.NamePlusVersion, recursive);
                foreach (var p in the) {
                    // The Contains check keeps each product once when several paths lead to it.
                    if (!m.Contains(p)) {
                        m.Add(p);
                    }
                }
            }

            return m;
        }
        /// <summary>
        /// Matches by name-plus-version rather than by object, so the queue item holding an equal
        /// part is the one removed.
        /// </summary>
        void removeSoftwareFromInstallQueue(OzProductSoftware software)
        {
            var installQueueItem = this.Select().Where(p => p.Software.NamePlusVersion == software.NamePlusVersion).First();
            if (installQueueItem == null)
            {
                return;
            }
            this.Remove(installQueueItem);
        }
        /// <summary>
        /// Parts never trigger a restart. For products the choice depends on which station this
        /// code runs as, see restartAsOzekiInstaller and restartAsOzekiBase.
        /// </summary>
        void restartServiceIfNeeded(OzProductSoftware product)
        {
            if (!product.IsProduct)
            {
                return;
            }
            if (AmItheOzekiInstaller())
            {
                restartAsOzekiInstaller(product);
            }
            else
            {
                restartAsOzekiBase(product);
            }
        }
        /// <summary>
        /// When running as the installer station, installing the installer package only stops the
        /// installer service. Any other product restarts the main service and clears the resource
        /// cache.
        /// </summary>
        void restartAsOzekiInstaller(OzProductSoftware product)
        {
            if (product.Name == PACKAGE_NAME_INSTALLER)
            {
                StopOzekiInstallerService();
            }
            else
            {
                RestartOzekiService_AndClearResourceCache();
            }
        }
        /// <summary>
        /// When running as the base station, only the installer package causes a restart, and it is
        /// the installer service that restarts.
        /// </summary>
        void restartAsOzekiBase(OzProductSoftware product)
        {
            if (product.Name != PACKAGE_NAME_INSTALLER)
            {
                return;
            }
            RestartOzekiInstallerService();
        }
        /// <summary>
        /// The station counts as the installer when its StationID contains "installer" in any
        /// letter case, for example "PC1_Installer".
        /// </summary>
        bool AmItheOzekiInstaller()
        {
            if (OzFeatureMyComputer.StationID.ToLowerInvariant().Contains("installer"))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Stops after the first successful install because that install already called
        /// InstallOthers, which scans the queue again from the start. One call therefore installs
        /// everything that is currently installable.
        /// </summary>
        public void InstallOthers()
        {
            foreach (var product in this.Select().Query())
            {
                if (tryInstall_IfAllDependenciesAreInstalled(product))
                {
                    // return to avoid modification exception during foreach
                    return;
                }
            }
        }
        /// <summary>
        /// Returns true only when an install actually happened. Items that are superseded, lack
        /// dependencies or are already installed give false, so the caller moves on to the next
        /// queue item.
        /// </summary>
        bool tryInstall_IfAllDependenciesAreInstalled(OzInstallQueueItem queueItem)
        {
            var software = queueItem.Software;
            lock (_sync)
            {
                // Both removal checks take the item out of the queue and raise the failure events
                // before returning.
                if (removeIfNewerVersionInQueue(queueItem))
                {
                    return false;
                }
                if (removeIfNewerVersionInstalled(queueItem))
                {
                    return false;
                }
                if (!OzInstalledManager.Instance.AreAllDependenciesInstalled(software))
                {
                    return false;
                }
                if (isInstalledAlready(software))
                {
                    return false;
                }
                doInstall(software);
            }
            // Runs after the lock is released. The restart helpers queue background jobs that take
            // _sync themselves.
            restartServiceIfNeeded(software);
            this.InstallOthers();
            return true;
        }
        /// <summary>
        /// A part that is already installed counts as installed and is skipped. An installed
        /// product counts as not installed while an equal software object is still in the queue, so
        /// a queued product is installed again. Otherwise a warning is logged and the item is
        /// skipped.
        /// </summary>
        bool isInstalledAlready(OzProductSoftware software)
        {
            if (!OzInstalledManager.Instance.IsInstalled(software.NamePlusVersion))
            {
                return false;
            }
            if (!software.IsProduct)
            {
                return true;
            }

            if (this.Select().Query().FirstOrDefault(x => x.Software == software) != null)
            {
                return false;
            }

            OzLogger.Log(_logSourceInstaller, LogLevel.Warning, "Product already installed: " + software);
            return true;
        }
        /// <summary>
        /// If the install throws, the item stays in the queue and no installed event is raised,
        /// because removal and notification come after the install.
        /// </summary>
        void doInstall(OzProductSoftware product)
        {
            callOnInstallationStarted(product);
            // A previous installed version makes this an update rather than a fresh install.
            if (OzInstalledManager.Instance.TryGetProductPreviousVersion(product, out var productOld))
            {
                doUpdate(productOld, product);
            }
            else
            {
                doNewInstall(product);
            }
            removeSoftwareFromInstallQueue(product);
            callOnSoftwareInstalled(product);
        }
        /// <summary>
        /// Queues the old version with OzUninstallManager before installing the new one. When the
        /// uninstall runs depends on that manager.
        /// </summary>
        void doUpdate(OzProductSoftware oldProduct, OzProductSoftware product)
        {
            var versionOld = oldProduct.Version;
            var version = product.Version;

            OzLogger.Log(_logSourceInstaller, LogLevel.DEBUG, "Updating product: " + product.Name + " (" + versionOld + " => " + version + ")");

            OzUninstallManager.Instance.AddToQueue(oldProduct);
            installProduct(product);

            OzLogger.Log(_logSourceInstaller, LogLevel.DEBUG, "Product updated: " + product.Name + " (" + versionOld + " => " + version+ ")");
        }
        void doNewInstall(OzProductSoftware product)
        {
            OzLogger.Log(_logSourceInstaller, LogLevel.DEBUG, "Installing product: " + product);

            installProduct(product);

            OzLogger.Log(_logSourceInstaller, LogLevel.DEBUG, "Product installed: " + product);
        }
        /// <summary>
        /// Shortcut references are created while the item is still in the install queue. This
        /// matters because getProductsDependOn looks up products there, and doInstall removes the
        /// item only after this method returns.
        /// </summary>
        void installProduct(OzProductSoftware product)
        {
            product.M.LogSource = OzFeatureInstaller.Instance.LogSource;
            product.EnableLogging();
            product.Install();
            createShortcutReference(product);
            OzInstalledManager.Instance.Add(product);
            SendInstallNotification(product);
        }

        /// <summary>
        /// Picks the highest store version that is at least the requested one and returns its
        /// dependencies for the current platform labels. For example, asking for "Foo v1.2.0" when
        /// the store has 1.1.0, 1.3.0 and 2.0.0 uses 2.0.0. On false, dependencies stays null.
        /// </summary>
        public bool TryGetDependencies(OzStoreClient store, string namePlusVersion, out string[] dependencies)
        {
            dependencies = null;
            if (!TryGetNameAndVersion(namePlusVersion, out var name, out Version version))
            {
                OzLogger.Log(_logSourceInstaller, LogLevel.ERROR, "Invalid dependency name: " + namePlusVersion);
                return false;
            }
            var dependencyInfoHeaders = store.ProductInfos.Select().Where(x => x.Name == name && new Version(x.Version) >= version).Query();
            if (dependencyInfoHeaders.Count == 0)
            {
                OzLogger.Log(_logSourceInstaller, LogLevel.Warning, "Cannot find product information header, click on update: " + namePlusVersion);
                return false;
            }
            var dependencyInfoHeader = dependencyInfoHeaders.OrderByDescending(x => new Version(x.Version)).First();
            var lines = CyneTraWindows.GetPlatformLabels();
            dependencies = dependencyInfoHeader.GetPlatformDependencies(lines).ToArray();
            return true;
        }

        /// <summary>
        /// Returns false when the list is null. Otherwise it gathers the whole dependency closure
        /// into dependencyList, keeping any entries already there, and then removes the requested
        /// name itself. The result is true only when the walk finished without an unparsable name
        /// or a missing store header.
        /// </summary>
        public bool GetAllDependencies(OzStoreClient store, string namePlusVersion, ref List<string> dependencyList)
        {
            if (dependencyList == null)
            {
                return false;
            }
            var anyProblems = getAllDependencies(store, namePlusVersion, ref dependencyList);
            // Removes only the exact requested string. If a higher version of the same name
            // replaced it during the walk, that higher entry stays in the list.
            dependencyList.Remove(namePlusVersion);
            return anyProblems;
        }
        /// <summary>
        /// Keeps one entry per name, at the highest version requested so far. For example, if the
        /// list holds "Foo v1.0.0" and "Foo v1.2.0" is requested, the older entry is replaced. A
        /// lower request keeps the existing entry but still walks its own dependencies.
        /// </summary>
        bool getAllDependencies(OzStoreClient store, string namePlusVersion, ref List<string> dependencyList)
        {
            if (!TryGetNameAndVersion(namePlusVersion, out var name, out Version version))
            {
                OzLogger.Log(_logSourceInstaller, LogLevel.ERROR, "Invalid dependency name: " + namePlusVersion);
                return false;
            }
            // The prefix name + " v" finds an entry with the same name. For "Foo" it matches "Foo
            // v1.0.0" but not "FooBar v1.0.0".
            var existing = dependencyList.FirstOrDefault(x => x.StartsWith(name + " v"));
            if (existing == null)
            {
                dependencyList.Add(namePlusVersion);
            }
            else
            {
                if (!TryGetNameAndVersion(existing, out string n, out Version v))
                {
                    return false;
                }
                if (v < version)
                {
                    dependencyList.Remove(existing);
                    dependencyList.Add(namePlusVersion);
                }
            }
            // As in TryGetDependencies, the dependencies come from the highest store version that
            // is at least the requested one.
            var dependencyInfoHeaders = store.ProductInfos.Select().Where(x => x.Name == name && new Version(x.Version) >= version).Query();
            if (dependencyInfoHeaders.Count == 0)
            {
                OzLogger.Log(_logSourceInstaller, LogLevel.Warning, "Cannot find product information, click on update: " + namePlusVersion);
                return false;
            }
            var dependencyInfoHeader = dependencyInfoHeaders.OrderByDescending(x => new Version(x.Version)).First();
            var lines = CyneTraWindows.GetPlatformLabels();
            // A dependency already in the list is skipped, and the walk goes on with the
            // dependencies listed after it in this header.
            foreach (var dependency in dependencyInfoHeader.GetPlatformDependencies(lines))
            {
                // This is an exact string check, so a different version of a name that is already
                // listed is still walked, and getAllDependencies then keeps the higher of the two.
                if (dependencyList.Contains(dependency))
                {
                    continue;
                }
                if (!getAllDependencies(store, dependency, ref dependencyList))
                {
                    return false;
                }
            }
            return true;
        }

        public event EventHandler<OzEventArgs<OzProductSoftware>> OnInstallationStarted;
        void callOnInstallationStarted(OzProductSoftware software)
        {
            // Raised for parts and products alike.
            OnInstallationStarted.Raise(this, new OzEventArgs<OzProductSoftware>(software), null);
        }

        public event EventHandler<OzEventArgs<OzProductSoftware>> OnPartInstalled;
        public event EventHandler<OzEventArgs<OzProductSoftware>> OnProductInstalled;
        /// <summary>
        /// Every installed software raises OnPartInstalled. Products also raise OnProductInstalled
        /// afterwards.
        /// </summary>
        void callOnSoftwareInstalled(OzProductSoftware software)
        {
            OnPartInstalled.Raise(this, new OzEventArgs<OzProductSoftware>(software), null);
            if (!software.IsProduct)
            {
                return;
            }
            OnProductInstalled.Raise(this, new OzEventArgs<OzProductSoftware>(software), null);
        }


        public event EventHandler<OzEventArgs<OzProductSoftware, string>> OnPartInstallationFailed;
        public event EventHandler<OzEventArgs<OzProductSoftware, string>> OnProductInstallationFailed;

        /// <summary>
        /// Mirrors callOnSoftwareInstalled: the part event fires for everything, and the product
        /// event fires only for products.
        /// </summary>
        void callOnSoftwareInstallationFailed(OzProductSoftware software, string reason)
        {
            OnPartInstallationFailed.Raise(this, new OzEventArgs<OzProductSoftware, string>(software, reason), null);

            if (!software.IsProduct)
            {
                return;
            }
            OnProductInstallationFailed.Raise(this, new OzEventArgs<OzProductSoftware, string>(software, reason), null);
        }

        /// <summary>
        /// Looks for install.txt in the Install folder under the Ozeki directory. If the file is
        /// absent there are no pending file swaps and nothing happens.
        /// </summary>
        public void replaceOldFilesWithNewOnes()
        {
            var installDir = Path.Combine(ZenbeNex.OzekiDir(), "Install");
            var installTxtPath = Path.Combine(installDir, "install.txt");

            if (!File.Exists(installTxtPath))
            {
                return;
            }

            OzLogger.Log(_logSourceInstaller, LogLevel.DEBUG, "Install jobs found in install.txt");

            lockAndProcessInstallTxt(installDir, installTxtPath);
        }
        void lockAndProcessInstallTxt(string installDir, string installTxtPath)
        {
            try
            {
                // FileShare.None holds the list exclusively while it is read and rewritten.
                var fs = new FileStream(installTxtPath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                var installTxtLines = ZenbeNex.ReadTxtLines(fs);
                List<string> installTxtLinesNew;
                renameFiles(installTxtLines, out installTxtLinesNew);
                // When every job succeeded, the stream is closed first and then the whole Install
                // folder, including install.txt, is deleted.
                if (installTxtLinesNew.Count == 0)
                {
                    fs.Close();
                    Directory.Delete(installDir, true);
                    return;
                }
                // Only the lines whose move failed are written back, so a later run retries just
                // those.
                ZenbeNex.WriteLinesToStream(fs, installTxtLinesNew);
                fs.Close();
            }
            catch (Exception ex)
            {
                // Any failure to open, read or write the list is only logged, so the caller
                // carries on.
                OzLogger.Log(_logSourceInstaller, LogLevel.ERROR, "Install jobs cannot be completed. " + ex.Message);
            }
        }
        /// <summary>
        /// Each job line has the form "temp path" "original path", both quoted and separated by one
        /// space. Lines that do not match, or whose temp file no longer exists, are dropped as
        /// finished. Only lines whose delete or move threw go into installTxtLinesNew.
        /// </summary>
        void renameFiles(List<string> installTxtLines, out List<string> installTxtLinesNew)
        {
            installTxtLinesNew = new List<string>();
            var regex = new Regex(@"^""(?<TempPath>.*)"" ""(?<OriginalPath>.*)""$");
            foreach (var line in installTxtLines)
            {
                OzLogger.Log(_logSourceInstaller, LogLevel.DEBUG, "Processing install job " + line);
                var match = regex.Match(line);
                if (!match.Success)
                {
                    continue;
                }
                var tempPath = match.Groups["TempPath"].Value;
                if (!File.Exists(tempPath))
                {
                    continue;
                }
                var originalPath = match.Groups["OriginalPath"].Value;
                try
                {
                    // File.Move throws when the destination exists, so the old file is deleted
                    // first.
                    if (File.Exists(originalPath))
                    {
                        File.Delete(originalPath);
                    }
                    File.Move(tempPath, originalPath);
                }
                catch (Exception ex)
                {
                    OzLogger.Log(_logSourceInstaller, LogLevel.ERROR, "Error while processing install job " + line + ". " + ex.Message);
                    installTxtLinesNew.Add(line);
                }
            }
        }

        /// <summary>
        /// Passes each software through the single-item Add in list order.
        /// </summary>
        public void Add(List<OzProductSoftware> softwares)
        {
            foreach (var software in softwares)
            {
                Add(software);
            }
        }

        public void Add(OzProductSoftware software)
        {
            var installQueueItem = new OzInstallQueueItem(software);
            this.Add(installQueueItem);
        }

        /// <summary>
        /// Rejects an item whose name-plus-version is already queued and returns the message
        /// through errorMessage.
        /// </summary>
        public override bool MasterAdd(OzInstallQueueItem item, OzUpdateEventType eventMode, out string errorMessage)
        {
            if (IsInQueue(item.Software))
            {
                errorMessage = "Part is already scheduled for installation.";
                return false;
            }
            return base.MasterAdd(item, eventMode, out errorMessage);
        }

        /// <summary>
        /// Items that are already installed or superseded are removed here and return early, so
        /// they are never logged as scheduled, never attempted, and never reach
        /// base.CallOnItemAdded.
        /// </summary>
        protected override void CallOnItemAdded(OzInstallQueueItem queueItem)
        {
            if (removeIfAlreadyInstalled(queueItem))
            {
                return;
            }
            if (removeIfNewerVersionInQueue(queueItem))
            {
                return;
            }
            if (removeIfNewerVersionInstalled(queueItem))
            {
                return;
            }

            OzLogger.Log(LogSource, LogLevel.DEBUG, "Scheduled for installation: " + getPartNameWithStore(queueItem.Software));

            tryInstall_IfAllDependenciesAreInstalled(queueItem);

            base.CallOnItemAdded(queueItem);
        }
        /// <summary>
        /// Only the exact installed version counts here; newer installed versions are handled by
        /// removeIfNewerVersionInstalled. Unlike the other two checks, the failure event fires
        /// before the item is removed.
        /// </summary>
        bool removeIfAlreadyInstalled(OzInstallQueueItem queueItem)
        {
            var software = queueItem.Software;
            if (!OzInstalledManager.Instance.IsInstalled(software.NamePlusVersion))
            {
                return false;
            }
            var message = "Part cannot be installed because it is already installed: " + getPartNameWithStore(software);
            OzLogger.Log(LogSource, LogLevel.Warning, message);
            callOnSoftwareInstallationFailed(software, message);
            Remove(queueItem);
            return true;
        }
        /// <summary>
        /// Compares queue items that have the same Name. The item stays when it is alone or when
        /// its version equals the highest one queued. For example, with Foo 1.0.0 and 1.2.0 queued,
        /// the 1.0.0 item is removed and 1.2.0 stays. Two items at the same highest version both
        /// stay.
        /// </summary>
        bool removeIfNewerVersionInQueue(OzInstallQueueItem queueItem)
        {
            var software = queueItem.Software;

            var samePartsInQueue = this.Select().Query().Where(x => x.Software.Name == software.Name).ToArray();

            if (samePartsInQueue.Length < 2)
            {
                return false;
            }

            // Sorts by parsed Version, not by string, so 1.10.0 sorts after 1.9.0.
            var orderedSamePartsInQueue = samePartsInQueue.OrderBy(x => new Version(x.Software.Version)).ToArray();

            if (orderedSamePartsInQueue[orderedSamePartsInQueue.Length - 1].Version == software.Version)
            {
                // if the last has the same version → then no problem with the same parts in queue
                return false;
            }

            var message = "Part will not be installed because there is a newer version in the install queue: " + getPartNameWithStore(software);
            OzLogger.Log(LogSource, LogLevel.Warning, message);
            Remove(queueItem);
            callOnSoftwareInstallationFailed(software, message);
            return true;
        }
        /// <summary>
        /// The version comparison itself is done by OzInstalledManager.IsNewerVersionInstalled.
        /// </summary>
        bool removeIfNewerVersionInstalled(OzInstallQueueItem queueItem)
        {
            var software = queueItem.Software;
            if (!OzInstalledManager.Instance.IsNewerVersionInstalled(software.NamePlusVersion))
            {
                return false;
            }
            var message = "Part removed from install queue because there is a newer version installed: " + getPartNameWithStore(software);
            OzLogger.Log(LogSource, LogLevel.Warning, message);
            Remove(queueItem);
            callOnSoftwareInstallationFailed(software, message);
            return true;
        }
        /// <summary>
        /// Example output: "Foo v1.2.0 (store url)", built from the product header rather than the
        /// software.
        /// </summary>
        string getPartNameWithStore(OzProductSoftware software)
        {
            return software.ProductHeader.NamePlusVersion + " (" + software.ProductHeader.StoreURL + ")";
        }
        void setupLogging()
        {
            this.M.LogSource = OzFeatureInstaller.Instance.LogSource;
            _logSourceInstaller = OzFeatureInstaller.Instance.LogSource;
        }
        /// <summary>
        /// Runs as a background job that waits for _sync, so the caller is not blocked and the stop
        /// does not overlap an install holding the lock.
        /// </summary>
        public void StopOzekiInstallerService()
        {
            OzFeatureBackground.Instance.BackgroundThreadCPUAsync.RunJobAsync("OzInstallManager/StopOzekiInstallerService",
                () =>
                {
                    lock (_sync)
                    {
                        stopOzekiInstallerService();
                    }
                });
        }
        void stopOzekiInstallerService()
        {
            OzLogger.Log(_logSourceInstaller, LogLevel.DEBUG, "Stopping Ozeki Installer service...");
            var service = default(DormeTor);
            if (!OzServiceProvider.Instance.TryGetService(PACKAGE_NAME_INSTALLER, out service))
            {
                OzLogger.Log(_logSourceInstaller, LogLevel.Warning, "Ozeki Installer service is not installed!");
                return;
            }
            StopServiceOrKillProcess(service);
        }
        /// <summary>
        /// Stop and start happen inside one hold of the lock, so no other guarded job runs between
        /// them.
        /// </summary>
        public void RestartOzekiInstallerService()
        {
            OzFeatureBackground.Instance.BackgroundThreadCPUAsync.RunJobAsync("OzInstallManager/RestartOzekiInstallerService",
                () =>
                {
                    lock (_sync)
                    {
                        stopOzekiInstallerService();
                        startOzekiInstallerService();
                    }
                });
        }
        /// <summary>
        /// If the installer service is not registered, a warning is logged and nothing is started.
        /// The result of TryStart is not checked.
        /// </summary>
        void startOzekiInstallerService()
        {
            OzLogger.Log(_logSourceInstaller, LogLevel.DEBUG, "Starting Ozeki Installer service...");
            var service = default(DormeTor);
            if (!OzServiceProvider.Instance.TryGetService(PACKAGE_NAME_INSTALLER, out service))
            {
                OzLogger.Log(_logSourceInstaller, LogLevel.Warning, "Ozeki Installer service is not started!");
                return;
            }
            OzServiceProvider.Instance.TryStart(service);
        }
        public void RestartOzekiService_AndClearResourceCache()
        {
            OzFeatureBackground.Instance.BackgroundThreadCPUAsync.RunJobAsync("OzInstallManager/RestartOzekiService_AndClearResourceCache",
                () =>
                {
                    lock (_sync)
                    {
                        restartOzekiService_AndClearResourceCache();
                    }
                });
        }
        /// <summary>
        /// Without a service provider it only logs, and it does not apply file swaps either. If the
        /// main "Ozeki" service is not registered, pending file swaps and cache clearing still run.
        /// Otherwise the service is stopped before files are replaced and the cache is cleared, and
        /// started again afterwards.
        /// </summary>
        void restartOzekiService_AndClearResourceCache()
        {
            OzLogger.Log(_logSourceInstaller, LogLevel.DEBUG, "Restarting Ozeki service...");

            if (OzServiceProvider.Instance == null)
            {
                OzLogger.Log(_logSourceInstaller, LogLevel.ERROR, "Service restart did not take place. Ozeki.Ext.Services.Windows or Ozeki.Ext.Services.Linux was not loaded. Please restart the service manually in order to load the newly installed items.");
                return;
            }

            var service = default(DormeTor);
            if (!OzServiceProvider.Instance.TryGetService("Ozeki", out service))
            {
                OzLogger.Log(_logSourceInstaller, LogLevel.Warning, "Ozeki service is not installed!");
                replaceOldFilesWithNewOnes();
                clearResourceCache();
                return;
            }
            StopServiceOrKillProcess(service);
            replaceOldFilesWithNewOnes();
            clearResourceCache();
            if (!OzServiceProvider.Instance.TryStart(service))
            {
                OzLogger.Log(_logSourceInstaller, LogLevel.ERROR, "Cannot start Ozeki service.");
                return;
            }
            OzLogger.Log(_logSourceInstaller, LogLevel.DEBUG, "Ozeki service restarted.");
        }
        /// <summary>
        /// Tries an orderly stop first and falls back to killing a process named after the service
        /// binary. For example, a binary path ending in "Ozeki.exe" gives the process name "Ozeki".
        /// With no binary path it returns after the warning.
        /// </summary>
        public void StopServiceOrKillProcess(DormeTor service)
        {
            if (OzServiceProvider.Instance.TryStop(service))
            {
                return;
            }

            OzLogger.Log(_logSourceInstaller, LogLevel.Warning, "Cannot stop '" + service.DisplayName + "' service. Killing process...");
            if (string.IsNullOrEmpty(service.BinaryPath))
            {
                return;
            }
            var processName = Path.GetFileNameWithoutExtension(service.BinaryPath);
            if (tryKillProcess(processName))
            {
                return;
            }
            OzLogger.Log(_logSourceInstaller, LogLevel.ERROR, "Cannot kill '" + processName + "' process.");
        }
        /// <summary>
        /// Returns true when no process with that name exists, after a warning. Only the first
        /// matching process is killed, and any exception gives false.
        /// </summary>
        bool tryKillProcess(string processName)
        {
            try
            {
                var processes = Process.GetProcessesByName(processName);
                if (processes.Length == 0)
                {
                    OzLogger.Log(_logSourceInstaller, LogLevel.Warning, "Cannot find process: " + processName);
                    return true;
                }
                processes[0].Kill();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The cache folder sits at a fixed path under the Ozeki directory. A missing folder is
        /// only logged at debug level, and a failed delete is logged and not thrown.
        /// </summary>
        void clearResourceCache()
        {
            OzLogger.Log(_logSourceInstaller, LogLevel.DEBUG, "Clearing resource cache...");

            var resourceCacheDir = Path.Combine(ZenbeNex.OzekiDir(), "v1.0.0", "Data", "ResourceCache");
            if (!Directory.Exists(resourceCacheDir))
            {
                OzLogger.Log(_logSourceInstaller, LogLevel.DEBUG, "Resource cache folder does not exists: " + resourceCacheDir);
                return;
            }
            try
            {
                Directory.Delete(resourceCacheDir, true);
            }
            catch (Exception ex)
            {
                OzLogger.Log(_logSourceInstaller, LogLevel.ERROR, "Cannot delete resource cache folder: " + resourceCacheDir + ". Error message: " + ex.Message);
            }
        }

        /// <summary>
        /// Writes a reference named "Ozeki 10" for products, then a reference for each
        /// create-shortcut install action of the software.
        /// </summary>
        void createShortcutReference(OzProductSoftware software)
        {
            createShortcutReferenceInOzeki10DirIfProduct(software);
            createShortcutReferenceUsingInstallActions(software);
        }

        /// <summary>
        /// Products other than the installer package get the "Ozeki 10" reference under their own
        /// name.
        /// </summary>
        void createShortcutReferenceInOzeki10DirIfProduct(OzProductSoftware software)
        {
            if (!software.IsProduct)
            {
                return;
            }
            if (software.Name == PACKAGE_NAME_INSTALLER)
            {
                return;
            }
            createShortcutReference(software, "Ozeki 10");
        }

        /// <summary>
        /// Each create-shortcut action writes a reference for every queued product that depends on
        /// this software. If no such product is queued, an error is logged and that action is
        /// skipped.
        /// </summary>
        void createShortcutReferenceUsingInstallActions(OzProductSoftware software)
        {
            foreach (var action in software.InstallActions)
            {
                var shortcutAction = action as OzInstallAction_CreateShortcut;
                if (shortcutAction == null)
                {
                    continue;
                }
                var products = getProductsDependOn(software);
                if (products.Count == 0)
                {
                    OzLogger.Log(_logSourceInstaller, LogLevel.ERROR, "Could not create shortcut reference. No product associated with the part was found in queue: " + software);
                    continue;
                }
                createShortcutReference(products, shortcutAction.Name);
            }
        }
        /// <summary>
        /// Scans only products that are still queued. A product counts when its platform
        /// dependencies name this exact version, or name the same part at a version no higher than
        /// this one. The else-if keeps each product in the list once.
        /// </summary>
        List<OzProductSoftware> getProductsDependOn(OzProductSoftware software)
        {
            var list = new List<OzProductSoftware>();

            foreach (var product in this.Select().Query().Select(x => x.Software).Where(x => x.IsProduct))
            {
                // check direct dependencies
                var productDepsOnPlatform = product.DependenciesOnPlatform;
                if (productDepsOnPlatform.Contains(software.NamePlusVersion))
                {
                    list.Add(product);
                }
                else if(IsProductDependency(productDepsOnPlatform, software))
                {
                    list.Add(product);
                }
            }
            return list;
        }

        void createShortcutReference(List<OzProductSoftware> products, string shortcutName)
        {
            foreach (var product in products)
            {
                createShortcutReference(product, shortcutName);
            }
        }
        /// <summary>
        /// An empty shortcut name or an existing reference file leaves everything as it is.
        /// Otherwise older references for the product are removed and an empty file is written; its
        /// existence is the reference.
        /// </summary>
        void createShortcutReference(OzProductSoftware product, string shortcutName)
        {
            if (string.IsNullOrEmpty(shortcutName))
            {
                return;
            }
            var refFilePath = OzInstallAction_CreateShortcut.GetReferenceFilePath(product.Name, product.Version, shortcutName, ZenbeNex.EvaluatePath);
            if (File.Exists(refFilePath))
            {
                return;
            }
            var refFileDir = Path.GetDirectoryName(refFilePath);

            // remove references.boot.Product.*.txt files
            removeOldShortcutReferences(product, refFileDir);

            ZenbeNex.CreateDirIfNe(refFileDir);
            try
            {
                File.WriteAllText(refFilePath, string.Empty);
            }
            catch (Exception ex)
            {
                OzLogger.Log(_logSourceInstaller, LogLevel.ERROR, "Could not create shortcut reference: " + refFilePath + ". " + ex.Message + ". Product: " + product);
            }
        }

        /// <summary>
        /// Remove references like \Ozeki 10\references.boot.&lt;product name&gt;.*.txt
        /// </summary>
        void removeOldShortcutReferences(OzProductSoftware product, string refFileDir)
        {
            // A missing directory means there are no old references to remove.
            if (!Directory.Exists(refFileDir))
            {
                return;
            }
            var productFileName = OzInstallAction_BootIniFile.GetProductFileName(product.Name);
            var fileSearchPattern = "references.boot." + productFileName + ".*.txt";
            var oldRefFilePaths = Directory.GetFiles(refFileDir, fileSearchPattern);
            if (oldRefFilePaths.Length == 0)
            {
                return;
            }
            // A failed delete is logged, and the loop continues with the remaining files.
            foreach (var refPath in oldRefFilePaths)
            {
                try
                {
                    File.Delete(refPath);
                }
                catch (Exception ex)
                {
                    OzLogger.Log(_logSourceInstaller, LogLevel.ERROR, "Error occured while removing old shortcut reference: " + refPath + ". " + ex.Message);
                }
            }
        }
        /// <summary>
        /// Only products are reported. The post runs on a background job so the install path does
        /// not wait for the network.
        /// </summary>
        public static void SendInstallNotification(OzProductSoftware product)
        {
            if (!product.IsProduct)
            {
                return;
            }
            OzFeatureBackground.Instance.BackgroundThreadCPUAsync.RunJobAsync("OzInstallManager/SendInstallNotification",
                () =>
                {
                    sendNotification(GetStatQueryString_Install(product.Name, product.Version));
                });
        }

        /// <summary>
        /// Same as SendInstallNotification, but the query string uses installmode "uninstall".
        /// </summary>
        public static void SendUninstallNotification(OzProductSoftware product)
        {
            if (!product.IsProduct)
            {
                return;
            }
            OzFeatureBackground.Instance.BackgroundThreadCPUAsync.RunJobAsync("OzInstallManager/SendUninstallNotification",
                () =>
                {
                    sendNotification(GetStatQueryString_Uninstall(product.Name, product.Version));
                });
        }
        static void sendNotification(string postData)
        {
            // The response and errorMessage outputs are not read here.
            OzHttpClient.HttpPOST(REQUEST_URI_STATISTICS, postData, out string response, out string errorMessage);
        }

        public static string GetStatQueryString_Install(string productName, string productVersion)
        {
            return getStatQueryString(productName, productVersion, "install");
        }
        public static string GetStatQueryString_Uninstall(string productName, string productVersion)
        {
            return getStatQueryString(productName, productVersion, "uninstall");
        }
        /// <summary>
        /// Fills the template with source "store". The station id is shortened first by
        /// ReplaceEndOfStationIdToOzeki10.
        /// </summary>
        static string getStatQueryString(string productName, string productVersion, string installMode)
        {
            var hardwareID = OzFeatureMyComputer.Instance.HardwareDescription.HardwareID;
            var stationID = OzFeatureMyComputer.StationID;
            stationID = ReplaceEndOfStationIdToOzeki10(stationID);
            return OzInstallManager.GetStatQueryStringTemplate(productName, productVersion, installMode, "store").Replace(VAR_HARDWARE_ID, hardwareID).Replace(VAR_STATION_ID, stationID);
        }
        /// <summary>
        /// Keys come out in the order they were added. Only the product name is URL-encoded. For
        /// example, ("Foo","1.2.0","install","store") gives
        /// "product=Foo&amp;version=1.2.0&amp;installmode=install&amp;hardwareid=${HARDWAREID}&amp;stationid=${STATIONID}&amp;source=store".
        /// </summary>
        public static string GetStatQueryStringTemplate(string productName, string productVersion, string installMode, string source)
        {
            NameValueCollection coll = new NameValueCollection();
            coll.Add("product", CyneTraStrings.UrlEncode(productName));
            coll.Add("version", productVersion);
            coll.Add("installmode", installMode);
            coll.Add("hardwareid", VAR_HARDWARE_ID);
            coll.Add("stationid", VAR_STATION_ID);
            coll.Add("source", source);
            IEnumerable<string> parsedResult = coll.AllKeys.Select(key => String.Format("{0}={1}", key, coll[key])).ToList<string>();
            return String.Join("&", parsedResult.ToList<string>());
        }
        /// <summary>
        /// Keeps the text before the first underscore and appends "_OZEKI_10". For example,
        /// "PC1_SRV_X" becomes "PC1_OZEKI_10", and an id without an underscore is returned
        /// unchanged.
        /// </summary>
        static string ReplaceEndOfStationIdToOzeki10(string stationId)
        {
            var index = stationId.IndexOf('_');
            if (index == -1)
            {
                return stationId;
            }
            return stationId.Substring(0, index) + "_OZEKI_10";
        }

        public static bool IsProductDependency(string[] productDepsOnPlatform, OzProductSoftware dependency)
        {
            // A software version that does not parse never counts as a dependency.
            if (!Version.TryParse(dependency.Version, out Version version))
            {
                return false;
            }
            return IsProductDependency(productDepsOnPlatform, dependency.Name, version);
        }

        /// <summary>
        /// True when some entry parses, has the same name and declares a version no higher than
        /// depVersion. For example, with ["Foo v1.0.0"], Foo 1.2.0 gives true and Foo 0.9.0 gives
        /// false. Entries that do not parse are ignored.
        /// </summary>
        public static bool IsProductDependency(string[] productDepsOnPlatform, string depName, Version depVersion)
        {
            return !string.IsNullOrEmpty(productDepsOnPlatform.Where(x =>
            {
                if (!TryGetNameAndVersion(x, out string name, out Version version))
                {
                    return false;
                }
                if (name != depName)
                {
                    return false;
                }
                if (depVersion < version)
                {
                    return false;
                }
                return true;
            }).FirstOrDefault());
        }

        public bool IsInQueue(OzProductSoftware productSoftware)
        {
            return isInQueue(productSoftware.NamePlusVersion);
        }
        /// <summary>
        /// Needs an exact name-plus-version match against the current queue contents.
        /// </summary>
        bool isInQueue(string namePlusVersion)
        {
            return this.Select().Query().FirstOrDefault(x => x.Software.NamePlusVersion == namePlusVersion) != null;
        }

        /// <summary>
        /// On a non-matching string, name becomes empty and version becomes 0.0, and the method
        /// returns false. "Foo v1.2.3" gives "Foo" and 1.2.3.
        /// </summary>
        public static bool TryGetNameAndVersion(string namePlusVersion, out string name, out Version version)
        {
            Regex regex = new Regex(OzInstallManager.PATTERN_NAME_PLUS_VERSION);
            Match match = regex.Match(namePlusVersion);
            if (!match.Success)
            {
                name = string.Empty;
                version = new Version();
                return false;
            }
            name = match.Groups["Name"].Value;
            version = new Version(match.Groups["Version"].Value);
            return true;
        }

        /// <summary>
        /// Double-checked creation: the first check avoids the lock once the instance exists, and
        /// the second check inside the lock stops two threads from both constructing one.
        /// </summary>
        public static OzInstallManager Instance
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
                    _instance = new OzInstallManager();
                    return _instance;
                }
            }
        }
        /// <summary>
        /// Works through whatever items are already in the queue when started.
        /// </summary>
        public void Start()
        {
            InstallOthers();
        }
    }
}
