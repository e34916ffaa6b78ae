/*
 * Answers whether a product or part is installed, at the exact version, a newer one or an older
 * one, by combining three sources: the OzProductSoftware items this manager holds, the catalog
 * from OzProductForInstallManager, and scans of the Ozeki directory tree. Parts come from v*.*.*
 * subfolders under the common and Installer/common directories. Products come from reference files
 * in BaseSystem/v1.0.0, the newest Installer version folder and WatchDog. Each scan fills a
 * dictionary of each name's highest version, and is repeated only when a watched directory's last
 * write time differs from the one stored after the previous scan. The part caches and the product
 * cache each have their own lock, which covers refresh and lookup together, and adding an item
 * with IsProduct set triggers removal of held dependency items instead of the base add handling.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text.RegularExpressions;

namespace Ozeki
{
    // This singleton class provides information on installed softwares (including dependencies)
    public class OzInstalledManager : OzItemManager<OzProductSoftware>
    {
        #region Singleton Pattern
        /// <summary>
        /// Held while the two part dictionaries and their two timestamps are refreshed and read, so
        /// another lookup never sees a Clear followed by a partial rescan.
        /// </summary>
        private readonly object _partListUpdateSync = new object(); // для потокобезопасного обновления списка установленных компонентов
        /// <summary>
        /// Plays the same role for the product dictionary and the BaseSystem, Installer and
        /// WatchDog timestamps.
        /// </summary>
        private readonly object _productListUpdateSync = new object(); // для потокобезопасного обновления списка установленных продуктов

        /// <summary>
        /// Private so that only Instance creates it. The dictionaries must exist before any lookup
        /// because the refresh methods call Clear on them.
        /// </summary>
        private OzInstalledManager()
        {
            initCaches();
            initLastWriteTimeFields();
        }
        private void initCaches()
        {
            _productsDetected = new Dictionary<string, Version>();
            _partsDetectedInCommonDir = new Dictionary<string, Version>();
            _partsDetectedInCommonInstallerDir = new Dictionary<string, Version>();
        }
        /// <summary>
        /// DateTime.MinValue marks a directory as not yet seen. isModified treats a still-missing
        /// directory carrying this marker as unchanged and an existing one as changed, so the first
        /// refresh of an existing directory always scans it.
        /// </summary>
        private void initLastWriteTimeFields()
        {
            _lastWriteTime_CommonDir = DateTime.MinValue;
            _lastWriteTime_CommonInstallerDir = DateTime.MinValue;
            _lastWriteTime_BaseSystemDir = DateTime.MinValue;
            _lastWriteTime_InstallerDir = DateTime.MinValue;
            _lastWriteTime_WatchdogDir = DateTime.MinValue;
        }

        private static readonly object sync = new object();
        private static OzInstalledManager _instance;
        /// <summary>
        /// Double-checked creation: the unlocked check skips the lock once the instance exists, and
        /// the check inside the lock stops two racing threads from each building one.
        /// </summary>
        public static OzInstalledManager Instance
        {
            get
            {
                if (_instance != null) return _instance;
                lock (sync)
                {
                    if (_instance != null) return _instance;
                    return _instance = new OzInstalledManager();
                }
            }
        }
        #endregion // Singleton Pattern

        // последнее время модификации каталога common
        private DateTime _lastWriteTime_CommonDir;
        // последнее время модификации каталога Installer/common
        private DateTime _lastWriteTime_CommonInstallerDir;
        // Словарь со всеми детектированными компонентами в каталоге common
        private Dictionary<string, Version> _partsDetectedInCommonDir;
        // Словарь со всеми детектированными компонентами в каталоге Installer/common
        private Dictionary<string, Version> _partsDetectedInCommonInstallerDir;
        // последнее время модификации каталога BaseSystem
        private DateTime _lastWriteTime_BaseSystemDir;
        // последнее время модификации каталога Installer
        private DateTime _lastWriteTime_InstallerDir;
        // последнее время модификации каталога WatchDog
        private DateTime _lastWriteTime_WatchdogDir;
        // Словарь со всеми детектированными продуктами
        private Dictionary<string, Version> _productsDetected;

        /// <summary>
        /// Compares the directory's current last write time with the stored one. Example: with
        /// MinValue stored and the directory present, the times differ and the caller rescans. A
        /// missing directory with MinValue stored gives false, while a missing directory with a
        /// real time stored gives true, so its old entries get cleared.
        /// </summary>
        private bool isModified(string dir, DateTime lastWriteTime)
        {
            if (!Directory.Exists(dir))
            {
                // каталог был и его не стало
                if (lastWriteTime != DateTime.MinValue) return true;
                return false;
            }
            var lastWriteTime_2 = Directory.GetLastWriteTime(dir);
            return lastWriteTime_2 != lastWriteTime;
        }
        private string getBaseSystemStarterExeDir()
        {
            // The BaseSystem path is fixed to its v1.0.0 subfolder, whereas the Installer path is
            // resolved to its newest version folder on every call.
            return Path.Combine(ZenbeNex.OzekiDir(), "BaseSystem", "v1.0.0");
        }
        private string getInstallerStarterExeDir()
        {
            return getLatestStarterExeDir("Installer");
        }
        private string getWatchdogDir()
        {
            return Path.Combine(ZenbeNex.OzekiDir(), "WatchDog");
        }

        private string getLatestStarterExeDir(string starterExeDirParentDirName)
        {
            var starterExeDirParentDir = Path.Combine(ZenbeNex.OzekiDir(), starterExeDirParentDirName);
            return getLatestVersionDir(starterExeDirParentDir);
        }
        /// <summary>
        /// Returns an empty string when the folder is missing or has no v*.*.* child, and the
        /// scanners treat that as no directory. Several children are ordered by parsed Version
        /// rather than by text, so v1.10.0 beats v1.2.0.
        /// </summary>
        private string getLatestVersionDir(string productDir)
        {
            if (!Directory.Exists(productDir)) return String.Empty;
            var dirs = Directory.GetDirectories(productDir, "v*.*.*");
            if (dirs.Length == 0) return String.Empty;
            if (dirs.Length == 1) return dirs[0];
            var latestDir = dirs.OrderByDescending(x => getVersionFromVersionDir(x)).FirstOrDefault();
            return latestDir;
        }
        /// <summary>
        /// Parses the last path segment after stripping leading 'v' characters, so
        /// ...\Installer\v2.3.1 yields 2.3.1. Empty input or text that does not parse falls back to
        /// 1.0.0.
        /// </summary>
        private Version getVersionFromVersionDir(string versionDir)
        {
            if (String.IsNullOrEmpty(versionDir)) return new Version(1, 0, 0);
            var versionDirParts = versionDir.Split(new char[] { Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);
            if (versionDirParts.Length == 0) return new Version(1, 0, 0);
            string strVer = versionDirParts[versionDirParts.Length - 1].TrimStart(new char[] { 'v' });
            Version ver;
            if (!Version.TryParse(strVer, out ver)) return new Version(1, 0, 0);
            return ver;
        }

        /// <summary>
        /// The common cache is consulted first and a hit there ends the search, so Installer/common
        /// is refreshed only for names not found in common. Every key in the Installer/common cache
        /// ends with .Installer, so only names with that ending can match there.
        /// </summary>
        private bool tryGetPartInstalledVersion(string partName, out Version version)
        {
            lock (_partListUpdateSync)
            {
                detectPartsInCommonDir();
                if (_partsDetectedInCommonDir.TryGetValue(partName, out version)) return true;

                detectPartsInCommonInstallerDir();
                if (_partsDetectedInCommonInstallerDir.TryGetValue(partName, out version)) return true;

                return false;
            }
        }
        /// <summary>
        /// Clearing before the rescan drops parts whose folders were deleted, and the new timestamp
        /// is stored only after the dictionary has been rebuilt.
        /// </summary>
        private void detectPartsInCommonDir()
        {
            if (!isModified(ZenbeNex.OzekiCommonDir, _lastWriteTime_CommonDir)) return;
            _partsDetectedInCommonDir.Clear();
            var lastWriteTime = detectParts(ZenbeNex.OzekiCommonDir, _partsDetectedInCommonDir);
            _lastWriteTime_CommonDir = lastWriteTime;
        }
        private void detectPartsInCommonInstallerDir()
        {
            if (!isModified(ZenbeNex.OzekiCommonInstallerDir, _lastWriteTime_CommonInstallerDir)) return;
            _partsDetectedInCommonInstallerDir.Clear();
            var lastWriteTime = detectParts(ZenbeNex.OzekiCommonInstallerDir, _partsDetectedInCommonInstallerDir, ".Installer");
            _lastWriteTime_CommonInstallerDir = lastWriteTime;
        }
        /// <summary>
        /// Expects the layout &lt;commonDir&gt;\&lt;part&gt;\v&lt;x.y.z&gt;. It returns the
        /// directory's last write time for the caller to store, or MinValue when the directory is
        /// missing.
        /// </summary>
        private DateTime detectParts(string commonDir, Dictionary<string, Version> cache, string partNameSuffix = null)
        {
            if (String.IsNullOrEmpty(commonDir) || !Directory.Exists(commonDir)) return DateTime.MinValue;
            // The time is read before the children are listed. A change made during the scan
            // therefore leaves a newer time on disk, and the next lookup scans again.
            var lastWriteTime = Directory.GetLastWriteTime(commonDir);
            var partDirs = Directory.GetDirectories(commonDir);
            if (partDirs.Length == 0) return lastWriteTime;
            foreach (var partDir in partDirs)
            {
                var versionDirs = Directory.GetDirectories(partDir, "v*.*.*");
                if (versionDirs.Length == 0) continue;
                foreach (var versionDir in versionDirs)
                    addPartToDict(cache, versionDir, partNameSuffix);
            }
            return lastWriteTime;
        }
        /// <summary>
        /// Takes the version from the last path segment and the part name from the segment before
        /// it, appends the suffix when one is given, and keeps the highest version per name.
        /// Example: Foo\v1.0.0 followed by Foo\v1.2.0 leaves Foo = 1.2.0, or Foo.Installer = 1.2.0
        /// with the suffix. Folders whose version does not parse are skipped.
        /// </summary>
        private void addPartToDict(Dictionary<string, Version> cache, string versionDir, string partNameSuffix = null)
        {
            var versionDirParts = versionDir.Split(new char[] { Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);
            if (versionDirParts.Length < 2) return;
            string strVer = versionDirParts[versionDirParts.Length - 1].TrimStart(new char[] { 'v' });
            Version ver;
            if (!Version.TryParse(strVer, out ver)) return;
            string name = versionDirParts[versionDirParts.Length - 2];
            if (!String.IsNullOrEmpty(partNameSuffix))
                name += partNameSuffix;
            Version cachedVer;
            if (!cache.TryGetValue(name, out cachedVer))
            {
                cache.Add(name, ver);
                return;
            }
            // An equal or lower version leaves the cached entry untouched.
            if (ver <= cachedVer) return;
            cache[name] = ver;
        }

        /// <summary>
        /// Refreshes the product cache if needed, then looks up the exact name. Failing that, it
        /// looks up the key that OzInstallAction_BootIniFile.GetProductFileName returns for the
        /// same name.
        /// </summary>
        private bool tryGetProductInstalledVersion(string productName, out Version version)
        {
            lock (_productListUpdateSync)
            {
                detectProducts(); // при необходимости
                
                if (_productsDetected.TryGetValue(productName, out version)) return true;

                // если мы попытались получить версию продукта по AssemblyName, которое не равно Name продукта
                var productFileName = OzInstallAction_BootIniFile.GetProductFileName(productName);
                if (_productsDetected.TryGetValue(productFileName, out version)) return true;

                return false;
            }
        }
        private void detectProducts() // должна вызываться только в методе tryGetProductInstalledVersion
        {
            // All three sources share one dictionary, so a change in any one directory clears and
            // rescans all three. Each entry keeps its highest version, so the order of the three
            // scans does not change the result.
            if (!needProductListUpdate()) return;
            _productsDetected.Clear();
            detectProductsInBaseSystemDir();
            detectProductInInstallerDir();
            detectWatchdogVersion();
        }
        private bool needProductListUpdate()
        {
            if (isModified(getBaseSystemStarterExeDir(), _lastWriteTime_BaseSystemDir)) return true;
            // The Installer path is resolved afresh here, so a newly added higher version folder
            // is compared against the time stored for the folder scanned before.
            if (isModified(getInstallerStarterExeDir(), _lastWriteTime_InstallerDir)) return true;
            if (isModified(getWatchdogDir(), _lastWriteTime_WatchdogDir)) return true;
            return false;
        }
        private void detectProductsInBaseSystemDir()
        {
            var starterExeDir = getBaseSystemStarterExeDir();
            var lastWriteTime = detectProducts(_productsDetected, starterExeDir);
            _lastWriteTime_BaseSystemDir = lastWriteTime;
        }
        private void detectProductInInstallerDir()
        {
            var starterExeDir = getInstallerStarterExeDir();
            var lastWriteTime = detectProducts(_productsDetected, starterExeDir);
            _lastWriteTime_InstallerDir = lastWriteTime;
        }
        private void detectWatchdogVersion()
        {
            var starterExeDir = getWatchdogDir();
            var lastWriteTime = detectProducts(_productsDetected, starterExeDir);
            _lastWriteTime_WatchdogDir = lastWriteTime;
        }
        /// <summary>
        /// Reads every file matching the pattern from
        /// OzInstallAction_ReferenceFileCreate.GetReferenceFileName("*") and returns the
        /// directory's last write time. Any exception yields MinValue, so while the directory
        /// exists isModified reports it as changed and the next lookup retries the scan.
        /// </summary>
        private DateTime detectProducts(Dictionary<string, Version> cache, string starterExeDir)
        {
            try
            {
                if (String.IsNullOrEmpty(starterExeDir) || !Directory.Exists(starterExeDir)) return DateTime.MinValue;
                var lastWriteTime = Directory.GetLastWriteTime(starterExeDir);
                var referenceFiles = Directory.GetFiles(starterExeDir, OzInstallAction_ReferenceFileCreate.GetReferenceFileName("*"));
                if (referenceFiles.Length == 0) return lastWriteTime;
                foreach (var filePath in referenceFiles)
                    addProductToCache(cache, filePath);
                return lastWriteTime;
            }
            catch (Exception)
            {
                return DateTime.MinValue;
            }
        }
        /// <summary>
        /// A file whose name and version cannot be found is logged as a warning and skipped, and
        /// the rest of the scan goes on.
        /// </summary>
        private void addProductToCache(Dictionary<string, Version> cache, string referenceFilePath)
        {
            string productName;
            Version productVersion;
            if (!tryGetNameAndVersion(referenceFilePath, out productName, out productVersion))
            {
                // если мы не нашли название продукта
                OzLogger.Log(LogSource, LogLevel.Warning, "Cannot determine product name and version from file: " + referenceFilePath);
                return;
            }
            addProductToCache(cache, productName, productVersion);
        }
        /// <summary>
        /// Tries the trimmed file content first, parsed by OzInstallManager.TryGetNameAndVersion,
        /// and then the file name. Read errors are logged as errors and reported as false, with
        /// both outputs null.
        /// </summary>
        private bool tryGetNameAndVersion(string referenceFilePath, out string productName, out Version productVersion)
        {
            try
            {
                var text = File.ReadAllText(referenceFilePath).Trim();
                if (OzInstallManager.TryGetNameAndVersion(text, out productName, out productVersion)) return true;
                // если название не найдено в файле

                var fileName = Path.GetFileName(referenceFilePath);
                if (tryGetNameAndVersionFromFileName(fileName, out productName, out productVersion)) return true;

                // если не удалось найти название и версию в имени файла

                return false;
            }
            catch (Exception ex)
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Error occured while detecting an installed product. " + ex.Message);
                productName = null;
                productVersion = null;
                return false;
            }
        }
        /// <summary>
        /// A file name needs, separated by dots, a leading segment, the name, a three-part numeric
        /// version and a trailing part. Example: x.Foo.1.2.3.ref gives Name Foo and Version 1.2.3,
        /// while Foo.1.2.3.ref does not match.
        /// </summary>
        private bool tryGetNameAndVersionFromFileName(string fileName, out string name, out Version version)
        {
            var re = new Regex(@"^(.*)\.(?<Name>.*)\.(?<Version>[0-9]+\.[0-9]+\.[0-9]+)\.(.*)$");
            var m = re.Match(fileName);
            if (!m.Success)
            {
                name = null;
                version = null;
                return false;
            }
            name = m.Groups["Name"].Value;
            version = new Version(m.Groups["Version"].Value);
            return true;
        }
        /// <summary>
        /// Uses the same highest-version rule as for parts: a new name is added, a higher version
        /// replaces the entry, and an equal or lower one is ignored.
        /// </summary>
        private void addProductToCache(Dictionary<string, Version> cache, string productName, Version productVersion)
        {
            Version cachedVer;
            if (!cache.TryGetValue(productName, out cachedVer))
            {
                cache.Add(productName, productVersion);
                return;
            }
            if (productVersion <= cachedVer) return;
            cache[productName] = productVersion;
        }

        // определяет, что все зависимости данного продукта установлены
        public bool AreAllDependenciesInstalled(OzProductSoftware product)
        {
            var dependencies = product.DependenciesOnPlatform;
            if (dependencies.Length == 0) return true;
            foreach (var dependency in dependencies)
            {
                // Each dependency string is accepted if that exact name and version, or a newer
                // version of it, is found. An empty dependency list counts as satisfied.
                if (!IsInstalled(dependency) && !IsNewerVersionInstalled(dependency)) return false;
            }
            return true;
        }

        // определяет, что данный продукт или компонент уже установлен
        public bool IsInstalled(OzProductSoftware product)
        {
            return IsInstalled(product.NamePlusVersion);
        }
        // определяет, что данный продукт или компонент уже установлен
        public bool IsInstalled(string namePlusVersion)
        {
            // The checks run in order and the first hit wins. First come this manager's own items
            // by exact NamePlusVersion text, then catalog products confirmed on disk (the product
            // itself or one of its listed dependencies), and last the disk caches by parsed name
            // with an exact version match.
            if (containsCurrentVersion(namePlusVersion)) return true; // если заявленный в запросе продукт определённо установлен
            if (isInstalled_UsingAvailableProduct(namePlusVersion)) return true; // как только продукт детектирован, значит он точно установлен
            return isInstalled_UsingDetectedParts(namePlusVersion);
        }
        // если заявленный в запросе продукт определённо установлен
        private bool containsCurrentVersion(string namePlusVersion)
        {
            // Matches the whole NamePlusVersion string, so any difference in version formatting
            // makes the texts unequal.
            if (Select().Query().FirstOrDefault(x => x.NamePlusVersion == namePlusVersion) != null) return true;
            return false;
        }
        private bool isInstalled_UsingAvailableProduct(string namePlusVersion)
        {
            var detectedProducts = getAvailableProducts();
            foreach (var product in detectedProducts)
            {
                if (isProductInstalled_UsingDetectedProducts(product))
                {
                    // т.к. продукт реально установлен
                    if (product.NamePlusVersion == namePlusVersion) return true;
                    // Dependencies are compared as whole strings, so the requested text must equal
                    // the dependency entry exactly.
                    if (product.DependenciesOnPlatform.Contains(namePlusVersion)) return true;
                }
            }
            return false;
        }
        // использует детектированные в platform/common части (в том числе Installer.Setup.exe, WatchDog.exe и т.д.) для определения, установлен ли контроллер. Например: Ozeki.Installer.Setup, Ozeki.WatchDog.
        private bool isInstalled_UsingDetectedParts(string namePlusVersion)
        {
            string name;
            Version version;
            if (!OzInstallManager.TryGetNameAndVersion(namePlusVersion, out name, out version)) return false;
            Version installedVersion;
            if (tryGetProductInstalledVersion(name, out installedVersion))
            {
                return version == installedVersion;
            }
            if (tryGetPartInstalledVersion(name, out installedVersion))
            {
                return version == installedVersion;
            }
            return false;
        }
        /// <summary>
        /// A catalog product counts as installed only when IsProduct is set and the scanned version
        /// equals its Version as System.Version values. Here 1.2 and 1.2.0 differ, because the
        /// missing build number is -1, not 0.
        /// </summary>
        private bool isProductInstalled_UsingDetectedProducts(OzProductSoftware product)
        {
            if (!product.IsProduct) return false;
            Version installedVersion;
            if (!tryGetProductInstalledVersion(product.Name, out installedVersion)) return false;
            Version searchedVersion;
            if (!Version.TryParse(product.Version, out searchedVersion)) return false;
            if (installedVersion != searchedVersion) return false;
            return true;
        }

        // определяет, что более новая версия данного продукта или компонента уже установлена
        public bool IsNewerVersionInstalled(string namePlusVersion)
        {
            string name;
            Version version;
            // Text that does not parse as a name and version gives false. Otherwise the held
            // items, the installed catalog products and the disk caches are tried in turn, and
            // only a true result stops the sequence.
            if (!OzInstallManager.TryGetNameAndVersion(namePlusVersion, out name, out version)) return false;
            return IsNewerVersionInstalled(name, version);
        }
        // определяет, что более новая версия данного продукта или компонента уже установлена
        public bool IsNewerVersionInstalled(string name, Version version)
        {
            // Способ №1
            if (containsNewerVersion(name, version)) return true;
            // Способ №2
            if (isNewerVersionInstalledUsingAvailableProducts(name, version)) return true;
            // Способ №3
            return isNewerVersionInstalledUsingBootIni(name, version);
        }
        /// <summary>
        /// The first installed catalog product that either has this name or lists a dependency with
        /// this name decides the answer, true or false, and later products are not examined.
        /// Dependency entries come from GetGependencies, called with the labels from
        /// CyneTraWindows.GetPlatformLabels.
        /// </summary>
        private bool isNewerVersionInstalledUsingAvailableProducts(string name, Version version)
        {
            var detectedProducts = getAvailableProducts();
            var platforms = CyneTraWindows.GetPlatformLabels();
            foreach (var product in detectedProducts)
            {
                if (isProductInstalled_UsingDetectedProducts(product))
                {
                    if (product.Name == name)
                    {
                        Version installedVersion;
                        if (!Version.TryParse(product.Version, out installedVersion)) return false;
                        return installedVersion > version;
                    }
                    var productDependencies = product.GetGependencies(platforms);
                    foreach (var productDependency in productDependencies)
                    {
                        string currName;
                        Version currVersion;
                        if (!OzInstallManager.TryGetNameAndVersion(productDependency, out currName, out currVersion)) continue;
                        if (name != currName) continue;
                        return currVersion > version;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// The first held item with this name and a parseable version decides the answer, and items
        /// with unparseable versions are skipped. An empty manager returns false without
        /// enumerating.
        /// </summary>
        private bool containsNewerVersion(string name, Version version)
        {
            if (Count == 0) return false;
            foreach (var item in Select().Query())
            {
                if (item.Name != name) continue;
                Version itemVer;
                if (Version.TryParse(item.Version, out itemVer)) return version < itemVer;
            }
            return false;
        }
        /// <summary>
        /// The product cache comes first, and the part caches are consulted only when no product of
        /// this name was detected. The installed version must be strictly higher.
        /// </summary>
        private bool isNewerVersionInstalledUsingBootIni(string name, Version version)
        {
            Version installedVersion;
            if (tryGetProductInstalledVersion(name, out installedVersion))
            {
                return version < installedVersion;
            }
            if (tryGetPartInstalledVersion(name, out installedVersion))
            {
                return version < installedVersion;
            }
            return false;
        }

        // определяет все компоненты уже установленной платформы.  Возвращает список строк с названиями и версиями установленных компонентов. Например: Ozeki.Installer.Setup v1.0.0, Ozeki.WatchDog v1.0.0, Ozeki.Dependencies v1.0.0
        public List<string> GetInstalledParts()
        {
            // Merges this manager's items with the installed catalog products and their platform
            // dependencies, keeping the highest version per name. Each entry is formatted as the
            // name, a space, 'v' and the first three version components.
            var versionsByName = new Dictionary<string, Version>();
            addItemsToDict(versionsByName);
            addInstalledPartsToDict(versionsByName);
            var names = versionsByName.Select(x => x.Key + " v" + x.Value.ToString(3)).ToList();
            return names;
        }

        // добавляет все элементы в коллекцию <name, version>
        private void addItemsToDict(Dictionary<string, Version> versionsByName)
        {
            foreach (var item in Select().Query())
            {
                Version itemVer;
                // Items whose version does not parse are left out of the result.
                if (!Version.TryParse(item.Version, out itemVer)) continue;
                addOrUpdateDictIfNewer(item.Name, itemVer, versionsByName);
            }
        }
        // добавлям в коллекцию <name, version> все установленные части (как напрямую установленные, так и зависимости установленных продуктов)
        private void addInstalledPartsToDict(Dictionary<string, Version> versionsByName)
        {
            var installedProducts = GetInstalledProducts();
            foreach (var product in installedProducts)
            {
                var dependenciesOnPlatform = product.DependenciesOnPlatform;
                foreach (var dependency in dependenciesOnPlatform)
                {
                    string name;
                    Version version;
                    if (!OzInstallManager.TryGetNameAndVersion(dependency, out name, out version)) continue;
                    addOrUpdateDictIfNewer(name, version, versionsByName);
                }
                // Products returned by GetInstalledProducts have already passed Version.TryParse,
                // so this constructor receives a parseable string.
                var versionOfProduct = new Version(product.Version);
                addOrUpdateDictIfNewer(product.Name, versionOfProduct, versionsByName);
            }
        }
        private void addOrUpdateDictIfNewer(string name, Version version, Dictionary<string, Version> versionsByName)
        {
            // A null or empty name, a null version or a null dictionary is ignored. An equal
            // version simply rewrites the same value.
            if (String.IsNullOrEmpty(name) || version == null || versionsByName == null) return;
            Version cachedVersion;
            if (!versionsByName.TryGetValue(name, out cachedVersion))
            {
                versionsByName.Add(name, version);
                return;
            }
            if (version < cachedVersion) return;
            versionsByName[name] = version;
        }
        // определяет, что любая предыдущая версия данного продукта или компонента уже установлена
        public bool IsPreviousVersionInstalled(string namePlusVersion)
        {
            string name;
            Version version;
            if (!OzInstallManager.TryGetNameAndVersion(namePlusVersion, out name, out version)) return false;

            OzProductSoftware productInstalled;
            // Catalog products confirmed on disk are tried first. Otherwise the disk caches must
            // hold a strictly lower version under this name.
            if (tryGetProductPreviousVersion(name, version, out productInstalled)) return true;

            return isPreviousVersionInstalledUsingBootIni(name, version);
        }
        // определяет, что любая предыдущая версия данного продукта или компонента уже установлена
        public bool TryGetProductPreviousVersion(OzProductSoftware product, out OzProductSoftware productInstalled)
        {
            productInstalled = null;
            // Only items with IsProduct set and a parseable version are looked up, and
            // productInstalled stays null whenever false is returned.
            if (!product.IsProduct) return false;
            Version version;
            if (!Version.TryParse(product.Version, out version)) return false;
            return tryGetProductPreviousVersion(product.Name, version, out productInstalled);
        }
        /// <summary>
        /// Skips the catalog entry whose version text equals the requested one. It returns the
        /// first other entry with this name that is installed on disk and not newer than the
        /// requested version. Example: asking about Foo 2.0.0, with catalog entry Foo 1.5.0 and
        /// scanned Foo = 1.5.0, returns that 1.5.0 entry.
        /// </summary>
        private bool tryGetProductPreviousVersion(string productName, Version productVersion, out OzProductSoftware productInstalled)
        {
            productInstalled = null;
            var products = getAvailableProducts();
            foreach (var product in products)
            {
                if (product.Name != productName) continue;
                if (product.Version == productVersion.ToString(3)) continue;
                if (!isProductInstalled_UsingDetectedProducts(product)) continue;
                // isProductInstalled_UsingDetectedProducts has already parsed this version, so the
                // constructor receives valid text.
                var currVer = new Version(product.Version);
                if (productVersion < currVer) continue;
                productInstalled = product;
                return true;
            }
            return false;
        }
        private bool isPreviousVersionInstalledUsingBootIni(string name, Version version)
        {
            Version pversion;

            if (tryGetProductInstalledVersion(name, out pversion))
            {
                return pversion < version;
            }
            if (tryGetPartInstalledVersion(name, out pversion))
            {
                return pversion < version;
            }
            return false;
        }

        // определяет все установленные продукты.  Возвращает список установленных продуктов.
        public List<OzProductSoftware> GetInstalledProducts()
        {
            var productList = new List<OzProductSoftware>();
            var products = getAvailableProducts();
            foreach (var product in products)
            {
                // A catalog product is listed only if the scanned version equals its catalog
                // version.
                if (!isProductInstalled_UsingDetectedProducts(product)) continue;
                productList.Add(product);
            }
            return productList;
        }

        /// <summary>
        /// Builds a new list from OzProductForInstallManager on every call, keeping only
        /// OzProductSoftware entries.
        /// </summary>
        private List<OzProductSoftware> getAvailableProducts()
        {
            return OzProductForInstallManager.Instance.Where(x => x is OzProductSoftware).Select(x => x as OzProductSoftware).ToList();
        }

        // при добавлении продукта должны активироваться действия, определяемые текущти продуктом, например, добавление компонента в список компонентов или удаление продукта
        protected override void CallOnItemAdded(OzProductSoftware item)
        {
            // Non-product items go to the base handler. Product items do not reach it and go to
            // deleteWithDependencies instead.
            if (!item.IsProduct)
            {
                base.CallOnItemAdded(item);
                return;
            }
            deleteWithDependencies(item);
        }
        /// <summary>
        /// When the product lists platform dependencies, removes each held item that
        /// OzInstallManager.IsProductDependency matches against that list, then the product itself.
        /// </summary>
        private void deleteWithDependencies(OzProductSoftware product)
        {
            if (product == null) return;
            var dependenciesOnPlatform = product.DependenciesOnPlatform;
            if (dependenciesOnPlatform.Length == 0) return;

            foreach (var currentProduct in Select().Query())
            {
                if (OzInstallManager.IsProductDependency(dependenciesOnPlatform, currentProduct))
                {
                    Remove(currentProduct);
                }
            }
            Remove(product);
        }
    }
}
