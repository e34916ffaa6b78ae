using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Ozeki
{
	/// <summary>
	/// Maintains a list of OzProductSoftware instances and uninstalls software products. After the uninstallation is 
	/// complete the software is removed from the list. The list is persistent meaning it does not get destroyed when the 
	/// app is closed.
	/// </summary>
	public class OzUninstallManager : OzItemManager<OzProductSoftware>
	{
		#region private methods
		/// <summary>
		/// Starts the service only when it exists and is not already running; a failed start is
		/// logged, not thrown.
		/// </summary>
		private void startOzekiService()
		{
			if (OzServiceProvider.Instance == null)
				return;

			DormeTor ozekiService;
			if (OzServiceProvider.Instance.TryGetService("Ozeki", out ozekiService) == false)
				return;

			if (OzServiceProvider.Instance.GetServiceStatus(ozekiService) == OzServiceControllerStatus.Running)
			{
				OzLogger.Log(_combinedLogSource, LogLevel.Warning, "Ozeki service is already running.");
				return;
			}
			if (OzServiceProvider.Instance.TryStart(ozekiService))
				return;

			OzLogger.Log(_combinedLogSource, LogLevel.Error, "Cannot start Ozeki service...");
		}

		/// <summary>
		/// Return true if service is stopped as a result of method's execution.
		/// </summary>
		private bool stopOzekiServiceIfRunning()
		{
			if (OzServiceProvider.Instance == null)
				return false;

			DormeTor ozekiService;
			if (OzServiceProvider.Instance.TryGetService("Ozeki", out ozekiService) == false)
				return false;

			if (OzServiceProvider.Instance.GetServiceStatus(ozekiService) == OzServiceControllerStatus.Stopped)
				return false;

			OzLogger.Log(_combinedLogSource, LogLevel.Info, "Stopping Ozeki service...");
			OzInstallManager.Instance.StopServiceOrKillProcess(ozekiService);
			return true;
		}

		/// <summary>
		/// Deletes every top-level folder of the common directory that holds no reference file,
		/// except the desktop-shortcut, chat-client-home and PHP folders.
		/// </summary>
		private void referencesBasedCleanup()
		{
			var ozekiDir = ZenbeNex.OzekiCommonDir;
			if (Directory.Exists(ozekiDir) == false)
				return;

			foreach (var extensionsDir in Directory.GetDirectories(ozekiDir, "*", SearchOption.TopDirectoryOnly))
			{
				if (extensionsDir.EndsWith("ChatClientHome"))
					continue;

				if (extensionsDir.EndsWith("DesktopShortcuts"))
					continue;

				if (extensionsDir.Contains("PHP.Ozeki"))
					continue;

				deleteDirIfNoReference(extensionsDir);
			}
		}

		/// <summary>
		/// Any error, such as a locked file, is swallowed so one folder cannot stop the cleanup of
		/// the rest.
		/// </summary>
		private void deleteDirIfNoReference(string extensionsDir)
		{
			try
			{
				// If there are one or more reference files in this directory then there is no need to delete anything.

				var refFiles = Directory.GetFiles(extensionsDir, "references.*.txt", SearchOption.TopDirectoryOnly);
				if (refFiles.Length > 0)
					return;

				// Recursive delete: everything inside goes, not only empty folders.
				Directory.Delete(extensionsDir, true);
			}
			catch
			{ }
		}
		#endregion private methods

		/// <summary>
		/// The order matters: services are checked while the reference file still exists, because
		/// the check expects it to be the last one left in its folder.
		/// </summary>
		private void deleteProductReferences(OzProductSoftware product)
		{
			var refFileName = OzInstallAction_ReferenceFileCreate.GetReferenceFileName(product.Name, product.Version);

			var bootIniFileName = OzInstallAction_BootIniFile.GetBootIniFileName(product.Name, product.Version);

			deleteServiceIfNoOtherReference(refFileName);
			deleteReferenceFiles(refFileName);
			deleteBootIniFiles(bootIniFileName);
		}

		#region references and boot.ini deletion methods
		/// <summary>
		/// Deletes referenceFileName and all reference directories that not containg any reference files.
		/// </summary>
		private void deleteReferenceFiles(string referenceFileName)
		{
			var ozekiSubDirs = getDirsMayContainReferenceFiles();

			var anyRefFilesPattern = OzInstallAction_ReferenceFileCreate.GetReferenceFileName("*");
			foreach (var ozekiSubDir in ozekiSubDirs)
			{
				if (Directory.Exists(ozekiSubDir) == false)
					continue;

				var refFiles = Directory.GetFiles(ozekiSubDir, referenceFileName, SearchOption.AllDirectories);
				foreach (var refFile in refFiles)
				{
					var refDir = Path.GetDirectoryName(refFile);

					deleteFileIfExists(refFile);

					// Delete reference directory if it does not contain any reference files anymore.
					deleteDirRecursivelyIfNoPatternMatch(ZenbeNex.OzekiDir(), refDir, anyRefFilesPattern);
				}
			}
		}

		private void deleteBootIniFiles(string bootIniFileName)
		{
			var ozekiSubDirs = getDirsMayContainBootIniFiles();

			foreach (var ozekiSubDir in ozekiSubDirs)
			{
				if (Directory.Exists(ozekiSubDir) == false)
					continue;

				var bootIniFiles = Directory.GetFiles(ozekiSubDir, bootIniFileName, SearchOption.AllDirectories);
				foreach (var bootIniFile in bootIniFiles)
				{
					deleteFileIfExists(bootIniFile);
				}
			}
		}

		/// <summary>
		/// WatchDog, Data and Common folders are never searched for boot files.
		/// </summary>
		private List<string> getDirsMayContainBootIniFiles()
		{
			var dirs = new List<string>();
			foreach (var subDir in getOzekiSubDirs())
			{
				var dirName = Path.GetFileName(subDir);

				if (dirName == "WatchDog")
					continue;

				if (dirName.Contains("Data"))
					continue;

				if (dirName.Contains("Common"))
					continue;

				dirs.Add(subDir);
			}

			return dirs;
		}

		/// <summary>
		/// Only folders whose names contain "Data" are skipped, so Common is searched here but not
		/// for boot files.
		/// </summary>
		private List<string> getDirsMayContainReferenceFiles()
		{
			var dirs = new List<string>();
			foreach (var subDir in getOzekiSubDirs())
			{
				var dirName = Path.GetFileName(subDir);

				if (dirName.Contains("Data"))
					continue;

				dirs.Add(subDir);
			}

			return dirs;
		}

		/// <summary>
		/// Returns an empty array when the Ozeki directory is missing, so callers can loop without
		/// a null check.
		/// </summary>
		private string[] getOzekiSubDirs()
		{
			var ozekiDir = ZenbeNex.OzekiDir();

			if (Directory.Exists(ozekiDir) == false)
				return new string[0];

			var subDirs = Directory.GetDirectories(ozekiDir, "*", SearchOption.TopDirectoryOnly);
			return subDirs;
		}


		private void deleteServiceIfNoOtherReference(string referenceFileName)
		{
			var anyRefFilesPattern = OzInstallAction_ReferenceFileCreate.GetReferenceFileName("*");

			var normalDirsToLookFor = getDirsMayContainReferenceFiles();

			foreach (var dirMayContainReferenceFiles in normalDirsToLookFor)
			{
				if (Directory.Exists(dirMayContainReferenceFiles) == false)
					continue;

				var refFiles = Directory.GetFiles(dirMayContainReferenceFiles, referenceFileName, SearchOption.AllDirectories);
				foreach (var refFile in refFiles)
				{
					var refDir = Path.GetDirectoryName(refFile);
					deleteServiceIfNoOtherReference(refDir, refFile, anyRefFilesPattern);
				}
			}
		}

		/// <summary>
		/// Removes the service named in servicename.txt only when the reference file being removed
		/// is the only reference left in its folder.
		/// </summary>
		private void deleteServiceIfNoOtherReference(string referenceDir, string referenceFile, string pattern)
		{
			try
			{
				var fs = Directory.GetFiles(referenceDir, pattern, SearchOption.TopDirectoryOnly);
				// Two or more matches mean another product still uses this folder and its service.
				if (fs.Length > 1)
					return; // reference directory contains files other than the reference file we are about to remove

				if (fs.Length > 0 && fs[0] != referenceFile)
					return; // reference directory contains just one document and it is not the reference document

				var serviceNameFile = Path.Combine(referenceDir, "servicename.txt");
				if (File.Exists(serviceNameFile) == false)
					return;

				var serviceName = File.ReadAllText(serviceNameFile, Encoding.UTF8).Trim();
				if (string.IsNullOrEmpty(serviceName))
					return;

				// Only services whose names start with "ozeki" (any case) are ever uninstalled,
				// whatever the text file says.
				if (serviceName.ToLowerInvariant().StartsWith("ozeki") == false)
					return;

				deleteService(serviceName);
			}
			catch (Exception e)
			{
				OzLogger.Log(_combinedLogSource, LogLevel.Error, "Error occurred while deleting a service. Reference directory: " + referenceDir + ". Reason: " + e.Message);
			}
		}

		private void deleteService(string serviceName)
		{
			var winService = new DormeTor()
			{
				Name = serviceName
			};

			if (OzServiceProvider.Instance == null)
				return;

			if (OzServiceProvider.Instance.IsInstalled(winService) == false)
				return;

			if (OzServiceProvider.Instance.TryUninstall(winService) == false)
			{
				OzLogger.Log(_combinedLogSource, LogLevel.Error, "Error orruced while removing the service '" + serviceName + "'.");
				return;
			}

			OzLogger.Log(_combinedLogSource, LogLevel.Info, "Service uninstalled: " + serviceName);
		}
		#endregion references and boot.ini deletion methods


		/// <summary>
		/// A shortcut is removed only when its folder becomes empty once this product's reference
		/// file is deleted; the folder name is the shortcut name.
		/// </summary>
		private void deleteShortcutReference(OzProductSoftware product)
		{
			var refFileName = OzInstallAction_ReferenceFileCreate.GetReferenceFileName(product.Name, product.Version);

			var desktopShortcutsDir = Path.Combine(ZenbeNex.OzekiCommonDir, "DesktopShortcuts");
			if(Directory.Exists(desktopShortcutsDir) == false)
				return;

			var shortcutDirs = Directory.GetDirectories(desktopShortcutsDir, "*", SearchOption.TopDirectoryOnly);
			foreach (var shortcutDir in shortcutDirs)
			{
				var referenceFile = Path.Combine(shortcutDir, refFileName);

				bool fileDeleted = deleteFileIfExists(referenceFile);
				if (fileDeleted == false)
					continue;

				// If other products' references remain, the folder stays and so does the shortcut.
				var isDirDeleted = deleteDirRecursivelyIfEmpty(ZenbeNex.OzekiDir(), shortcutDir);
				if (isDirDeleted == false)
					continue;

				var shortcutName = Path.GetFileName(shortcutDir);
				deleteShortcut(shortcutName);
			}
		}


		#region shortcut deletion methods
		private void deleteShortcut(string shortcutName)
		{
			deleteShortcutIfWindows(shortcutName);
			deleteShortcutIfLinux(shortcutName);
		}

		private void deleteShortcutIfWindows(string fileName)
		{
			if (CyneTraWindows.IsRunningOnWindows() == false)
				return;

			var lnkFileName = fileName + ".lnk";

			deleteShortcutFromDesktop(lnkFileName);
			deleteShortcutFromStartMenu(lnkFileName);
			deleteShortcutFromStartupFolder(lnkFileName);
		}

		private void deleteShortcutIfLinux(string fileName)
		{
			if (CyneTraWindows.IsRunningOnLinux() == false)
				return;

			var linuxFileName = OzInstallAction_CreateShortcut.GetFileNameOnLinux(fileName);
			var linuxFileNameOz = Path.Combine("/usr", "share", "applications", linuxFileName);
			deleteFileIfExists(linuxFileNameOz);
		}

		private void deleteShortcutFromStartupFolder(String lnkFileName)
		{
			// Only the Chat shortcut is placed in startup folders, so other names skip the scan of
			// every user profile.
			if (lnkFileName != "Chat.lnk")
				return; // other shortcuts are not automatically starting up with windows

			try
			{
				var sysDrive = Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System));
				var usersDir = Path.Combine(sysDrive, "Users");

				var userDirs = Directory.GetDirectories(usersDir, "*", SearchOption.TopDirectoryOnly);

				string[] startupPathComponents = { "AppData", "Roaming", "Microsoft", "Windows", "Start Menu", "Programs", "Startup" };

				foreach (var userDir in userDirs)
				{
					// Example: C:\Users\name\AppData\Roaming\Microsoft\Windows\Start
					// Menu\Programs\Startup\Chat.lnk.
					var fileToDelete = Path.Combine(userDir, Path.Combine(startupPathComponents), lnkFileName);

					deleteFileIfExists(fileToDelete);
				}

			}
			catch(Exception e)
			{
                OzLogger.Log(_combinedLogSource, LogLevel.Error, "Error occured while removing shortcut from startup folder: " + lnkFileName + ". " + e.Message);
            }
		}

		private void deleteShortcutFromDesktop(String lnkFileName)
		{
			var fileToDelete = Path.Combine(ZenbeNex.CommonDesktopDir, lnkFileName);

			deleteFileIfExists(fileToDelete);
		}

		private void deleteShortcutFromStartMenu(String lnkFileName)
		{
			var startMenuDir = Path.Combine(ZenbeNex.CommonStartMenuDir, "Programs");

			var ozekiStartMenuDir = Path.Combine(startMenuDir, "Ozeki");

			if (Directory.Exists(ozekiStartMenuDir) == false)
				return;


			var fileToDelete = Path.Combine(ozekiStartMenuDir, lnkFileName);

			// When the shortcut sits directly under Ozeki, the emptied folder is pruned up to, but
			// not including, Programs.
			if (deleteFileIfExists(fileToDelete))
			{
				deleteDirRecursivelyIfEmpty(startMenuDir, ozekiStartMenuDir);
				return;
			}

			// If the shortcut is not directly in the 'Ozeki' directory, it is in one of the subdirectories, e.g. Ozeki/Tutorial/...

			var shortcutSubDirs = Directory.GetDirectories(ozekiStartMenuDir, "*", SearchOption.TopDirectoryOnly);
			if (shortcutSubDirs == null || shortcutSubDirs.Length == 0)
				return;

			foreach (var subDir in shortcutSubDirs)
			{
				fileToDelete = Path.Combine(subDir, lnkFileName);
				// Only the first subfolder holding the shortcut is handled.
				if (deleteFileIfExists(fileToDelete))
				{
					deleteDirRecursivelyIfEmpty(startMenuDir, subDir);
					return;
				}
			}
		}
		#endregion shortcut deletion methods


		#region file and directory deletion
		/// <summary>
		/// Delete dirToDelete directory only if it is under rootDir and there are no other subdirs left except for dirToToDelete. 
		/// Recursively go back to the root directory, rootDir, and delete each empty directory while walking upwards.
		/// </summary>
		/// <param name="rootDir">Do not step down this directory recursively.</param>
		/// <returns>True if the directory was removed. False if the directory was not removed for any reason.</returns>
		private bool deleteDirRecursivelyIfEmpty(string rootDir, string dirToDelete)
		{
			return deleteDirRecursivelyIfNoPatternMatch(rootDir, dirToDelete, "*");
		}

		/// <summary>
		/// Delete dirToDelete directory only if it is under rootDir and there are no other subdirs left except for dirToToDelete. 
		/// Recursively go back to the root directory, rootDir, and delete each empty directory while walking upwards.
		/// </summary>
		/// <param name="rootDir">Do not step down this directory recursively.</param>
		/// <returns>True if the directory was removed. False if the directory was not removed for any reason.</returns>
		private bool deleteDirRecursivelyIfNoPatternMatch(string rootDir, string dirToDelete, string pattern)
		{
			try
			{
				// Case-insensitive prefix test; dirToDelete must lie under rootDir or nothing is
				// deleted.
				if (dirToDelete.StartsWith(rootDir, StringComparison.InvariantCultureIgnoreCase) == false)
					return false; // we do not want to walk too high in the directory hierarchy then we delete too many things accidentally

				// rootDir itself is never deleted, even when empty.
				if (rootDir.TrimEnd(Path.DirectorySeparatorChar) == dirToDelete.TrimEnd(Path.DirectorySeparatorChar))
					return false;

				// With a pattern other than "*", a folder counts as empty when nothing matches, so
				// it may still hold other files that the recursive delete removes.
				var result = Directory.EnumerateFileSystemEntries(dirToDelete, pattern);
				if (result.Any())
					return false; // do not delete non-empty dir

				Directory.Delete(dirToDelete, true);

				// The directory is empty. Go back and attempt to remove the higher level directory (the parent of the directory that is empty now).

				var upperDir = ZenbeNex.GetParentDir(dirToDelete);

				// Parents are checked with "*", so a parent goes only when fully empty; the result
				// of this call is ignored.
				deleteDirRecursivelyIfNoPatternMatch(rootDir, upperDir, "*");
				return true;
			}
			catch (Exception e)
			{
				OzLogger.Log(_combinedLogSource, LogLevel.Error, "Error occured while removing directory: " + dirToDelete + ". " + e.Message);
				return false;
			}
		}

		private bool deleteFileIfExists(string path)
		{
			if (File.Exists(path) == false)
				return false;

			try
			{
				File.Delete(path);
				return true;
			}
			catch (Exception e)
			{
				OzLogger.Log(_combinedLogSource, LogLevel.Error, "Error occured while removing file: " + path + ". " + e.Message);
				return false;
			}
		}
		#endregion file and directory deletion methods


		#region uninstall
		private bool isInQueue(OzProductSoftware product)
		{
			return isInQueue(product.NamePlusVersion);
		}

		private bool isInQueue(string namePlusVersion)
		{
			var queuedItem = Select().Query().FirstOrDefault(x => x.NamePlusVersion == namePlusVersion);
			return queuedItem != null;
		}

		/// <summary>
		/// Queues the product an installed entry holds.
		/// </summary>
		public void AddToQueue(OzProductSoftwareInstalled installed)
		{
			AddToQueue(installed.Product);
		}

		/// <summary>
		/// Ignores products already queued or not installed; non-products raise the failure events.
		/// </summary>
		public void AddToQueue(OzProductSoftware product)
		{
			if (product.IsProduct == false)
			{
				var message = "Cannot be uninstalled because it is not a product: " + product.ToString() + " (" + product.StoreURL + ")";
				OzLogger.Log(_combinedLogSource, LogLevel.Warning, message);
				callOnSoftwareUninstallationFailed(product, message);
				return;
			}

			if (isInQueue(product))
			{
				OzLogger.Log(_combinedLogSource, LogLevel.Warning, "Already scheduled for uninstallation: " + product.ToString() + " (" + product.StoreURL + ")");
				return;
			}

			if (OzInstalledManager.Instance.IsInstalled(product) == false)
			{
				OzLogger.Log(_combinedLogSource, LogLevel.Warning, "Cannot uninstall because it is already uninstalled: " + product.ToString() + " (" + product.StoreURL + ")");
				return;
			}

			Add(product);
		}

		/// <summary>
		/// The uninstall runs synchronously before the base notification, so item-added listeners
		/// see the product after it has been removed.
		/// </summary>
		protected override void CallOnItemAdded(OzProductSoftware product)
		{
			OzLogger.Log(_combinedLogSource, LogLevel.Info, "Scheduled for uninstallation: " + product.ToString());
			uninstall(product);
			base.CallOnItemAdded(product);
		}

		/// <returns>True if it could proceed with the uninstallation, i.e. it continued to process a new product after processing this one.</returns>
		private bool uninstall(OzProductSoftware product)
		{
			// A static lock serialises uninstalls; the queue processing that follows runs outside
			// it.
			lock(sync)
			{
				if (OzInstalledManager.Instance.IsInstalled(product) == false)
				{
					OzLogger.Log(_combinedLogSource, LogLevel.Warning, "Product already uninstalled: " + product.ToString());
					Remove(product);
					callOnSoftwareUninstalled(product);
					// A product that is no longer installed still raises the uninstalled events
					// and is removed from the queue before the remaining items are processed.
					UninstallOthers();
					return true;
				}

				doUninstall(product);
			}

			UninstallOthers();
			return true;
		}

		/// <summary>
		/// Shared with the singleton getter.
		/// </summary>
		private static readonly object sync = new object();

		/// <summary>
		/// Handles at most one queued item per call; each uninstall calls this again itself, so the
		/// queue drains through recursion.
		/// </summary>
		public void UninstallOthers()
		{
			var queuedItems = Select().Query();
			foreach (var item in queuedItems)
			{
				var flag = uninstall(item);
				if (flag)
					break;
			}
		}

		private void doUninstall(OzProductSoftware product)
		{
			// The main service is stopped before files are removed and restarted afterwards only
			// if this call stopped it.
			var isServiceStopped = stopOzekiServiceIfRunning();

			deleteShortcutReference(product);
			deleteProductReferences(product);

			referencesBasedCleanup();

			if (isServiceStopped)
				startOzekiService();

			// Removed from the persistent queue only after cleanup, so an interrupted uninstall is
			// retried when Start runs.
			Remove(product);

			OzLogger.Log(_combinedLogSource, LogLevel.Info, "Product uninstalled: " + product.ToString());
			callOnSoftwareUninstalled(product);
			OzInstallManager.SendUninstallNotification(product);

			UninstallOthers();
		}
		#endregion uninstall

		#region events

		public event EventHandler<OzEventArgs<OzProductSoftware>> OnSoftwareUninstalled;

		public event EventHandler<OzEventArgs<OzProductSoftware>> OnProductUninstalled;

		private void callOnSoftwareUninstalled(OzProductSoftware productSoftware)
		{
			OnSoftwareUninstalled.Raise(this, new OzEventArgs<OzProductSoftware>(productSoftware));

			// The product events fire only for products, in addition to the software events.
			if (productSoftware.IsProduct == false)
				return;

			OnProductUninstalled.Raise(this, new OzEventArgs<OzProductSoftware>(productSoftware));
		}

		public event EventHandler<OzEventArgs<OzProductSoftware, string>> OnSoftwareUninstallationFailed;

		public event EventHandler<OzEventArgs<OzProductSoftware, string>> OnProductUninstallationFailed;

		private void callOnSoftwareUninstallationFailed(OzProductSoftware productSoftware, string errorMessage)
		{
			OnSoftwareUninstallationFailed.Raise(this, new OzEventArgs<OzProductSoftware, string>(productSoftware, errorMessage));

			if (productSoftware.IsProduct == false)
				return;

			OnProductUninstallationFailed.Raise(this, new OzEventArgs<OzProductSoftware, string>(productSoftware, errorMessage));
		}

		#endregion events

		#region singleton

		private static OzUninstallManager _instance = null;

		/// <summary>
		/// Double-checked lock so that only one instance is ever created.
		/// </summary>
		public static OzUninstallManager Instance
		{
			get
			{
				if (_instance == null)
				{
					lock (sync)
					{
						if (_instance == null)
							_instance = new OzUninstallManager();
					}
				}

				return _instance;
			}
		}

		#endregion singleton


		#region constructors
		private OzUninstallManager()
		{
			// The queue is persisted under these path parts, so queued uninstalls outlive the
			// process.
			string[] dirsStartWithComponents = { "AppData", "AppStore", "UninstallQueue", "UninstallQueueItem_" };
			MakePersistent(dirsStartWithComponents);

			setupLogging();
		}
		#endregion constructors

		/// <summary>
		/// Resumes any uninstalls left in the persisted queue.
		/// </summary>
		public void Start()
		{
			UninstallOthers();
		}

		#region logging
		private OzLogSource[] _combinedLogSource;

		private void setupLogging()
		{
			M.LogSource = OzLogSource.Create("Uninstall manager");
			OzSystemLogger.ExcludeFromSyslog(M.LogSource);
			OzLogConsumerMemCache.Create(M.LogSource);

			// Each message is written to both this source and the feature installer's source.
			_combinedLogSource = new OzLogSource[] { M.LogSource, OzFeatureInstaller.Instance.LogSource };
		}
		#endregion logging
	}
}
