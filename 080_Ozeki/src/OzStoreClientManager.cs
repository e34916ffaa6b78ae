/*
 * Keeps the persistent, single list of store clients, seeds it from a downloaded central
 * assignment and built-in defaults, and answers product, version and update queries across the
 * enabled stores. Instance creates the manager once under a lock, makes it persistent, then queues
 * a background job that attaches a download provider to every loaded store and runs
 * SetupDefaultStore. GetOrderedStores defines store priority, and each product and update query
 * uses it to choose between stores that offer the same version. Adding, updating or deleting a
 * store re-attaches or detaches its download provider, picked by URL prefix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Ozeki
{
    public class OzStoreClientManager : OzItemManager<OzStoreClient>
    {
        public const string OzekiStoreUrl = "http://store.example/index.php?owpn=344";
        public const string OzekiStoreAssignmentUrl = "http://store.example/index.php?owpn=753";

        /// <summary>
        /// Set only inside CreateInstance; callers reach it through Instance, which creates it on
        /// first access.
        /// </summary>
        private static OzStoreClientManager _instance = null;

        /// <summary>
        /// Reads the assignment for any station and returns the first URL marked add, without
        /// changing the store list. It returns false on a failed download, a wrong header or when
        /// no line is marked add.
        /// </summary>
        public bool GetStoreAssignment(string stationID, out string storeUrl)
        {
            string u = OzekiStoreAssignmentUrl + "&stationid=" + stationID + CyneTraStrings.NoCacheRandomString();
            OzLogger.Log(LogSource, LogLevel.Trace, "Downloading store assignment. " + u);
            string resp, error;
            if (!OzHttpClient.HttpGET(u, out resp, out error))
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Could not download store assignment. " + error);
                storeUrl = null;
                return false;
            }
            return processOtherStoreAssignment(resp, out storeUrl);
        }

        /// <summary>
        /// Expects the exact header line "Store assignment:" followed by lines of the form
        /// action;name;url;testflag. For example, the reply header then "remove;A;U1;false" then
        /// "add;B;U2;true" yields U2.
        /// </summary>
        private bool processOtherStoreAssignment(string resp, out string storeUrl)
        {
            // "\r\n" comes before "\r" in the separator list, so a CRLF ending splits once instead
            // of leaving an empty entry; StringSplitOptions.None keeps blank lines, so a blank
            // first line fails the header check.
            string[] lines = resp.Split(new string[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
            bool first = true;
            foreach (string line in lines)
            {
                if (first && line != "Store assignment:")
                {
                    OzLogger.Log(LogSource, LogLevel.Error, "Invalid response received for store assignment: " + line);
                    storeUrl = null;
                    return false;
                }
                if (!first)
                {
                    // Later lines are tried in order and the first add line wins; blank, short and
                    // remove lines are passed over.
                    if (parseOtherStoreAssignmentLine(line, out storeUrl))
                    {
                        return true;
                    }
                }
                first = false;
            }
            storeUrl = null;
            return false;
        }

        private bool parseOtherStoreAssignmentLine(string line, out string storeUrl)
        {
            // Blank lines and remove or unknown actions return false without logging; only lines
            // with fewer than four fields are logged.
            if (string.IsNullOrEmpty(line.Trim()))
            {
                storeUrl = null;
                return false;
            }
            string[] data = line.Trim().Split(';');
            // Four fields are required even though only data[2] is read here, the same rule
            // parseStoreAssignmentLine applies.
            if (data.Length < 4)
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Invalid store assignment: " + line);
                storeUrl = null;
                return false;
            }
            string addOrRemove = data[0];
            switch (addOrRemove)
            {
                case "add":
                    storeUrl = data[2];
                    return true;
                case "remove":
                default:
                    storeUrl = null;
                    return false;
            }
        }

        /// <summary>
        /// Order matters: the assignment runs first, so the default store is added only when the
        /// assignment added nothing and the list is still empty. The HTTP download runs
        /// synchronously on the calling thread.
        /// </summary>
        public void SetupDefaultStore()
        {
            addOzekiStore_CenteralStoreAssignment();
            addOzekiStore_IfListEmpty();
            addResourceStore_IfSingleExe();
        }

        /// <summary>
        /// Same request as GetStoreAssignment but for this machine's StationID, and every line is
        /// applied to the store list; on a failed download the list is left unchanged.
        /// </summary>
        private void addOzekiStore_CenteralStoreAssignment()
        {
            string u = OzekiStoreAssignmentUrl + "&stationid=" + OzFeatureMyComputer.StationID + CyneTraStrings.NoCacheRandomString();
            OzLogger.Log(LogSource, LogLevel.Trace, "Downloading store assignment. " + u);
            string resp, error;
            if (!OzHttpClient.HttpGET(u, out resp, out error))
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Could not download store assignment. " + error);
                return;
            }
            processStoreAssignment(resp);
        }

        /// <summary>
        /// Unlike processOtherStoreAssignment, this applies every line; a wrong header stops the
        /// method before any store is touched.
        /// </summary>
        private void processStoreAssignment(string resp)
        {
            string[] lines = resp.Split(new string[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
            bool first = true;
            foreach (string line in lines)
            {
                if (first && line != "Store assignment:")
                {
                    OzLogger.Log(LogSource, LogLevel.Error, "Invalid response received for store assignment: " + line);
                    return;
                }
                if (!first)
                {
                    parseStoreAssignmentLine(line);
                }
                first = false;
            }
        }

        /// <summary>
        /// The fields are action, name, URL and test flag, with the flag parsed by
        /// StringToBoolTrueFalse; actions other than add and remove are ignored.
        /// </summary>
        private void parseStoreAssignmentLine(string line)
        {
            if (string.IsNullOrEmpty(line.Trim()))
            {
                return;
            }
            string[] data = line.Trim().Split(';');
            if (data.Length < 4)
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Invalid store assignment: " + line);
                return;
            }
            string addOrRemove = data[0];
            switch (addOrRemove)
            {
                case "add":
                    addStore(data[1], data[2], CyneTraStrings.StringToBoolTrueFalse(data[3]));
                    break;
                case "remove":
                    removeStore(data[1], data[2], CyneTraStrings.StringToBoolTrueFalse(data[3]));
                    break;
            }
        }

        private void addStore(string storeName, string storeUrl, bool testmode)
        {
            // Any existing store with the same URL, compared case-insensitively, blocks the add
            // whatever its name or enabled state. Rerunning the assignment therefore creates no
            // duplicate, and a store disabled by removeStore is not enabled again.
            if (Select().Where(x => x.Url.Equals(storeUrl, StringComparison.InvariantCultureIgnoreCase)).Query().Count > 0)
            {
                return;
            }
            var st = new OzStoreClient();
            st.Name = storeName;
            st.Url = storeUrl;
            st.IsTestStore = testmode;
            // Marking the store Downloaded lets a later remove line disable it, because
            // removeStore leaves only User stores alone.
            st.Source = OzStoreClient.OzSource.Downloaded;
            Add(st);
        }

        /// <summary>
        /// Matches on both name and URL, case-insensitively; testmode is not used. Stores whose
        /// Source is User are never touched. Others are disabled, not deleted, and UpdateItem then
        /// passes through CallOnItemUpdated, which re-attaches the provider.
        /// </summary>
        private void removeStore(string storeName, string storeUrl, bool testmode)
        {
            foreach (var st in Select().Where(x => x.Name.Equals(storeName, StringComparison.InvariantCultureIgnoreCase) &&
                                                   x.Url.Equals(storeUrl, StringComparison.InvariantCultureIgnoreCase)).Query())
            {
                if (st.Source != OzStoreClient.OzSource.User)
                {
                    st.Enabled = false;
                    UpdateItem(st);
                }
            }
        }

        private void addOzekiStore_IfListEmpty()
        {
            // Count includes disabled stores, so a list in which every store is disabled gets no
            // default store.
            if (this.Count > 0)
            {
                return;
            }
            var st = new OzStoreClient();
            st.Name = "Ozeki";
            st.Url = OzekiStoreUrl;
            st.IsTestStore = false;
            st.Source = OzStoreClient.OzSource.Downloaded;
            Add(st);
        }

        /// <summary>
        /// Adds a store named Resource only when the assembly list contains the named offline
        /// installer executable and no store of that name exists. Its URL prefix ResourceStore
        /// makes attachDownloadProvider pick OzStoreResource. Source is not set here.
        /// </summary>
        private void addResourceStore_IfSingleExe()
        {
            var store = Select().Query().FirstOrDefault(x => x.Name == "Resource");
            if (store != null)
            {
                return;
            }
            var assembly = OzReflection.GetAssemblies().FirstOrDefault(x => x.ManifestModule.ScopeName == "OzekiInstallerOffline.exe");
            if (assembly == null)
            {
                return;
            }
            store = new OzStoreClient();
            store.Name = "Resource";
            store.Url = "ResourceStore";
            store.IsTestStore = true;
            Add(store);
        }

        public event EventHandler<OzEventArgs<OzStoreClient>> ProductListUpdated;
        public void CallOnProductListUpdated(OzStoreClient store)
        {
            var args = new OzEventArgs<OzStoreClient>(store);
            ProductListUpdated.Raise(this, args);
        }

        /// <summary>
        /// Walks enabled stores in priority order and keeps the highest version. Only a strictly
        /// greater version replaces the current best, so on a tie the earlier store wins. For
        /// example, A with 1.2, B with 1.3 and C with 1.3 return 1.3 with store B. Returns null and
        /// a null store when no store knows the product.
        /// </summary>
        public Version GetLatestVersionNumber(string productName, out OzStoreClient store)
        {
            Version bestV = null;
            store = null;
            List<OzStoreClient> orderedStores = GetOrderedStores();
            foreach (OzStoreClient st in orderedStores)
            {
                var v = st.GetLatestVersionNumber(productName);
                if (v == null)
                {
                    continue;
                }
                // The first version found sets the baseline; the strict comparison below is then
                // false for that same value.
                if (bestV == null)
                {
                    bestV = v;
                    store = st;
                }
                if (v > bestV)
                {
                    bestV = v;
                    store = st;
                }
            }
            return bestV;
        }

        public List<OzProductInfoOnStoreServer> GetProductInfosOrdered()
        {
            // Shares the sync lock with CreateInstance.
            lock (sync)
            {
                List<OzStoreClient> storesOrdered = Instance.GetOrderedStores();
                // Yields one entry per product name: entries are sorted newest first, ties go to
                // store priority, and GroupBy keeps that order inside each group, so
                // FirstOrDefault picks the newest version from the highest-priority store. A
                // missing Version counts as 1.0.0. FindIndex gives -1 for a URL not in the ordered
                // list, which sorts ahead of every listed store. The result is finally ordered by
                // Rank, highest first.
                return storesOrdered
                     .SelectMany(x => x.ProductInfos.Select().Query())
                     .Where(x => x.Product)
                     .OrderByDescending(x => new Version(x.Version ?? "1.0.0"))
                     .ThenBy(x => storesOrdered.FindIndex(store => store.Url == x.StoreURL))
                     .GroupBy(x => x.Name)
                     .Select(group => group.FirstOrDefault())
                     .OrderByDescending(x => x.Rank)
                     .ToList();
            }
        }

        public OzProductInfoOnStoreServer[] GetProductInfosAll()
        {
            lock (sync)
            {
                List<OzStoreClient> storesOrdered = Instance.GetOrderedStores();
                // Unlike GetProductInfosOrdered, this keeps every version from every enabled
                // store, duplicates included.
                return storesOrdered
                     .SelectMany(x => x.ProductInfos.Select().Query())
                     .Where(x => x.Product)
                     .ToArray();
            }
        }

        /// <summary>
        /// x counts downloads started and cnt is the total, giving each download its progress
        /// percentage.
        /// </summary>
        public void InstallUpdates(bool installAfterDownload = true)
        {
            List<OzProductInfoOnStoreServer> updates = GetUpdates();
            List<OzStoreClient> stores = Instance.GetOrderedStores();
            int x = 0;
            int cnt = updates.Count;
            foreach (var update in updates)
            {
                installUpdate(update, stores, installAfterDownload, ref x, cnt);
            }
        }

        /// <summary>
        /// Downloads from the first store in priority order whose ProductInfos holds the update's
        /// ID, then stops. An update that no store holds starts nothing and leaves x unchanged.
        /// </summary>
        private void installUpdate(OzProductInfoOnStoreServer update, List<OzStoreClient> stores, bool installAfterDownload, ref int x, int cnt)
        {
            foreach (var store in stores)
            {
                if (!store.ProductInfos.ContainsKey(update.ID))
                {
                    continue;
                }
                OzLogger.Log(OzFeatureInstaller.Instance.LogSource, LogLevel.Trace, "Downloading update: " + update.NamePlusVersion + " (" + store.Url + ")");
                // The percentage is taken before x is incremented, so four updates get 0, 25, 50
                // and 75.
                int w = (int)Math.Round((float)x / (float)cnt * 100.0f);
                x++;
                store.DownloadPartForInstallation(update.NamePlusVersion, w, installAfterDownload);
                break;
            }
        }

        public int GetUpdateCount()
        {
            return GetUpdates().Count;
        }

        /// <summary>
        /// First maps each installed product name to its highest installed version; the &gt;=
        /// comparison lets duplicate entries keep the larger version. Only installed products are
        /// checked, so a product never installed never shows up as an update. A version string that
        /// Version cannot parse throws here.
        /// </summary>
        public List<OzProductInfoOnStoreServer> GetUpdates()
        {
            List<OzProductSoftware> installed = OzInstalledManager.Instance.GetInstalledProducts();
            Dictionary<string, Version> productsWithVersion = new Dictionary<string, Version>();
            foreach (var product in installed)
            {
                Version v = new Version(product.Version);
                if (!productsWithVersion.ContainsKey(product.Name))
                {
                    productsWithVersion.Add(product.Name, v);
                }
                else
                {
                    if (v >= productsWithVersion[product.Name])
                    {
                        productsWithVersion[product.Name] = v;
                    }
                }
            }
            List<OzProductInfoOnStoreServer> toUpdate = new List<OzProductInfoOnStoreServer>();
            List<OzStoreClient> stores = Instance.GetOrderedStores();
            foreach (var store in stores)
            {
                getupdatesFromStore(store, productsWithVersion, toUpdate);
            }
            return toUpdate;
        }

        private void getupdatesFromStore(OzStoreClient store, Dictionary<string, Version> productsWithVersion, List<OzProductInfoOnStoreServer> toUpdate)
        {
            // Keeps only installed products whose store version is strictly newer and is neither
            // downloaded nor queued for download. The Where is lazy and runs during the foreach
            // below.
            var updatesFromStore = store.ProductInfos.
                Select().Query().
                Where(x =>
                {
                    Version installedVersion = null;
                    if (!productsWithVersion.TryGetValue(x.Name, out installedVersion))
                    {
                        return false;
                    }
                    Version v = new Version(x.Version);
                    if (store.IsProductDownloaded(x.NamePlusVersion))
                    {
                        return false;
                    }
                    if (store.IsProductInDownloadQueue(x.NamePlusVersion))
                    {
                        return false;
                    }
                    if (installedVersion < v)
                    {
                        return true;
                    }
                    return false;
                });

            // Taken once per store, before that store's items are added, so an exact name and
            // version already supplied by a higher-priority store is skipped.
            List<string> known = toUpdate.Select(x => x.NamePlusVersion).ToList();
            foreach (var prodOfStore in updatesFromStore)
            {
                addToAvailbleUpdates(prodOfStore, known, toUpdate);
            }
        }

        /// <summary>
        /// Keeps at most one entry per name, the highest version. With X 2.0 already listed, X 2.1
        /// replaces it, while X 1.9 or an equal 2.0 from a later store is dropped.
        /// </summary>
        private void addToAvailbleUpdates(OzProductInfoOnStoreServer prodOfStore, List<string> known, List<OzProductInfoOnStoreServer> toUpdate)
        {
            if (known.Contains(prodOfStore.NamePlusVersion))
            {
                return;
            }
            List<string> toUpdateVersionsList = toUpdate.Where(x => x.Name == prodOfStore.Name).Select(x => x.Version).ToList();
            if (toUpdateVersionsList.Count == 0)
            {
                toUpdate.Add(prodOfStore);
                return;
            }
            // Only the first version is read, since the one-entry-per-name rule means there is
            // only one.
            Version toUpdateV = new Version(toUpdateVersionsList[0]);
            Version prodV = new Version(prodOfStore.Version);
            if (toUpdateV >= prodV)
            {
                return;
            }
            toUpdate.RemoveAll(x => x.Name == prodOfStore.Name);
            toUpdate.Add(prodOfStore);
        }

        /// <summary>
        /// Applies the same newest-version, store-priority and Rank ordering as
        /// GetProductInfosOrdered, but to OzProductForInstallManager items, matching stores by
        /// ProductHeader.StoreURL.
        /// </summary>
        public List<OzProduct> GetProducts()
        {
            lock (sync)
            {
                List<string> storesOrdered = GetOrderedStoresAsStringList();
                return OzProductForInstallManager.Instance.
                     Select().Query().
                     OrderByDescending(x => new Version(x.ProductHeader.Version ?? "1.0.0")).
                     ThenBy(x => storesOrdered.FindIndex(y => y == x.ProductHeader.StoreURL)).
                     GroupBy(x => x.Name).
                     Select(p => p.FirstOrDefault()).
                     OrderByDescending(x => x.ProductHeader.Rank).
                     ToList();
            }
        }

        public List<string> GetOrderedStoresAsStringList()
        {
            return GetOrderedStores().Select(x => x.Url).ToList();
        }

        /// <summary>
        /// Enabled stores only. The store whose URL equals OzekiStoreUrl comes first, because true
        /// sorts after false and the order is descending. Non-test stores then come before test
        /// stores, and earlier InstallDate before later.
        /// </summary>
        public List<OzStoreClient> GetOrderedStores()
        {
            return Instance.
                Select().
                Where(st => st.Enabled).
                Query().
                OrderByDescending(x => x.Url == OzekiStoreUrl).
                ThenBy(x => x.IsTestStore).
                ThenBy(x => x.InstallDate).
                ToList();
        }

        public event EventHandler<OzEventArgs<OzStoreClient, OzMessage>> OnAppStoreMessageReceived;
        public void CallOnOnAppStoreMessageReceived(OzStoreClient client, OzMessage pdu)
        {
            var args = new OzEventArgs<OzStoreClient, OzMessage>(client, pdu);
            OnAppStoreMessageReceived.Raise(this, args);
        }

        private void attachDownloadProviders()
        {
            foreach (var store in Select().Query())
            {
                attachDownloadProvider(store);
            }
        }

        /// <summary>
        /// Detaching first keeps each store at one provider and lets a changed URL switch
        /// providers. The prefix checks are case-sensitive; "https" also matches "http", and a URL
        /// that matches none is left without a provider.
        /// </summary>
        private void attachDownloadProvider(OzStoreClient store)
        {
            store.DetachDownloadProvider();
            if (store.Url.StartsWith("http"))
            {
                store.AttachDownloadProvider(OzDownloadManager.Instance);
            }
            if (store.Url.StartsWith("Offline"))
            {
                store.AttachDownloadProvider(OzStoreOffline.Instance);
            }
            if (store.Url.StartsWith("ResourceStore"))
            {
                store.AttachDownloadProvider(OzStoreResource.Instance);
            }
        }

        private void detachDownloadProviders()
        {
            foreach (var store in Select().Query())
            {
                store.DetachDownloadProvider();
            }
        }

        /// <summary>
        /// Attaches the provider before the base class raises its added notification.
        /// </summary>
        protected override void CallOnItemAdded(OzStoreClient item)
        {
            attachDownloadProvider(item);
            base.CallOnItemAdded(item);
        }

        /// <summary>
        /// Detaches before the base deletion handling so a deleted store keeps no provider.
        /// </summary>
        protected override void CallOnItemDeleted(OzStoreClient item, bool raiseEvent = true)
        {
            item.DetachDownloadProvider();
            base.CallOnItemDeleted(item, raiseEvent);
        }

        /// <summary>
        /// Re-attaches on every update, so an edited URL moves to the matching provider.
        /// </summary>
        protected override void CallOnItemUpdated(OzStoreClient item, bool raiseEvent = true)
        {
            attachDownloadProvider(item);
            base.CallOnItemUpdated(item, raiseEvent);
        }

        /// <summary>
        /// Guards singleton creation and the product queries that lock on it.
        /// </summary>
        private static readonly object sync = new object();

        public static OzStoreClientManager Instance
        {
            get
            {
                CreateInstance();
                return _instance;
            }
        }

        /// <summary>
        /// Double-checked creation: the unlocked test skips the lock once the instance exists.
        /// MakePersistent is called before setupStore so the background job sees the stores already
        /// loaded from storage.
        /// </summary>
        public static void CreateInstance()
        {
            if (_instance != null)
            {
                return;
            }
            lock (sync)
            {
                if (_instance == null)
                {
                    _instance = new OzStoreClientManager();
                    _instance.MakePersistent(new string[] { "AppData", "AppStore", "StoreClients", "StoreClient_" });
                    _instance.setupStore();
                }
            }
        }

        private void setupStore()
        {
            // Runs on a background thread, so Instance returns before providers are attached and
            // default stores are added.
            OzFeatureBackground.Instance.BackgroundThreadCPUAsync.
                RunJobAsync("OzStoreClientManager/setupStore",
                () =>
                {
                    attachDownloadProviders();
                    SetupDefaultStore();
                });
        }

        private OzStoreClientManager()
        {
            // The constructor is private, so Instance is the only way to get the manager, and this
            // registers it as the default manager for OzStoreClient items.
            OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzStoreClient), this, true);
        }

        protected override void InitLoadedOrCreated(OzCreateAction createAction)
        {
            setupLogging();
        }

        protected override void SafeDispose()
        {
            detachDownloadProviders();
        }

        private void setupLogging()
        {
            // Store messages are written to the installer feature's log source.
            LogSource = OzFeatureInstaller.Instance.LogSource;
        }

        /// <summary>
        /// Looks up the enabled store with the product's StoreURL. If that yields null, it falls
        /// back to Instance.FirstOrDefault() and logs a warning only when that is null too.
        /// </summary>
        public bool TryGetStore(OzProductSoftware Software, out OzStoreClient store)
        {
            store = Instance.Select().Where(s => s.Url == Software.StoreURL && s.Enabled).First();
            if (store == null)
            {
                store = Instance.FirstOrDefault();
            }
            if (store == null)
            {
                OzLogger.Log(OzFeatureInstaller.Instance.LogSource, LogLevel.Warning, "Cannot find store for product " + Software.ToString());
                return false;
            }
            return true;
        }

        public bool TryGetStore(string storeUrl, out OzStoreClient store)
        {
            // Unlike the product overload, this has no fallback store.
            store = Instance.Select().Where(s => s.Url == storeUrl && s.Enabled).First();
            if (store == null)
            {
                OzLogger.Log(OzFeatureInstaller.Instance.LogSource, LogLevel.Warning, "Cannot find store: " + storeUrl);
                return false;
            }
            return true;
        }
    }
}
