/*
 * Runs file and folder operations for a browser-based file manager app and registers the app's
 * pages, menus and HTTP filters. Each public file operation first validates its paths on the
 * calling thread and returns an error message right away. The actual disk work is then queued on
 * OzFeatureBackground, so a true result only means the job was queued. Failures inside a job are
 * only logged. StartApp creates the per-user recents dictionary and StopApp disposes and clears
 * it. The device tree in FileManagerRoot is built on the first open after start and disposed on
 * stop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Ozeki.GraphicalPageContent;
using Ozeki.Ext.Charts;
using System.Web;
using Ozeki.Html5;
using Ozeki.UI.SiteMap;

namespace Ozeki
{
    /// <summary>
    /// OzAppFileManager
    /// </summary>
    [DataContract(Name = "OzAppFileManager", Namespace = "Ozeki")]
    public class OzAppFileManager : OzApp
    {
        /// <summary>
        /// Icon in desktop
        /// </summary>
        public const string Desktop_Icon = "Folder_top_menu.svg";

        /// <summary>
        /// OzAppFileManager property
        /// </summary>
        public override string AppName { get { return "File Manager"; } }

        /// <summary>
        /// OzAppFileManager property
        /// </summary>
        public override string BrandName { get { return string.Empty; } }

        /// <summary>
        /// OzAppFileManager property
        /// </summary>
        public override string Slogen { get { return "Manage your files and folders"; } }

        /// <summary>
        /// OzAppFileManager property
        /// </summary>
        public override string Icon { get { return Desktop_Icon; } }

        /// <summary>
        /// Singleton
        /// </summary>
        private static OzAppFileManager _instance;

        /// <summary>
        /// Singleton lock
        /// </summary>
        private static readonly object _sync = new object();

        /// <summary>
        /// Singleton
        /// </summary>
        public static OzAppFileManager Instance
        {
            // Double-checked locking: the first null test avoids taking the lock on every read,
            // and the second test inside the lock stops two racing threads from both constructing
            // an instance.
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        // A thread that waited on the lock finds the instance already set by the
                        // thread that held it, and so creates no second one.
                        if (_instance == null)
                        {
                            _instance = new OzAppFileManager();
                        }
                    }
                }
                return _instance;
            }
        }

        #region private consts

        /// <summary>
        /// Home app page
        /// </summary>
        private const string PageName_Home = "Home";

        /// <summary>
        /// Settings app page
        /// </summary>
        private const string PageName_Settings = "Settings";

        /// <summary>
        /// About app page
        /// </summary>
        private const string PageName_About = "About";

        #endregion

        #region private fields

        /// <summary>
        /// Recent files managers by user
        /// </summary>
        private Dictionary<string, OzFM_Recents> _recentManagers;

        /// <summary>
        /// root of filemanager
        /// </summary>
        public OzFM_Device FileManagerRoot;

        #endregion

        /// <summary>
        /// Private, so outside code can only reach the object through Instance or through the
        /// base-class load/create path.
        /// </summary>
        private OzAppFileManager()
        {
        }

        protected sealed override void PerformInitLoadedOrCreated2(OzCreateAction createAction)
        {
            // Whichever object the base class initializes after loading or creating it becomes the
            // instance, replacing one the Instance getter may have built earlier.
            _instance = this;
        }

        #region public methods

        /// <summary>
        /// delete file
        /// </summary>
        /// <param name="path">file path</param>
        /// <param name="errorMessage">creates error message</param>
        /// <returns>true if success</returns>
        public bool DeleteFile(string path, out string errorMessage)
        {
            errorMessage = string.Empty;

            // The path must be non-empty and name an existing file or directory. On failure,
            // CheckFileExists has already filled errorMessage and logged the attempt as a Delete.
            if (!CheckFileExists(path, OzFM_FileAction.Delete, out errorMessage))
            {
                return false;
            }

            // The deletion runs later on the background queue, so the caller gets true before
            // anything is removed from disk.
            OzFeatureBackground.Instance.Run(nameof(OzAppFileManager) + "/" + nameof(DeleteFile),
                                                OzJobClass.CPU_Sync, () =>
            {
                try
                {
                    // The type is checked again inside the job, because the item may have changed
                    // between validation and execution. If it is gone by then, neither branch runs
                    // and nothing is logged.
                    if (File.Exists(path))
                    {
                        ZenbeNex.DeleteFile(path);
                    }
                    else if (Directory.Exists(path))
                    {
                        ZenbeNex.DeleteDirIfE(path);
                    }
                }
                catch (Exception e)
                {
                    // Exceptions are swallowed here because the caller has already been told the
                    // call succeeded.
                    OzLogger.Log(LogSource, LogLevel.Debug, e.Message);
                }
            });
            // True means validation passed and the job was queued, not that the delete finished.
            return true;
        }

        /// <summary>
        /// file rename
        /// </summary>
        /// <param name="path">file path</param>
        /// <param name="newName">new name</param>
        /// <param name="errorMessage">creates error message</param>
        /// <returns>true if success</returns>
        public bool RenameFile(string path, string newName, out string errorMessage)
        {
            errorMessage = string.Empty;

            if (!CheckFileExists(path, OzFM_FileAction.Rename, out errorMessage))
            {
                return false;
            }

            // An empty name is rejected before the validator runs, and it gets its own clearer
            // message.
            if (string.IsNullOrEmpty(newName))
            {
                errorMessage = "File name cannot be empty!";
                return false;
            }

            if (!OzValidator_FileName.IsValidFileName(newName))
            {
                errorMessage = OzValidator_FileName.LongDescriptionMessage;
                return false;
            }

            // The new name keeps the old file's directory and extension. For example, renaming
            // "C:\docs\report.txt" to "final" gives "C:\docs\final.txt", while passing "final.txt"
            // would give "final.txt.txt". A folder with no dot has an empty extension, so its name
            // is used as given.
            string dir = Path.GetDirectoryName(path);
            string extension = Path.GetExtension(path);
            string newPath = Path.Combine(dir, newName + extension);

            // The rename refuses to overwrite anything at the target, whether it is a file or a
            // folder.
            if (Directory.Exists(newPath) || File.Exists(newPath))
            {
                errorMessage = "A file named " + newName + " already exists.";
                return false;
            }

            if (path == newPath)
            {
                return true;
            }

            // As with delete, the move is queued and only logged on failure. Files and folders are
            // moved with different ZenbeNex calls, which are chosen at run time.
            OzFeatureBackground.Instance.Run(nameof(OzAppFileManager) + "/" + nameof(RenameFile),
                                                OzJobClass.CPU_Sync, () =>
            {
                try
                {
                    if (File.Exists(path))
                    {
                        ZenbeNex.MoveFile(path, newPath);
                    }
                    else if (Directory.Exists(path))
                    {
                        ZenbeNex.MoveDirectory(path, newPath);
                    }
                }
                catch (Exception e)
                {
                    OzLogger.Log(LogSource, LogLevel.Debug, e.Message);
                }
            });
            return true;
        }

        /// <summary>
        /// new directory in the path
        /// </summary>
        /// <param name="path">directory path</param>
        /// <param name="folderName">new folder name</param>
        /// <param name="errorMessage">creates error message</param>
        /// <returns>true if success</returns>
        public bool CreateNewDirectory(string path, string folderName, out string errorMessage)
        {
            errorMessage = string.Empty;

            // The parent must already exist as a directory. A path that names a file is rejected
            // the same way as a missing one.
            if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
            {
                errorMessage = "Cannot create new directory!";
                OzLogger.Log(LogSource, LogLevel.Debug, "Creating new directory failed, directory not exists: " + path);
                return false;
            }

            // The free folder name is chosen now, on the calling thread, so a folder created
            // between this check and the background job could still collide.
            string folderPath = GetNewFolderPath(path, folderName);

            // Creation is queued. Any error, such as a name the file system refuses, is only
            // logged after this method has returned true.
            OzFeatureBackground.Instance.Run(nameof(OzAppFileManager) + "/" + nameof(CreateNewDirectory),
                                                OzJobClass.CPU_Sync, () =>
            {
                try
                {
                    ZenbeNex.CreateDir(folderPath);
                }
                catch (Exception e)
                {
                    OzLogger.Log(LogSource, LogLevel.Debug, e.Message);
                }
            });
            return true;
        }

        /// <summary>
        /// check if folder exists and append counter to folder name
        /// </summary>
        /// <param name="path">folder path</param>
        /// <param name="folderName">folder name</param>
        /// <returns>new folder path</returns>
        private string GetNewFolderPath(string path, string folderName)
        {
            // The counter starts at 1 and is pre-incremented, so the first suffix tried is 2. For
            // example, if "New folder" exists the result is "New folder (2)", and if that also
            // exists it becomes "New folder (3)". If the plain name is free, it is returned
            // unchanged.
            long i = 1;
            string folderNameb = folderName;

            while (Directory.Exists(Path.Combine(path, folderName)))
            {
                // Each suffix is built from the original name held in folderNameb, so suffixes
                // never pile up as "(2) (3)".
                folderName = folderNameb + " (" + (++i).ToString() + ")";
            }

            return Path.Combine(path, folderName);
        }

        /// <summary>
        /// Copy file from one directory to another
        /// </summary>
        /// <param name="fromPath">file path</param>
        /// <param name="toPath">target path</param>
        /// <param name="errorMessage">creates error message</param>
        /// <param name="deleteAfterCopy">if true file will be deleted after copy</param>
        /// <returns>true if success</returns>
        public bool CopyFile(string fromPath, string toPath, out string errorMessage, bool deleteAfterCopy = false)
        {
            errorMessage = string.Empty;
            // Cut and Copy differ only in the action name used for logging and in whether the
            // source is deleted after the copy.
            OzFM_FileAction action = deleteAfterCopy ? OzFM_FileAction.Cut : OzFM_FileAction.Copy;

            if (!CheckFileExists(fromPath, action, out errorMessage))
            {
                return false;
            }

            string fileName = Path.GetFileName(fromPath);

            // A destination that is an existing file is replaced by its parent directory, so
            // dropping onto a file copies into that file's folder.
            if (File.Exists(toPath))
            {
                toPath = Path.GetDirectoryName(toPath);
            }

            // The destination is always the source's own name inside the target folder. The check
            // below refuses a folder copy into its own subtree. For example, fromPath "C:\a" with
            // toPath "C:\a\b" gives dest "C:\a\b\a", which starts with "C:\a\" and is rejected.
            // Adding the separator stops a sibling such as "C:\ab" from matching, and the equality
            // test lets a copy onto the folder itself fall through to the no-op in the job.
            string dest = Path.Combine(toPath, fileName);

            //skipping recursion
            if (Directory.Exists(fromPath) // check both copy and move of folders
                && !dest.Equals(fromPath) && // check also autoselect movement
                dest.StartsWith(fromPath + Path.DirectorySeparatorChar))
            {
                errorMessage = "Cannot copy " + fileName + ", the destination folder is a subfolder of the source folder.";
                return false;
            }

            // Copying a large tree runs on the background queue. The returned true does not wait
            // for it.
            OzFeatureBackground.Instance.Run(nameof(OzAppFileManager) + "/" + nameof(CopyFile),
                                                OzJobClass.CPU_Sync, () =>
            {
                try
                {
                    if (Directory.Exists(fromPath)) // recursively moving or copying files with folders
                    {
                        // Copying a folder into its own parent would make the source and
                        // destination the same path. The job does nothing then, and the source is
                        // not deleted either.
                        if (fromPath == dest) // if files are moved into same folders then we skiping to avoid infinitive recursion
                        {
                            return;
                        }

                        // The whole tree is copied first, and the originals are removed only after
                        // the copy call returns without throwing.
                        ZenbeNex.DirectoryCopy(fromPath, dest, true);
                        if (deleteAfterCopy) // if moving files with folders (and not copying) we delete originals
                        {
                            ZenbeNex.DeleteDirIfE(fromPath);
                        }
                    }
                    else if (File.Exists(fromPath))
                    {
                        // Files are compared with and copied to dest, the file path inside the
                        // target folder.
                        if (fromPath == dest)
                        {
                            // The same rule applies to a single file: copying it onto itself is
                            // skipped, so a cut onto the same place does not delete the only copy.
                            return;
                        }

                        // The third argument is passed as true. If deleteAfterCopy is set, the
                        // source is deleted only after this copy has not thrown.
                        ZenbeNex.Copy(fromPath, dest, true);
                        if (deleteAfterCopy)
                        {
                            ZenbeNex.DeleteFile(fromPath);
                        }
                    }
                }
                catch (Exception e)
                {
                    OzLogger.Log(LogSource, LogLevel.Debug, e.Message);
                }
            });
            // True is returned even when the job later skips the copy because source and
            // destination are the same.
            return true;
        }
        
        /// <summary>
        /// Copy file from byte to file
        /// </summary>
        /// <param name="fromBytes">byte must be copied</param>
        /// <param name="toPath">path or target file</param>
        /// <param name="fileName">output file name</param>
        /// <param name="errorMessage">creates error message</param>
        /// <returns>true if success</returns>
        public bool CopyByteToFile(byte[] fromBytes, string toPath, string fileName, out string errorMessage)
        {
            errorMessage = string.Empty;

            // The folder is not checked for existence and the bytes are not validated. Bad input
            // only shows up as a logged exception inside the job.
            if (File.Exists(toPath)) //Path should be folder not file
            {
                toPath = Path.GetDirectoryName(toPath);
            }

            // If fileName is a rooted path, Path.Combine returns fileName alone, so toPath is
            // ignored.
            string dest = Path.Combine(toPath, fileName);

            OzFeatureBackground.Instance.Run(nameof(OzAppFileManager) + "/" + nameof(CopyByteToFile),
                                                OzJobClass.CPU_Sync, () =>
            {
                try
                {
                    // File.WriteAllBytes creates the file or overwrites an existing one with the
                    // same name. No prompt or check for an existing file comes before it.
                    File.WriteAllBytes(dest, fromBytes);
                }
                catch (Exception e)
                {
                    OzLogger.Log(LogSource, LogLevel.Debug, e.Message);
                }
            });
            // True means the write was queued. A null byte array or a missing folder fails later,
            // inside the job.
            return true;
        }

        /// <summary>
        /// Move file from one directory to another
        /// </summary>
        /// <param name="fromPath">file path</param>
        /// <param name="toDir">target path</param>
        /// <param name="errorMessage">creates error message</param>
        /// <returns>true if success</returns>
        public bool MoveFile(string fromPath, string toDir, out string errorMessage)
        {
            errorMessage = string.Empty;

            if (!CheckFileExists(fromPath, OzFM_FileAction.Move, out errorMessage))
            {
                return false;
            }

            // Unlike CopyFile, toDir must already be a directory. A file path here is rejected,
            // not replaced by its parent.
            if (!Directory.Exists(toDir))
            {
                errorMessage = "Cannot move file, target is not an existing directory.";
                return false;
            }

            string fileName = Path.GetFileName(fromPath);
            // The moved item keeps its name. For example, moving "C:\a\x.txt" to "C:\b" targets
            // "C:\b\x.txt".
            string destinationFile = Path.Combine(toDir, fileName);

            // This subtree test is the same as the one in CopyFile. Moving "C:\a" into "C:\a\b"
            // gives "C:\a\b\a" and is refused.
            if (Directory.Exists(fromPath) // check only folders
                && (destinationFile.StartsWith(fromPath + Path.DirectorySeparatorChar) && destinationFile != fromPath)) // skipping recursion
            {
                errorMessage = "Cannot move " + fileName + ", the destination folder is a subfolder of the source folder.";
                return false;
            }

            // Moving an item onto itself is not caught here, and any exception the move throws in
            // that case is only logged.
            OzFeatureBackground.Instance.Run(nameof(OzAppFileManager) + "/" + nameof(MoveFile),
                                                OzJobClass.CPU_Sync, () =>
            {
                try
                {
                    // Folders and files go through separate ZenbeNex move calls, chosen by what
                    // exists when the job runs.
                    if (Directory.Exists(fromPath))
                    {
                        ZenbeNex.MoveDirectory(fromPath, destinationFile);
                    }
                    else if (File.Exists(fromPath))
                    {
                        ZenbeNex.MoveFile(fromPath, destinationFile);
                    }
                }
                catch (Exception e)
                {
                    OzLogger.Log(LogSource, LogLevel.Debug, e.Message);
                }
            });
            return true;
        }

        /// <summary>
        /// Check if file exists
        /// </summary>
        /// <param name="path">file path</param>
        /// <param name="errorMessage">creates error message</param>
        /// <returns>true if file exists on given path</returns>
        private bool CheckFileExists (string path, OzFM_FileAction fileAction, out string errorMessage)
        {
            errorMessage = string.Empty;

            // Null and empty paths are rejected first, so the File and Directory calls below never
            // see them.
            if (string.IsNullOrEmpty(path))
            {
                errorMessage = "Path is empty!";
                // The action's display name from OzA_NiceTypeName makes the log line show which
                // operation failed.
                OzLogger.Log(LogSource, LogLevel.Debug, OzA_NiceTypeName.Get(fileAction) +
                    " failed, path is empty!");
                return false;
            }

            // Either a file or a directory satisfies the check, so every caller must handle both
            // kinds itself.
            if (!File.Exists(path) && !Directory.Exists(path))
            {
                errorMessage = "File or directory not exists!";
                OzLogger.Log(LogSource, LogLevel.Debug, OzA_NiceTypeName.Get(fileAction) +
                    " failed, file not exists on path: " + path);
                return false;
            }

            return true;
        }

        #endregion

        /// <summary>
        /// Create app pages
        /// </summary>
        public override void CreatePages()
        {
            // The root node must be created first, because createAppPages adds its children to the
            // AppSitemap set there.
            createRootNode();
            createAppPages();
        }
       
        /// <summary>
        /// Create root node page
        /// </summary>
        private void createRootNode()
        {
            // The app's root is hidden in the site map, and only its children appear as visible
            // menu entries.
            AppSitemap = OzSiteMap.Instance.AddChild(AppName, OzVisibility.Hidden);
            AppSitemap.Prefix = AppName;
            // Only members of the administrators group are added as allowed users of the app's
            // pages.
            AppSitemap.AllowedUserGroups.Add(OzUserGroupManager.Instance.GroupAdministrators);

            // The title bar is wrapped in a session container with this app as its init parameter.
            var titlebar = new OzGPC_SessionContainer<OzGPC_TitleBarWithX>();
            titlebar.InitParam = new object[] { this };
            AppSitemap.SetTitle(titlebar);
            // CreateMenu is called on the base class here, and its result becomes the app menu.
            AppSitemap.SetMenu(new OzGPC_AppMenu(CreateMenu()));
        }
        
        /// <summary>
        /// Create app GUI pages
        /// </summary>
        private void createAppPages()
        {
            // Home
            AppSitemap.AddChild("File", OzVisibility.Visible)
                .AddChildType(PageName_Home, 
                typeof(Page_FileManager_Home), OzVisibility.Visible, "Home.svg");

            // Settings
            AppSitemap.AddChild("Edit", OzVisibility.Visible)
                .AddChildType(PageName_Settings,
                typeof(Page_FileExtensionManager_Settings), OzVisibility.Visible, "OzGPC_SmartWelcome_Cog.svg");

            // About
            AppSitemap.AddChild("Help", OzVisibility.Visible)
                .AddChildTypeWithInitParam(PageName_About,
                typeof(Page_About), new[] { OzAppLabeling_FileManager.Instance },
                OzVisibility.Visible, "OzekiLogo_top_menu.svg");
        }

        /// <summary>
        /// get user's 'recents' tab manager
        /// </summary>
        /// <param name="userID">user id</param>
        /// <returns>'recents' manager</returns>
        public OzFM_Recents FindOrCreateRecents(string userID)
        {
           // The dictionary exists only between StartApp and StopApp. Outside that window callers
           // get null and must fall back to another path.
           if (_recentManagers == null)
           {
              return null;
           }

            // Locking the dictionary makes the look-up and insert atomic, so two requests for the
            // same user cannot add it twice.
            lock (_recentManagers)
            {
               if (_recentManagers.ContainsKey(userID))
               {
                  return _recentManagers[userID];
               }

               // A user seen for the first time gets a new recents manager, which stays cached
               // until StopApp disposes it.
               OzFM_Recents newRecents = new OzFM_Recents(userID);
               _recentManagers.Add(userID, newRecents);

               return newRecents;
            }
        }


        /// <summary>
        /// OnStart
        /// </summary>
        protected override void StartApp()
        {
            // A fresh dictionary on each start means recents from an earlier run are not reused,
            // because StopApp disposed and cleared them.
            _recentManagers = new Dictionary<string, OzFM_Recents>();

            // The download and upload request filters are added on the GUI web server here and
            // removed again in StopApp.
            OzWebserverGui.Instance.AddFilter(OzHttpRequestFilterStatic_FileDownload.Instance);
            OzWebserverGui.Instance.AddFilter(OzHttpRequestFilterStatic_FileManagerUpload.Instance);
            // Items from OzRecentFiles_Manager are registered for cleanup with a 30-day age
            // setting.
            OzCleanupManager.Instance.RegisterItemManager(OzRecentFiles_Manager.Instance, new OzConf_Cleanup(TimeSpan.FromDays(30)));
        }

        /// <summary>
        /// Load FileManagerRoot
        /// </summary>
        protected override void FirstOpenAfterStart()
        {
            // The device tree is built only once per start. StopApp sets it back to null, so the
            // next start rebuilds it.
            if (FileManagerRoot != null)
                return;

            OzLogger.Log(OzFeatureDesktop.Instance.LogSource, LogLevel.Info, "Filemanager firstopen started");
            InitFMRoot();
            OzLogger.Log(OzFeatureDesktop.Instance.LogSource, LogLevel.Info, "Filemanager firstopen completed");
        }

        /// <summary>
        /// init FileManagerRoot
        /// </summary>
        public void InitFMRoot()
        {
            OzLogger.Log(OzFeatureDesktop.Instance.LogSource, LogLevel.Info, "Filemanager InitFMRoot started");
            // A new device object replaces any existing one, and the old one is not disposed here.
            FileManagerRoot = new OzFM_Device();

            // Without the description helper, HardwareCategory keeps its default value, which
            // decides the display name below.
            if (OzDeviceDescriptionHelper.Instance != null)
            {
                FileManagerRoot.HardwareCategory = OzDeviceDescriptionHelper.Instance.GetDeviceType();
            }

            // Desktop and server PCs are labelled "My computer", and every other hardware category
            // "My device".
            FileManagerRoot.Name = FileManagerRoot.HardwareCategory == OzHardwareCategory.DesktopPC
                                   || FileManagerRoot.HardwareCategory == OzHardwareCategory.ServerPC
                                   || FileManagerRoot.HardwareCategory == OzHardwareCategory.DesktopPC ? "My computer" : "My device";

            // The refresh runs synchronously, so both the first open and this method wait until
            // the tree has been refreshed.
            FileManagerRoot.FM_Refresh();
            OzLogger.Log(OzFeatureDesktop.Instance.LogSource, LogLevel.Info, "Filemanager InitFMRoot completed");
        }

        /// <summary>
        /// OnStop
        /// </summary>
        protected override void StopApp()
        {
            // Both filters added in StartApp are removed here.
            OzWebserverGui.Instance.RemoveFilter(OzHttpRequestFilterStatic_FileDownload.Instance);
            OzWebserverGui.Instance.RemoveFilter(OzHttpRequestFilterStatic_FileManagerUpload.Instance);

            // Each cached recents manager is disposed before the dictionary is dropped.
            // FindOrCreateRecents returns null from this point on.
            if (_recentManagers != null)
            {
                foreach (var item in _recentManagers.Values)
                {
                    item.Dispose();
                }

                _recentManagers.Clear();
                _recentManagers = null;
            }

            // The root may never have been built if the app was not opened since starting, so its
            // absence is not an error.
            if (FileManagerRoot == null)
                return;

            FileManagerRoot.Dispose();
            FileManagerRoot = null;
        }
    }
}
