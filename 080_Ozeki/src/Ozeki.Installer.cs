/*
 * Singleton feature that runs store refreshes, bulk updates and the installer's own upgrade. The
 * public Perform methods queue a background job. Each job checks a flag, takes a lock and checks
 * again, so overlapping calls collapse into one run, and raises started and completed events
 * around the store client manager calls. A refresh walks the enabled stores; a store without a
 * certificate is refreshed only once its certificate event fires. Self-update compares the running
 * version with the store's latest. It installs an already-known product if there is one; otherwise
 * it records the target in fields, subscribes to manager events and starts a download that those
 * handlers finish. The update mode is read from a file on every access.
 */
using Ozeki;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Ozeki
{
	[OzA_NiceTypeName("Installer")]
	public class OzFeatureInstaller : OzFeature
	{
		/// <summary>
		/// Nothing is cached, so an edit to the config file takes effect on the next read.
		/// </summary>
		public OzFeatureInstaller.OzUpdateMode UpdateMode
		{
			get
			{
				return this.loadUpdateModeFromDisk();
			}
		}

		/// <summary>
		/// A missing file, an unreadable file (readFile returns "") or text that is not a mode name
		/// all yield DownloadAndInstall; the parse ignores case, so "downloadonly" gives
		/// DownloadOnly.
		/// </summary>
		private OzFeatureInstaller.OzUpdateMode loadUpdateModeFromDisk()
		{
			string savePath = this.getConfSavePath();
			bool flag = !File.Exists(savePath);
			OzFeatureInstaller.OzUpdateMode result;
			if (flag)
			{
				result = OzFeatureInstaller.OzUpdateMode.DownloadAndInstall;
			}
			else
			{
				string modeFileContent = this.readFile(savePath);
				OzFeatureInstaller.OzUpdateMode updateMode;
				bool flag2 = !Enum.TryParse<OzFeatureInstaller.OzUpdateMode>(modeFileContent, true, out updateMode);
				if (flag2)
				{
					OzLogger.Log(base.LogSource, LogLevel.Error, "Cannot parse update mode: '" + modeFileContent);
					result = OzFeatureInstaller.OzUpdateMode.DownloadAndInstall;
				}
				else
				{
					result = updateMode;
				}
			}
			return result;
		}

		private string getConfSavePath()
		{
			return Path.Combine(ZenbeNex.DataDirShared, "VeldaFen", "update_config");
		}

		/// <summary>
		/// Any read error is swallowed and turned into an empty string; the caller handles that as
		/// a parse failure.
		/// </summary>
		private string readFile(string path)
		{
			string result;
			try
			{
				result = File.ReadAllText(path);
			}
			catch (Exception)
			{
				result = "";
			}
			return result;
		}

        public event EventHandler OnUpdateAllStarted;

        public void CallOnUpdateAllStarted()
        {
            OnUpdateAllStarted.Raise(this);
        }

        public event EventHandler OnUpdateAllCompleted;

        public void CallOnUpdateAllCompleted()
        {
            OnUpdateAllCompleted.Raise(this);
        }

        public event EventHandler<OzEventArgs<LogLevel, string>> OnUpdateMessage;

        public void CallOnUpdateAllMessage(LogLevel level, string message)
        {
            OnUpdateMessage.Raise(this, new OzEventArgs<LogLevel, string>(level, message));
        }

        /// <summary>
        /// Returns at once; the work runs as a background job, and installAfterDownload is passed
        /// straight to InstallUpdates.
        /// </summary>
        public void PerformUpdateSynchronized(bool installAfterDownload = true)
        {
            void updateJob()
            {
                // The unlocked check lets a second caller give up without blocking behind a
                // running update. The check is repeated under the lock because another job may set
                // the flag between the first check and taking the lock.
                bool performingUpdate = this._performingUpdate;
                if (!performingUpdate)
                {
                    object updateLock = this._updateLock;
                    lock (updateLock)
                    {
                        bool performingUpdate2 = this._performingUpdate;
                        if (!performingUpdate2)
                        {
                            this._performingUpdate = true;
                            try
                            {
                                this.CallOnUpdateAllStarted();
                                OzStoreClientManager.Instance.SetupDefaultStore();
                                OzStoreClientManager.Instance.InstallUpdates(installAfterDownload);
                                // Completed is raised on both the success and the error path, so
                                // listeners can always use it to end a progress display.
                                this.CallOnUpdateAllCompleted();
                            }
                            catch (Exception ex)
                            {
                                string message = "Error while performing update. " + ex.Message;
                                OzLogger.Log(base.LogSource,LogLevel.Error, message);
                                this.CallOnUpdateAllMessage(LogLevel.Error, message);
                                this.CallOnUpdateAllCompleted();
                            }
                            // The flag is cleared only after the try/catch, so a later call can
                            // start a new update once this one has finished.
                            this._performingUpdate = false;
                        }
                    }
                }
            }
            OzFeatureBackground.Instance.BackgroundThreadCPUAsync.RunJobAsync("OzAppStore_Update_ButtonUpdate/PerformUpdateSynchronized", new Action(updateJob));
        }

		public void PerformRefreshSynchronized()
		{
			void refreshJob()
			{
				bool performingRefresh = this._performingRefresh;
				if (!performingRefresh)
				{
					object refreshLock = this._refreshLock;
					lock (refreshLock)
					{
						bool performingRefresh2 = this._performingRefresh;
						if (!performingRefresh2)
						{
							// Started is raised before the flag is set and completed after it is
							// cleared. RefreshDate is stamped even when the refresh logged an
							// error.
							this.callOnProductListRefreshStarted();
							this._performingRefresh = true;
							try
							{
								OzStoreClientManager.Instance.SetupDefaultStore();
								// Stores still waiting for a certificate are refreshed from the
								// certificate event. Their package downloads can therefore run
								// after this lock is released and after the completed event.
								this.refresh_AllStores();
							}
							catch (Exception ex)
							{
								OzLogger.Log(base.LogSource,LogLevel.Error, "Error while performing refresh. " + ex.Message);
							}
							this._performingRefresh = false;
							this.callOnProductListRefreshCompleted();
							this.RefreshDate = OzDateTime.Now;
						}
					}
				}
			}
			OzFeatureBackground.Instance.BackgroundThreadCPUAsync.RunJobAsync("OzAppStore_Update_ButtonRefresh/PerformRefreshSynchronized", new Action(refreshJob));
		}

		private void refresh_AllStores()
		{
			// Query materializes the enabled stores into a list, so the loop works on a fixed
			// snapshot.
			List<OzStoreClient> storeList = (from st in OzStoreClientManager.Instance.Select()
			where st.Enabled
			select st).Query();
			// With no enabled stores the error is logged and the loop below does nothing.
			bool flag = storeList.Count == 0;
			if (flag)
			{
				OzLogger.Log(base.LogSource,LogLevel.Error, "No stores found. Cannot download package list.");
			}
			foreach (OzStoreClient store in storeList)
			{
				bool flag2 = !store.Enabled;
				if (flag2)
				{
					OzLogger.Log(base.LogSource,LogLevel.Warning, "Store " + store.Name + " is disabled. Partlist not updated.");
				}
				else
				{
					bool flag3 = store.Certificate == null;
					if (flag3)
					{
						OzLogger.Log(base.LogSource,LogLevel.Warning, "Store certificate needs to be updated for store " + store.Name + ". Downloading...");
						this.downloadCertFromStore(store);
					}
					else
					{
						OzLogger.Log(base.LogSource,LogLevel.Debug, "Refreshing package list of store " + store.Name + ". Downloading...");
						this.refreshStore(store);
					}
				}
			}
		}

        private void downloadCertFromStore(OzStoreClient store)
        {
            // Removing first keeps at most one subscription of this handler per store when
            // refreshes repeat; removing a handler that is not attached does nothing.
            store.OnCertificateAvailable -= this.Store_OnCertificateProcessed;
            store.OnCertificateAvailable += this.Store_OnCertificateProcessed;
            store.DownloadCertificate();
        }

        /// <summary>
        /// The handler detaches itself, so one certificate arrival triggers exactly one refresh of
        /// that store. Senders that are not store clients are ignored.
        /// </summary>
        private void Store_OnCertificateProcessed(object sender, EventArgs e)
        {
            bool flag = !(sender is OzStoreClient);
            if (!flag)
            {
                OzStoreClient ozStoreClient = sender as OzStoreClient;
                ozStoreClient.OnCertificateAvailable -= this.Store_OnCertificateProcessed;
                this.refreshStore(ozStoreClient);
            }
        }

        /// <summary>
        /// Fetches the part list first, then updates requested by the store, then updates for
        /// products already installed.
        /// </summary>
        private void refreshStore(OzStoreClient store)
        {
            store.Download_Available_PartList();
            store.Download_Updates_BasedOnStoreControllRequest();
            store.Download_Updates_BasedOnInstalledProducts();
        }

        public event EventHandler OnProductListRefreshStarted;

        private void callOnProductListRefreshStarted()
        {
            OnProductListRefreshStarted.Raise(this, EventArgs.Empty);
        }

        public event EventHandler OnProductListRefreshCompleted;

		/// <summary>
		/// Detaches the certificate handler from every store that is currently enabled.
		/// </summary>
		private void unSubscribeFromStores()
		{
			foreach (OzStoreClient storeToUnsubscribe in (from st in OzStoreClientManager.Instance.Select()
			where st.Enabled
			select st).Query())
			{
				storeToUnsubscribe.OnCertificateAvailable -= this.Store_OnCertificateProcessed;
			}
		}

        private void callOnProductListRefreshCompleted()
        {
            OnProductListRefreshCompleted.Raise(this, EventArgs.Empty);
        }

        public void UpdateInstaller(Action<string> log = null)
        {
            Version currentVersion = OzFeatureMyComputer.MasterVersion;
            bool flag = log != null;
            if (flag)
            {
                log("Current Ozeki Store version: " + currentVersion.ToString(3) + "<BR>Checking for updates...");
            }
            OzFeatureBackground.Instance.BackgroundThreadCPUAsync.RunJobAsync("OzFeatureInstaller/checkForInstallerUpdates", delegate
            {
                this.checkForInstallerUpdates(currentVersion, log);
            });
        }

		/// <summary>
		/// A null latest version or one not above the current one only reports. For example,
		/// current 10.3.5 and latest 10.3.5 stops here, while latest 10.4.0 goes on to upgrade.
		/// </summary>
		private void checkForInstallerUpdates(Version currentVersion, Action<string> log = null)
		{
			string productName = "OzekiInstaller";
			OzStoreClient selectedStore;
			Version latestVersion = OzStoreClientManager.Instance.GetLatestVersionNumber(productName, out selectedStore);
			bool flag = latestVersion == null || latestVersion <= currentVersion;
			if (flag)
			{
				bool flag2 = log != null;
				if (flag2)
				{
					Action<string> action = log;
					string str = "<BR>No new versions are available.";
					string str2;
					if (latestVersion != null)
					{
						string str3 = " Latest version: ";
						Version version = latestVersion;
						str2 = str3 + ((version != null) ? version.ToString() : null);
					}
					else
					{
						str2 = "";
					}
					action(str + str2);
				}
			}
			else
			{
				string version2 = latestVersion.ToString(3);
				bool flag3 = log != null;
				if (flag3)
				{
					log("<BR>New version: " + version2 + "<BR>Performing upgrade...");
				}
				this.performUpdate(productName, version2, selectedStore, log);
			}
		}

		/// <summary>
		/// Prefers a product that is already in the for-install list; only when none is usable does
		/// it fall back to downloading from the store.
		/// </summary>
		private void performUpdate(string productName, string version, OzStoreClient store, Action<string> log)
		{
			string namePlusVersion = productName + " v" + version;
			string storeUrl = store.Url;
			bool flag3 = this.tryInstallProduct(namePlusVersion, storeUrl, log);
			if (!flag3)
			{
				this.downloadAndInstallProduct(namePlusVersion, store, log);
			}
		}

        private bool tryInstallProduct(string namePlusVersion, string storeUrl, Action<string> log)
        {
            // Name-plus-version and store URL must both match, so the same version offered by
            // another store is not used.
            OzProduct forSale = (from x in OzProductForInstallManager.Instance.Select()
                                 where x.ProductHeader.NamePlusVersion == namePlusVersion
                                       && x.ProductHeader.StoreURL == storeUrl
                                 select x).First();
            bool flag = forSale == null;
            bool result;
            if (flag)
            {
                result = false;
            }
            else
            {
                // Only a software product can be scheduled; any other product type returns false,
                // which sends performUpdate down the download path.
                OzProductSoftware ozProductSoftware = forSale as OzProductSoftware;
                bool flag2 = ozProductSoftware == null;
                if (flag2)
                {
                    result = false;
                }
                else
                {
                    bool flag3 = log != null;
                    if (flag3)
                    {
                        log("<BR>The new version is scheduled for installation.");
                    }
                    this.showInstallProgress(ozProductSoftware);
                    OzInstallReadyManager.Instance.RequestInstall(ozProductSoftware, false);
                    result = true;
                }
            }
            return result;
        }

		private void downloadAndInstallProduct(string namePlusVersion, OzStoreClient store, Action<string> log = null)
		{
			bool flag = log != null;
			if (flag)
			{
				log("<BR>The new version is scheduled for download from the store " + store.Name + ".");
			}
			// The handlers compare incoming items against these two fields, so the fields are set
			// before the events are wired and before the download starts.
			this._installerNamePlusVersion = namePlusVersion;
			this._installerStoreUrl = store.Url;
			this.showDownloadProgress(namePlusVersion);
			this.wireUpInstallerUpdateEvents();
			store.DownloadProductForPreview(namePlusVersion, true, 100);
		}

		/// <summary>
		/// Fires for every product added to the list. Only the recorded name-plus-version from the
		/// recorded store URL unhooks the handlers and hands over to tryInstallProduct, with no log
		/// callback.
		/// </summary>
		private void productForSaleManager_OnItemAdded(object sender, OzEventArgs<OzProduct> e)
		{
			bool flag = e.Item.ProductHeader.NamePlusVersion != this._installerNamePlusVersion;
			if (!flag)
			{
				bool flag2 = e.Item.ProductHeader.StoreURL != this._installerStoreUrl;
				if (!flag2)
				{
					this.wireDownInstallerUpdateEvents();
					this.tryInstallProduct(this._installerNamePlusVersion, this._installerStoreUrl, null);
				}
			}
		}

		/// <summary>
		/// Matches on name-plus-version alone, not on store URL. A match unhooks the handlers and
		/// switches the dialog to install progress.
		/// </summary>
		private void installReadyManager_OnItemAddedOrUpdated(object sender, OzEventArgs<OzInstallRequestItem> e)
		{
			bool flag = e.Item.Software.NamePlusVersion != this._installerNamePlusVersion;
			if (!flag)
			{
				this.wireDownInstallerUpdateEvents();
				this.showInstallProgress(e.Item.Software);
			}
		}

		/// <summary>
		/// Items without a NamePlusVersion entry in CallerData are ignored. A failure of the
		/// tracked download only unhooks the handlers; there is no retry and no message.
		/// </summary>
		private void downloadManager_OnDownloadFailed(object sender, OzEventArgs<OzDownloadItem, string> e)
		{
			string itemNamePlusVersion;
			bool flag = !e.Item1.CallerData.TryGetValue("NamePlusVersion", out itemNamePlusVersion);
			if (!flag)
			{
				bool flag2 = itemNamePlusVersion != this._installerNamePlusVersion;
				if (!flag2)
				{
					this.wireDownInstallerUpdateEvents();
				}
			}
		}

		private void showInstallProgress(OzProductSoftware software)
		{
			bool flag = software == null;
			if (!flag)
			{
				OzProductHeader header = software.ProductHeader;
				string[] dependencies = software.DependenciesOnPlatform;
				OzGPC_InstallationDialog.ShowDialog(this);
				OzGPC_InstallationDialog.SetupInstallation(this, header, dependencies);
			}
		}

		private void showDownloadProgress(string namePlusVersion)
		{
			OzGPC_InstallationDialog.ShowDialog(this);
			OzGPC_InstallationDialog.SetupDownload(this, namePlusVersion, "Preparing for Store upgrade...");
		}

		/// <summary>
		/// Each call adds one subscription per event. Every handler calls
		/// wireDownInstallerUpdateEvents when it sees the tracked item, which removes one
		/// subscription per event.
		/// </summary>
		private void wireUpInstallerUpdateEvents()
		{
			OzProductForInstallManager.Instance.OnItemAdded += this.productForSaleManager_OnItemAdded;
			OzInstallReadyManager.Instance.OnItemAdded += this.installReadyManager_OnItemAddedOrUpdated;
			OzInstallReadyManager.Instance.OnItemUpdated += this.installReadyManager_OnItemAddedOrUpdated;
			OzDownloadManager.Instance.OnDownloadFailed += this.downloadManager_OnDownloadFailed;
		}

        private void wireDownInstallerUpdateEvents()
        {
            OzProductForInstallManager.Instance.OnItemAdded -= this.productForSaleManager_OnItemAdded;
            OzInstallReadyManager.Instance.OnItemAdded -= this.installReadyManager_OnItemAddedOrUpdated;
            OzInstallReadyManager.Instance.OnItemUpdated -= this.installReadyManager_OnItemAddedOrUpdated;
            OzDownloadManager.Instance.OnDownloadFailed -= this.downloadManager_OnDownloadFailed;
        }

        protected override void DoInitialize()
        {
        }

        /// <summary>
        /// Logging, encryption and background must be available before this feature; background
        /// supplies the job thread used throughout.
        /// </summary>
        protected override OzFeature[] DoGetDependencies()
        {
            return new OzFeature[]
            {
                OzFeatureLogging.Instance,
                OzFeatureEncryption.Instance,
                OzFeatureBackground.Instance
            };
        }

        /// <summary>
        /// Start returns at once; the store client manager and the other managers are started on
        /// the background job thread.
        /// </summary>
        protected override void DoStart()
        {
            OzFeatureBackground.Instance.BackgroundThreadCPUAsync.RunJobAsync("OzFeatureP2P/DoStart", new Action(this.startInBackground));
        }

        private void startInBackground()
        {
            OzStoreClientManager.CreateInstance();
            OzDownloadManager.Instance.Start();
            OzUninstallManager.Instance.Start();
            OzInstallReadyManager.Instance.Start();
            OzInstallManager.Instance.Start();
            this.registerLogSource();
        }

        protected override void DoStop()
        {
        }

        private void registerLogSource()
        {
        }

        /// <summary>
        /// Double-checked creation under _sync. Because the constructor is private, this property
        /// is the only way to get an instance.
        /// </summary>
        public static OzFeatureInstaller Instance
        {
            get
            {
                bool flag = OzFeatureInstaller._instance == null;
                if (flag)
                {
                    object sync = OzFeatureInstaller._sync;
                    lock (sync)
                    {
                        bool flag2 = OzFeatureInstaller._instance != null;
                        if (flag2)
                        {
                            return OzFeatureInstaller._instance;
                        }
                        OzFeatureInstaller._instance = new OzFeatureInstaller();
                    }
                }
                return OzFeatureInstaller._instance;
            }
        }

        /// <summary>
        /// Sets up a separate "Store messaging" log source that is kept out of syslog and cached in
        /// memory. It also creates the Logs/Stores/Installer directory and a file log for the
        /// feature's own source. The lock objects created here must exist before any Perform job
        /// runs.
        /// </summary>
        private OzFeatureInstaller()
        {
            this.LogSourceStoreClientMessaging = OzLogSource.Create("Store messaging");
            OzSystemLogger.ExcludeFromSyslog(this.LogSourceStoreClientMessaging);
            OzLogConsumerMemCache.Create(this.LogSourceStoreClientMessaging);
            ZenbeNex.CreateDirIfNe(Path.Combine(new string[]
            {
                ZenbeNex.DataDir,
                "Logs",
                "Stores",
                "Installer"
            }));
            OzSystemLogger.ExcludeFromSyslog(base.LogSource);
            OzLogConsumerFile.CreateLogFile(base.LogSource, Path.Combine(new string[]
            {
                "Stores",
                "Installer",
                "Installer"
            }));
            this._refreshLock = new object();
            this._updateLock = new object();
        }

        private const OzFeatureInstaller.OzUpdateMode DEFAULT_UPDATE_MODE = OzFeatureInstaller.OzUpdateMode.DownloadAndInstall;

        private bool _performingUpdate;

        private object _updateLock;

        /// <summary>
        /// Set at the end of every refresh job that actually ran, including ones that ended in an
        /// error.
        /// </summary>
        public DateTime RefreshDate;

        private bool _performingRefresh;

        private object _refreshLock;

        /// <summary>
        /// Target of the pending installer download, written by downloadAndInstallProduct and read
        /// by the event handlers.
        /// </summary>
        private string _installerNamePlusVersion;

		private string _installerStoreUrl;

        public OzLogSource LogSourceStoreClientMessaging;

        private static readonly object _sync = new object();

        private static OzFeatureInstaller _instance;

		public enum OzUpdateMode
		{
			DownloadOnly,
			DownloadAndInstall
		}
	}
}
