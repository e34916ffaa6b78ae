/*
 * Keeps a persistent queue of install requests for products and their platform dependencies, and
 * decides when a product may move on to installation. When an item is added, its store and
 * dependency graph are checked, and missing dependencies are requested for download from the same
 * store. Then every queued product is re-examined. A product whose dependencies are all ready is
 * either handed to OzInstallManager together with its queued dependencies, or, if it is
 * download-only, announced through an event and an HTML notification file. The same check runs
 * right away in Start, every ten minutes on a scheduler thread, and on each OnProductInstalled
 * event; it also drops items older than seven days or already installed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace Ozeki
{
	/// <summary>
	/// Singleton with a private constructor, reached through Instance. Its items are read and
	/// changed only through the base manager's Select, Add, Remove and UpdateItem.
	/// </summary>
	public class OzInstallReadyManager : OzItemManager<OzInstallRequestItem>
	{
		/// <summary>
		/// Serializes doCheck, so a scheduler run and an event-triggered run never walk and remove
		/// items at the same time.
		/// </summary>
		private readonly object _checkSync = new object();

		/// <summary>
		/// Construction only prepares the thread, storage and logging; nothing runs until Start is
		/// called.
		/// </summary>
		private OzInstallReadyManager()
		{
			_schedulerThread = new OzThreadModule("OzInstallManager");

			MakePersistent(new[] { "AppData", "AppStore", "InstallReady", "InstallRequestItem_" });

			setupLogging();
		}

		//------------------------------------------------------------------------------------------

		public void Start()
		{
			// The first check runs synchronously, so items already in the queue are handled
			// without waiting for the first scheduled interval.
			doCheck();
			startScheduler();
			subscribeToEvents();
		}

		public void Stop()
		{
			// Unsubscribing first stops event-driven checks from starting while the scheduler
			// thread is shutting down.
			unsubscribeFromEvents();
			stopScheduler();
		}

		// #####################
		// ###             ###
		// ###  C o n s t  ###
		// ###             ###
		// #####################

		public const string PAGE_NAME_PRODUCT_CARD = "ProductOnStoreServer";


		// #####################
		// ###             ###
		// ###  P r i v a t  ###
		// ###             ###
		// #####################

		#region private
		
		private const int REPEAT_INTERVAL_IN_MINUTES = 10;

		private OzThreadModule _schedulerThread;
		/// <summary>
		/// Handle returned by Schedule, kept so that Stop can unschedule the same entry.
		/// </summary>
		private OzHeartBeatEntry _entry;

		private static OzInstallReadyManager _instance;

		#region part

		public void Add(OzProductSoftware product)
		{
			var reqItem = new OzInstallRequestItem(product, false);
			Add(reqItem);
		}

		/// <summary>
		/// Rejects a second request with the same NamePlusVersion, reporting it through
		/// errorMessage and returning false; a different version of the same name is still
		/// accepted.
		/// </summary>
		public override bool MasterAdd(OzInstallRequestItem item, OzUpdateEventType eventMode, out string errorMessage)
		{
			var isInQueue = IsInQueue(item.Software);
			if (isInQueue)
			{
				errorMessage = "Part is already in queue.";
				return false;
			}
			return base.MasterAdd(item, eventMode, out errorMessage);
		}

		/// <summary>
		/// The base notification runs first. Preparation may then remove the new item, and only
		/// after that is every queued product re-evaluated, since the new item may complete another
		/// product's dependencies.
		/// </summary>
		protected override void CallOnItemAdded(OzInstallRequestItem reqItem)
		{
			base.CallOnItemAdded(reqItem);
			prepareForDownloadPartDeps(reqItem);
			processAvailableProducts();
		}

		/// <summary>
		/// Each check removes the item and stops early on failure, so dependency downloads start
		/// only when a store is known and the graph has no cycle.
		/// </summary>
		private void prepareForDownloadPartDeps(OzInstallRequestItem reqItem)
		{
			OzStoreClient store;
			var removed = removeIfStoreUnavailable(reqItem, out store);
			if (removed) { return; }

			removed = removeIfCircularDependencyGraph(store, reqItem);
			if (removed) { return; }

			OzProductSoftware product = reqItem.Software;
			downloadUninstalledDependencies(product);
		}

		/// <summary>
		/// On success returns false with store set; on failure logs the error, raises
		/// OnPartPreparationFailed with the reason, removes the item and returns true.
		/// </summary>
		private bool removeIfStoreUnavailable(OzInstallRequestItem reqItem, out OzStoreClient store)
		{
			OzProductSoftware product = reqItem.Software;
			var hasStoreClient = OzStoreClientManager.Instance.TryGetStore(product, out store);
			if (hasStoreClient) { return false; }

			var reason = "Cannot be downloaded because of unavailable store: " + getPartNameWithStore(product);
			OzLogger.Log(LogSource, LogLevel.Error, reason);
			callOnPartPreparationFailed(product, reason);

			Remove(reqItem);
			return true;
		}

		private bool removeIfCircularDependencyGraph(OzStoreClient store, OzInstallRequestItem reqItem)
		{
			OzProductSoftware partSoftware = reqItem.Software;
			List<string> circularParents;
			// The search starts from the part itself with an empty parent path; the path of a
			// found cycle is appended to the failure reason.
			var isCircular = isCircularDependencyGraph(store, partSoftware.NamePlusVersion, new List<string>(), out circularParents);
			if (!isCircular) { return false; }

			var reason = "Cannot be downloaded because of circular dependencies: " + getPartNameWithStore(partSoftware) + " " + string.Join("->", circularParents);
			OzLogger.Log(LogSource, LogLevel.Error, reason);
			callOnPartPreparationFailed(partSoftware, reason);

			Remove(reqItem);
			return true;
		}

		private string getPartNameWithStore(OzProductSoftware software)
		{
			return software.ProductHeader.NamePlusVersion + " (" + software.ProductHeader.StoreURL + ")";
		}

		/// <summary>
		/// Depth-first search in which each branch gets its own copy of the path, so a shared
		/// dependency (A-&gt;B-&gt;D and A-&gt;C-&gt;D) is not a cycle. Example: A needs B and B
		/// needs A gives [A], then [A,B], then A is found in the path, giving "A-&gt;B-&gt;A". A
		/// node whose dependencies cannot be fetched counts as not circular.
		/// </summary>
		private bool isCircularDependencyGraph(OzStoreClient store, string namePlusVersion, List<string> parents, out List<string> circularParents)
		{
			circularParents = new List<string>();
			string[] dependencies;
			var hasDeps = OzInstallManager.Instance.TryGetDependencies(store, namePlusVersion, out dependencies);
			
			if (!hasDeps)
			{
				OzLogger.Log(LogSource, LogLevel.Warning, "Cannot check dependency graph due to unavailable dependencies of: " + namePlusVersion);
				return false;
			}

			if (dependencies == null || dependencies.Length == 0)
			{
				return false;
			}

			if (parents.Contains(namePlusVersion))
			{
				parents.Add(namePlusVersion);
				circularParents = parents;
				return true;
			}
			parents.Add(namePlusVersion);

			foreach (var dep in dependencies)
			{
				var newParents = new List<string>(parents);
				// circularParents is overwritten by each recursive call, so after a false result
				// it holds an empty list.
				if (isCircularDependencyGraph(store, dep, newParents, out circularParents)) { return true; }
			}
			return false;
		}
		
		/// <summary>
		/// Only the direct DependenciesOnPlatform entries are checked here, and each is requested
		/// from the product's own store URL.
		/// </summary>
		private void downloadUninstalledDependencies(OzProductSoftware software)
		{
			OzLogger.Log(LogSource, LogLevel.Trace, "Downloading dependencies of part " + software);

			var deps = software.DependenciesOnPlatform;
			if (deps == null || deps.Length == 0) { return; }

			foreach (var dep in deps)
			{
				var shouldDownload = isDependencyDownloadNeeded(dep);
				if (shouldDownload)
				{
					OzLogger.Log(LogSource, LogLevel.Trace, "Dependency: " + dep +" [Requesting download]");
					downloadPart(dep, software.ProductHeader.StoreURL);
				}
			}
		}

		/// <summary>
		/// The checks run in this order and each skip is logged at Trace level; true is returned
		/// only when none of them applies.
		/// </summary>
		private bool isDependencyDownloadNeeded(string depNamePlusVersion)
		{
			if (IsReady(depNamePlusVersion))
			{
				OzLogger.Log(LogSource, LogLevel.Trace, "Dependency: " + depNamePlusVersion+" [Already scheduled for installation]");
				return false;
			}
			
			if (OzInstalledManager.Instance.IsInstalled(depNamePlusVersion))
			{
				OzLogger.Log(LogSource, LogLevel.Trace, "Dependency: " + depNamePlusVersion + " [Already installed]");
				return false;
			}

			if (OzInstalledManager.Instance.IsNewerVersionInstalled(depNamePlusVersion))
			{
				OzLogger.Log(LogSource, LogLevel.Trace, "Dependency: " + depNamePlusVersion + " [Newer version installed]");
				return false;
			}

			if (isScheduledDownload(depNamePlusVersion))
			{
				OzLogger.Log(LogSource, LogLevel.Trace, "Dependency: " + depNamePlusVersion + " [Already scheduled for download]");
				return false;
			}
			return true;
		}

		/// <summary>
		/// Looks the store up by URL, unlike removeIfStoreUnavailable, which looks it up by
		/// product; a missing store is only logged.
		/// </summary>
		private void downloadPart(string namePlusVersion, string storeUrl)
		{
			OzStoreClient store;
			var hasStoreClient = OzStoreClientManager.Instance.TryGetStore(storeUrl, out store);
			if (!hasStoreClient)
			{
				OzLogger.Log(LogSource, LogLevel.Error, "Cannot download part '" + namePlusVersion + "' due to unavailable store.");
				return;
			}
			store.DownloadPartForInstallation(namePlusVersion, 100, true);
		}

		#region event
		
		public event EventHandler<OzEventArgs<OzProductSoftware>> OnProductReadyForInstallation;

		/// <summary>
		/// The notification file is written before the event is raised.
		/// </summary>
		private void callOnProductReadyForInstallation(OzProductSoftware software)
		{
			writeNotifInfoToDisk(software);
			OnProductReadyForInstallation.Raise(this, new OzEventArgs<OzProductSoftware>(software));
		}

		public event EventHandler<OzEventArgs<OzProductSoftware, string>> OnPartPreparationFailed;

		private void callOnPartPreparationFailed(OzProductSoftware software, string reason)
		{
			OnPartPreparationFailed.Raise(this, new OzEventArgs<OzProductSoftware, string>(software, reason));
		}

		#endregion

		//#####################

		public bool AreAllDepsReady(OzProductSoftware software)
		{
			// Null or empty dependencies count as ready; otherwise every entry must pass IsReady.
			string[] deps = software.DependenciesOnPlatform;
			if (deps == null || deps.Length == 0)
			{
				return true;
			}
			foreach (string dep in deps)
			{
				var isReady = this.IsReady(dep);
				if (!isReady)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Ready means any of these: an exact queued match, a newer queued version of the same
		/// name, an exact installed match, or a newer installed version. Example: a requirement of
		/// X 1.2 is met by a queued X 1.3. A string that cannot be parsed is ready only through the
		/// exact queue match.
		/// </summary>
		public bool IsReady(string namePlusVersion)
		{
			var isInQueue = Select().Where(i => i.Software.NamePlusVersion == namePlusVersion).Query().Count > 0;
			if (isInQueue) { return true; }

			string name; Version version;
			var hasParsed = OzInstallManager.TryGetNameAndVersion(namePlusVersion, out name, out version);
			if(!hasParsed) { return false; }
			
			var isNewerInQueue = Select().Where(
				i => i.Software.Name == name && new Version(i.Software.Version) > version).Query().Count > 0;
			if (isNewerInQueue) { return true; }
			
			var isInstalled = OzInstalledManager.Instance.IsInstalled(namePlusVersion);
			if (isInstalled) { return true; }
			
			var isNewerInstalled = OzInstalledManager.Instance.IsNewerVersionInstalled(name, version);
			if (isNewerInstalled) { return true; }
			
			return false;
		}

		#region logging

		private void setupLogging()
		{
			// Reuses OzFeatureInstaller's LogSource, so this manager's messages appear under that
			// source.
			this.M.LogSource = OzFeatureInstaller.Instance.LogSource;
		}
		
		#endregion

		#region popup

		private void writeNotifInfoToDisk(OzProductSoftware software)
		{
			var dirPath = getPopupNotifDir();
			ZenbeNex.CreateDirIfNe(dirPath);

			// The file name comes from the product name only, so a later notification for any
			// version of the same product overwrites the file.
			var fileName = CyneTraStrings.ToFileName(software.Name) + ".html";
			var filePath = Path.Combine(dirPath, fileName);
			var content = getUpdateAvailableHtmlContent(software);

			writeFile(filePath, content);
		}

		private string getPopupNotifDir()
		{
			// Each connection ID gets its own subfolder under the shared data directory's
			// PopupNotification folder.
			var dataDir = ZenbeNex.DataDirShared;
			var connectionID = getConnectionID();
			return Path.Combine(dataDir, @"PopupNotification", connectionID);
		}

		private string getUpdateAvailableHtmlContent(OzProductSoftware software)
		{
			var link = getProductCardLink(software);
			return "Update available for product " + software.Name + ".<br><a href='"+ link + "' target='_blank'>Click here to open Ozeki Store.</a>";
		}

		private string getProductCardLink(OzProductSoftware software)
		{
			return @"https://localhost:9545/Store/?a=" + PAGE_NAME_PRODUCT_CARD + "&ProductID=" + getProductID(software) + CyneTraStrings.NoCacheRandomString();
		}

		private string getProductID(OzProductSoftware software)
		{
			// Searches all store product infos by exact NamePlusVersion; when nothing matches,
			// placeholder text is used so the link can still be built.
			var storeProduct = OzStoreClientManager.Instance.GetProductInfosAll().FirstOrDefault(x => x.NamePlusVersion == software.NamePlusVersion);
			if (storeProduct == null)
			{
				return "PRODUCT_ID_NOT_FOUND";
			}
			return storeProduct.ID;
		}

		private string getConnectionID()
		{
			return "admin@localhost@" + OzFeatureMyComputer.StationID;
		}

		/// <summary>
		/// Write failures are logged and not thrown, so callOnProductReadyForInstallation still
		/// raises its event afterwards.
		/// </summary>
		private void writeFile(string filePath, string content)
		{
			try
			{
				File.WriteAllText(filePath, content);
			}
			catch (Exception e)
			{
				OzLogger.Log(LogSource, LogLevel.Error, "Cannot write popup notification content to: " + filePath + ". " + e.Message);
			}
		}

		#endregion

		private void processAvailableProducts()
		{
			// Only product items are evaluated here; dependency items are installed only as part
			// of their product's installWithDependencies call.
			var products = Select().Where(ri => ri.Software.IsProduct).Query();
			foreach (var reqItem in products)
			{
				processAvailablePart(reqItem);
			}
		}

		/// <summary>
		/// A product waits until all dependencies are ready and is skipped once processed. The
		/// processed flag is persisted through UpdateItem, so later checks do not notify or install
		/// it again.
		/// </summary>
		private void processAvailablePart(OzInstallRequestItem reqItem)
		{
			if (!AreAllDepsReady(reqItem.Software))
			{
				return;
			}

			if (reqItem.IsProcessed)
			{
				return;
			}

			if (reqItem.DownloadOnly)
			{
				callOnProductReadyForInstallation(reqItem.Software);
				setItemAsProcessed(reqItem);
				return;
			}

			installWithDependencies(reqItem.Software);
			setItemAsProcessed(reqItem);
		}

		/// <summary>
		/// The product is added before its dependencies; only dependencies that are themselves
		/// queued here are passed on.
		/// </summary>
		private void installWithDependencies(OzProductSoftware software)
		{
			var partDeps = getPartDepsFromManager(software).Select(x => x.Software).ToList();
			OzInstallManager.Instance.Add(software);
			OzInstallManager.Instance.Add(partDeps);
		}

		/// <summary>
		/// Groups the queued items by name and keeps only names that appear in the product's
		/// dependency list. For each such name it picks the lowest queued version that meets the
		/// requirement. Example: with Y 1.2 required and Y 1.0, 1.2 and 1.5 queued, 1.0 fails and
		/// 1.2 is taken.
		/// </summary>
		private OzInstallRequestItem[] getPartDepsFromManager(OzProductSoftware software)
		{
			var result = new List<OzInstallRequestItem>();
			var depsDict = convertNamePlusVersionArrayToDict(software.DependenciesOnPlatform);
			var groups = from ri in Select().Query() group ri by ri.Software.Name;

			foreach (var nameGroup in groups)
			{
				var name = nameGroup.Key;
				var isDependencyGroup = depsDict.ContainsKey(name);
				if (!isDependencyGroup)
				{
					continue;
				}

				var reqItemsOfGroup = from ri in nameGroup orderby new Version(ri.Software.Version) select ri;
				foreach (var reqItem in reqItemsOfGroup)
				{
					var isDependency = isPartDependency(depsDict, reqItem.Software);
					if (isDependency)
					{
						result.Add(reqItem);
						break;
					}
				}
			}
			return result.ToArray();
		}

		/// <summary>
		/// Accepts an exact three-part string match without parsing; otherwise it accepts any
		/// version not lower than the required one. Example: with 1.2.0 required, "1.1.9" is
		/// rejected and "1.3.0" is accepted.
		/// </summary>
		private bool isPartDependency(Dictionary<string, Version> partDependencies, OzProductSoftware dependency)
		{
			Version requiredVersion;
			var isDependency = partDependencies.TryGetValue(dependency.Name, out requiredVersion);
			if (!isDependency)
			{
				return false;
			}
			if (dependency.Version != requiredVersion.ToString(3) && new Version(dependency.Version) < requiredVersion)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Null or empty input gives an empty dictionary; entries that cannot be parsed are
		/// skipped, and for a repeated name the first version wins.
		/// </summary>
		private Dictionary<string, Version> convertNamePlusVersionArrayToDict(string[] namePlusVersionArray)
		{
			var result = new Dictionary<string, Version>();

			if (namePlusVersionArray == null || namePlusVersionArray.Length == 0)
			{
				return result;
			}

			foreach (var namePlusVersion in namePlusVersionArray)
			{
				string name; Version version;
				var parsed = OzInstallManager.TryGetNameAndVersion(namePlusVersion, out name, out version);
				if(parsed && !result.ContainsKey(name))
				{
					result.Add(name, version);
				}
			}
			return result;
		}

		private void setItemAsProcessed(OzInstallRequestItem reqItem)
		{
			reqItem.IsProcessed = true;
			UpdateItem(reqItem);
		}

		#endregion

		#region product

		/// <summary>
		/// A full-install request for a name and version that is already queued resets that item to
		/// unprocessed and re-runs product processing instead of adding it. A download-only request
		/// always goes through Add.
		/// </summary>
		public void RequestInstall(OzProductSoftware software, bool downloadOnly = false)
		{
			if (!downloadOnly)
			{
				var isExisting = updateItemIfExists(software, downloadOnly);
				if (isExisting)
				{
					processAvailableProducts();
					return;
				}
			}

			var reqItem = new OzInstallRequestItem(software, downloadOnly);
			Add(reqItem);
		}

		private bool updateItemIfExists(OzProductSoftware software, bool downloadOnly)
		{
			var item = getExistsingItem(software.NamePlusVersion);
			if (item == null) { return false; }

			// Clearing IsProcessed lets processAvailablePart hand the product over again, this
			// time for installation.
			item.DownloadOnly = downloadOnly;
			item.IsProcessed = false;
			UpdateItem(item);
			return true;
		}

		private OzInstallRequestItem getExistsingItem(string namePlusVersion)
		{
			var query = Select().Query();
			return query.FirstOrDefault(x => x.Software.NamePlusVersion == namePlusVersion);
		}

		#endregion

		#region check

		private void startScheduler()
		{
			_schedulerThread.Start(ThreadPriority.Normal);
			// Starts the dedicated thread and repeats doCheck every ten minutes; the returned
			// entry is kept for stopScheduler.
			_entry = _schedulerThread.Schedule("OzInstallReadyManager/startScheduler", doCheck, TimeSpan.FromMinutes(REPEAT_INTERVAL_IN_MINUTES), false);
		}

		private void stopScheduler()
		{
			// The entry is unscheduled before the thread is asked to stop.
			_schedulerThread.Unschedule(_entry);
			_schedulerThread.RequestStop();
		}

		private void doCheck()
		{
			lock (_checkSync)
			{
				// An empty queue ends the run early, so no product processing happens.
				if (Count == 0) { return; }

				// Ordering by IsProduct puts parts (false) before products (true), so dependencies
				// are pruned and prepared before the products that rely on them.
				var reqItems = Select().OrderBy(x=>x.Software.IsProduct).Query();
				foreach (var reqItem in reqItems)
				{
					var removed = removeIfDeadlinePassed(reqItem);
					if(removed) { continue; }

					removed = removeIfInstalled(reqItem);
					if (removed) { continue; }

					prepareForDownloadPartDeps(reqItem);
				}
				// Runs after the loop, so products see the queue as it stands after this pass's
				// removals.
				processAvailableProducts();
			}
		}

		private bool removeIfDeadlinePassed(OzInstallRequestItem reqItem)
		{
			// An item expires seven days after its CreateDate, measured against OzDateTime.Now.
			var deadline = reqItem.CreateDate + TimeSpan.FromDays(7);
			if (OzDateTime.Now < deadline)
			{
				return false;
			}

			OzLogger.Log(LogSource, LogLevel.Warning, "Part removed from manager due to deadline: " + getPartNameWithStore(reqItem.Software) + ". (Added on " + reqItem.CreateDate + ")");
			Remove(reqItem);
			return true;
		}

		/// <summary>
		/// An item whose exact version or a newer version is installed is removed from the queue.
		/// </summary>
		private bool removeIfInstalled(OzInstallRequestItem reqItem)
		{
			var isInstalled = isInstalledOnDisk(reqItem);
			if (isInstalled)
			{
				Remove(reqItem);
				return true;
			}
			return false;
		}

		private bool isInstalledOnDisk(OzInstallRequestItem reqItem)
		{
			OzProductSoftware software = reqItem.Software;
			var isInstalled = OzInstalledManager.Instance.IsInstalled(software.NamePlusVersion);
			if (isInstalled)
			{
				return true;
			}
			var isNewerInstalled = OzInstalledManager.Instance.IsNewerVersionInstalled(software.NamePlusVersion);
			if (isNewerInstalled)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Removes the queued dependency items chosen by getPartDepsFromManager, but not the
		/// product item itself.
		/// </summary>
		private void removeWithDepsFromManager(OzInstallRequestItem productReqItem)
		{
			var partDeps = getPartDepsFromManager(productReqItem.Software);
			if (partDeps.Length == 0) { return; }

			foreach (var partDepInstallRequestItem in partDeps)
			{
				Remove(partDepInstallRequestItem);
			}
		}

		private bool isScheduledDownload(string namePlusVersion)
		{
			// Matches only download items whose CallerDataID is "Part" and whose CallerData
			// NamePlusVersion equals the given value.
			var item = OzDownloadManager.Instance.Select().Query().FirstOrDefault(
				x =>
				{
					if (x.CallerDataID != "Part")
					{
						return false;
					}
					string callerNamePlusVersion; x.CallerData.TryGetValue("NamePlusVersion", out callerNamePlusVersion);
					return namePlusVersion == callerNamePlusVersion;
				});

			return item != null;
		}

		/// <summary>
		/// Exact NamePlusVersion match only; unlike IsReady, a newer queued version does not count.
		/// </summary>
		public bool IsInQueue(OzProductSoftware software)
		{
			var item = Select().Query().FirstOrDefault(x => x.Software.NamePlusVersion == software.NamePlusVersion);
			return item != null;
		}

		#endregion
		#endregion
		
		// #####################
		// ####             ####
		// ###  S i n g l e  ###
		// ####             ####
		// #####################

		#region Singleton

		/// <summary> 
		/// This is a singleton implementation. This is the instance variable. 
		/// </summary> 
		public static OzInstallReadyManager Instance
		{
			get
			{
				// Double-checked locking: the lock is taken only while the instance has not yet
				// been created.
				if (_instance != null) { return _instance; }
				lock (_sync)
				{
					if (_instance != null) { return _instance; }
					_instance = new OzInstallReadyManager();
					return _instance;
				}
			}
		}

		private static readonly object _sync = new object();

		#endregion

		private void subscribeToEvents()
		{
			OzInstallManager.Instance.OnProductInstalled += installManager_OnProductInstalled;
		}

		private void unsubscribeFromEvents()
		{
			OzInstallManager.Instance.OnProductInstalled -= installManager_OnProductInstalled;
		}

		/// <summary>
		/// A finished installation may leave other queued items installed or their products ready,
		/// so a full check runs on the thread that raised the event, serialized by _checkSync.
		/// </summary>
		private void installManager_OnProductInstalled(object sender, OzEventArgs<OzProductSoftware> e)
		{
			doCheck();
		}
	}
}
