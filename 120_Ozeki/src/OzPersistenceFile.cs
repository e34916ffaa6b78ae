/*
 * Keeps managed items of type T in a dictionary keyed by ID and mirrors each one to its own file,
 * serialized with the config's zip and encryptor settings. DoMakePersistent resolves the config
 * and data directory. Load then lists the prefixed files, deletes expired ones and deserializes
 * the rest into memory, or asks the manager for default entries when nothing loads. Adds, updates
 * and removals change the dictionary first and then write or delete the file, on the calling
 * thread or, when AllowDelayedWrite is set, on the background disk thread. _itemsByID guards the
 * in-memory map and _fileAccessLock serializes file writes, deletions and the bulk load.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;

namespace Ozeki
{
    /// <summary>
    /// Persistence stays inactive until Config is set. Before that, saves report success without
    /// writing and removals skip the disk, so the store works purely in memory.
    /// </summary>
    public class OzPersistenceFile<T> : OzPersistence<T> where T : OzManagedItem, new()
    {
        /// <summary>
        /// Held while writing, deleting or bulk-loading files, so a save cannot interleave with a
        /// delete or with LoadFiles.
        /// </summary>
        private object _fileAccessLock;
        /// <summary>
        /// In-memory copy of every item, keyed by ID, and also the monitor for all map access. It
        /// is recreated by Init.
        /// </summary>
        private Dictionary<string, T> _itemsByID;

        #region Properties

        /// <summary>
        /// Position within a fresh snapshot of the dictionary values, or -1 when absent; the order
        /// is whatever the dictionary enumerates.
        /// </summary>
        public override int IndexOf(T item)
        {
            return Items().IndexOf(item);
        }

        public override int Length
        {
            get
            {
                lock (_itemsByID)
                {
                    return _itemsByID.Count;
                }
            }
        }

        #endregion

        #region TryGet

        public override bool ContainsKey(string id)
        {
            // Dictionary keys cannot be null, so a null ID is answered here instead of throwing.
            if (id == null)
                return false;

            lock (_itemsByID)
            {
                return _itemsByID.ContainsKey(id);
            }
        }

        public override bool TryGetValue(string key, out T item)
        {
            // Null or empty keys go to the base implementation. Every other key is looked up only
            // in memory, never on disk.
            if (!string.IsNullOrEmpty(key))
            {
                lock (_itemsByID)
                {
                    return _itemsByID.TryGetValue(key, out item);
                }
            }

            return base.TryGetValue(key, out item);
        }

        #endregion

        #region Add

        public override bool TryAdd(string id, T item, out string errorMessage)
        {
            // The item lands in memory before the save, so it stays there even if Insert reports
            // an error. An existing entry with the same ID is overwritten, not rejected.
            AddToMemory(id, item);
            return Insert(item, out errorMessage);
        }

        /// <summary>
        /// Upsert under the map lock: replaces the value for an existing ID, otherwise adds a new
        /// entry.
        /// </summary>
        protected virtual void AddToMemory(string id, T item)
        {
            lock (_itemsByID) {
                if (_itemsByID.ContainsKey (id)) {
                    _itemsByID [id] = item;
                    return;
                }

                _itemsByID.Add (id, item);
            }
        }

        #endregion

        #region Remove

        public override void TryRemove(T item)
        {
            // Tries the item's current ID first. If that key is absent, for example because ID
            // changed after the item was added, it falls back to a reference scan. A null result
            // from the scan makes TryRemoveByID do nothing.
            var key = item.ID;

            if (!ContainsKey(key))
                key = FindKeyByReference(item);

            TryRemoveByID(key);
        }

        public void TryRemoveByID(string key)
        {
            if (string.IsNullOrEmpty(key))
                return;

            // Memory is cleared first, and the file deletion is started whether or not the key was
            // in memory.
            RemoveFromMemory(key);
            RemoveFromDisk(key);
        }

        protected virtual void RemoveFromDisk(string key)
        {
            if (!IsPersistent())
                return;

            // The path is derived from the key string rather than from an item, so it still
            // reaches the old file after an item's ID has been changed.
            var path = OzPersistence.GetPath(key, Config);

            if (path == null)
                return;

            // Deletion starts on a thread-pool task that is not awaited, so the file may still
            // exist when this method returns.
            Task.Run(() => deleteFile(path));
        }

        protected virtual string FindKeyByReference(T item)
        {
            // Compares references, not IDs, so only the exact stored instance matches.
            lock (_itemsByID)
            {
                foreach (var pair in _itemsByID)
                {
                    if (pair.Value == item)
                        return pair.Key;
                }
            }

            return null;
        }

        protected virtual bool RemoveFromMemory(string key)
        {
            lock (_itemsByID)
            {
                if (!_itemsByID.ContainsKey(key))
                    return false;

                _itemsByID.Remove(key);
            }

            return true;
        }

        private void deleteFile(string path)
        {
            if (Config == null)
                return;

			// The cast expects Config to be an OzPersistenceFileConfig, which initUsingConfig
			// ensures. Without delayed write the delete runs on the thread-pool task that called
			// this; with it, the delete is queued on the background disk thread.
			if (!((OzPersistenceFileConfig)Config).AllowDelayedWrite)
            {
                deleteFileNow(path);
                return;
            }

            OzFeatureBackground.Instance.BackgroundThreadDisk.RunJobSync("OzPersistenceFile/SaveSynced", () => deleteFileNow(path));
        }

        private void deleteFileNow(string path)
        {
            // The file lock keeps a delete from overlapping a write in saveToPath or a bulk
            // LoadFiles.
            lock (_fileAccessLock)
            {
                if (string.IsNullOrEmpty(path))
                    return;

                ZenbeNex.DeleteFile(path);
            }
        }

        #endregion

        #region Load

        /// <summary>
        /// Every path ends with exactly one CallOnLoadCompleted, including a non-persistent store
        /// and a load that throws.
        /// </summary>
        protected virtual void Load()
        {
            if (!IsPersistent())
            {
                OzLogger.Log(Manager.LogSource, LogLevel.Error, "Cannot load items. Call MakePersistent first.");
                CallOnLoadCompleted();
                return;
            }

            // Get all files
            var files = ZenbeNex.ListFileInfos(Config.DirectoryName, Config.Prefix + "*");

            // Remove outdatd
            removeExpiredItems(files);

            // Load files from disk
            try
            {
                // Default entries are created both when no matching files exist and when none of
                // the existing files could be loaded.
                if (files.Count == 0)
                    CreateDefaultEntries();
                else
                if (!LoadFiles(files))
                    CreateDefaultEntries();
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed. Items loaded before the failure stay in
                // memory.
                OzLogger.Log(Manager.LogSource, LogLevel.Error, "Cannot load items." + ex.Message);
            }

            CallOnLoadCompleted();
        }

        /// <summary>
        /// Deletes the files that are older then Config.ExpireDays.
        /// </summary>
        /// <param name="files">List of files. The expired files will be removed from the list too</param>
        private void removeExpiredItems(List<FileInfo> files)
        {
            // ExpireDays below 1 turns expiry off.
            if (Config.ExpireDays < 1)
                return;

            // Iterates over a copy, because the loop removes entries from the caller's list.
            var list = files.ToList();

            var expireDate = DateTime.UtcNow.AddDays(-1 * Config.ExpireDays);

            foreach (var fi in list)
            {
                // A file survives only if it was last accessed after the cutoff. With ExpireDays
                // 30, a file last accessed 31 days ago is older than UtcNow minus 30 days, so it
                // is dropped from files and deleted.
                if (fi.LastAccessTimeUtc > expireDate)
                    continue;

                files.Remove(fi);

                try
                {
                    OzLogger.Log(Manager.LogSource, LogLevel.Info, "Deleting expired item '" + fi.FullName + "'.");
                    // A failed delete is only logged. The file has already left the list, so it is
                    // not loaded in this pass either.
                    File.Delete(fi.FullName);
                }
                catch (Exception ex)
                {
                    OzLogger.Log(Manager.LogSource, LogLevel.Error, "Cannot delete expird item '" + fi.FullName + "'. " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Takes seed items from the manager, attaches each to the manager and stores it through
        /// TryAdd, which also saves it. Null entries are skipped. Only items whose save succeeded
        /// are reported through CallOnItemsLoaded.
        /// </summary>
        protected void CreateDefaultEntries()
        {
            if (Manager == null)
                return;

            var list = Manager.CreateDefaultEntries();

            if (list == null || list.Count == 0)
                return;

            var loaded = new List<T>(list.Count);

            foreach (var item in list)
            {
                if (item == null)
                    continue;

                item.M.SetItemManager(Manager);
                string error;

                if (TryAdd(item.ID, item, out error))
                    loaded.Add(item);
            }

            Manager.CallOnItemsLoaded(loaded);
        }

        /// <summary>
        /// Loads all files while holding the file lock and stops early with false once
        /// CyneTra.IsStopping is true. It returns true and notifies the manager with the batch only
        /// when at least one item loaded.
        /// </summary>
        protected virtual bool LoadFiles(List<FileInfo> files)
        {
            var count = files.Count;
            var loaded = new List<T>(files.Count);

            lock (_fileAccessLock)
            {
                for (var i = 0; i < count; i++)
                {
                    if (CyneTra.IsStopping)
                        return false;

                    loadFile(loaded, files[i].FullName);
                }
            }

            if (loaded.Count > 0)
            {
                Manager.CallOnItemsLoaded(loaded);
                return true;
            }

            return false;
        }

        /// <summary>
        /// For types implementing IOzSingleInstance, the first loaded object is registered as the
        /// instance. If one is already registered, that existing object is returned and the freshly
        /// deserialized copy is dropped. Other types pass through unchanged.
        /// </summary>
        private T updateInstancePointer(T item)
        {
            if (typeof(IOzSingleInstance).IsAssignableFrom(item.GetType()) == false)
                return item;

            if (OzSingleInstance.InstanceExists(item) == false)
            {
                OzSingleInstance.SetInstance(item);
                return item;
            }

            return (OzSingleInstance.FindInstance(item) as T);
        }

        /// <summary>
        /// Deserializes one file, moves it to the path its item now maps to, resolves the
        /// single-instance object, then records the result in both the batch list and the
        /// dictionary. Any failure is logged and only this file is skipped.
        /// </summary>
        private void loadFile(List<T> items, string fileName)
        {
            try
            {
                string error;
                var item = Load(fileName, out error);

                if (item == null)
                {
                    OzLogger.Log(new[] { OzFramework.LogSource, Manager.LogSource }, LogLevel.Error, "Cannot load item " + fileName + ". " + error + ".");
                    return;
                }

                // Runs before updateInstancePointer, so the file is relocated using the
                // deserialized copy's ID.
                fixFilePath(item, fileName);

                item = updateInstancePointer(item);

                lock (items)
                {
                    items.Add(item);
                }

                item.M.SetItemManager(Manager);
                // Keyed by the ID read from the file, overwriting any item already in memory under
                // that ID.
                AddToMemory(item.ID, item);
            }
            catch (Exception ex)
            {
                OzLogger.Log(Manager.LogSource, LogLevel.Error, "Cannot load item." + ex.Message);
            }
        }

        /// <summary>
        /// When the item's computed path differs from where the file was found, compared
        /// case-insensitively, any file at the target path is deleted and the found file is moved
        /// there.
        /// </summary>
        private void fixFilePath(T item, string currentPath)
        {
            // If directory structure changed, update persisted files
            var path = getPath(item);

            if (currentPath.ToLowerInvariant() == path.ToLowerInvariant())
                return;

			ZenbeNex.DeleteFile (path);
            ZenbeNex.MoveFile(currentPath, path);
        }

        /// <summary>
        /// Deserializes with the configured zip flag and encryptor. On an exception it returns null
        /// and puts the message in error, which loadFile then logs.
        /// </summary>
        private T Load(string path, out string error)
        {
            error = "";

            try
            {
				return OzSerialize.Load (path, Config.Zip, Config.Encryptor, out error) as T;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                OzLoggerAdvanced.LogException(Manager.LogSource, ex, "An error occured ");
                return default;
            }
        }

        #endregion

        #region IPerstenceBuilder

        /// <summary>
        /// A store counts as persistent as soon as any Config is set.
        /// </summary>
        public virtual bool IsPersistent()
        {
            return Config != null;
        }

        /// <summary>
        /// An item is saved only if its runtime type itself carries DataContractAttribute. With
        /// inherit false, an attribute declared only on a base class does not count.
        /// </summary>
        protected bool IsPersistent(T item)
        {
            if (!IsPersistent())
                return false;

            var attributes = item.GetType().GetCustomAttributes(typeof(DataContractAttribute), false) as DataContractAttribute[];
            return attributes != null && attributes.Length != 0;
        }

        /// <summary>
        /// initUsingConfig must run first, because Load reads the resolved DirectoryName and
        /// Prefix. With LoadInBackground the load-started callback fires here and Load is queued on
        /// the background disk thread; otherwise Load runs on the caller's thread.
        /// </summary>
        protected override void DoMakePersistent()
        {
            // Config
            initUsingConfig();

            // Load
            if (!Config.LoadInBackground)
            {
                Load();
                return;
            }

            CallOnLoadStarted();

			OzFeatureBackground.Instance.BackgroundThreadDisk.RunJobSync("OzPersistanceFile/DoMakePersistent (" + Config.DirectoryName + ")", Load);
        }

        /// <summary>
        /// Replaces a missing or non-file config with a default built from T. It then rewrites
        /// DirectoryName in place into a full path under ZenbeNex.DataDir that ends in a separator,
        /// and creates that directory.
        /// </summary>
        private void initUsingConfig()
        {
            // If config is not set, use default config
            var pConfig = Config as OzPersistenceFileConfig;

            if (pConfig == null)
                pConfig = new OzPersistenceFileConfig(typeof(T));
            
            // Set config
            Config = pConfig;

            // Update the directory
            var dir = String.Empty;

            if (Config.Encryptor == null) {
				dir = Path.Combine (ZenbeNex.DataDir, pConfig.DirectoryName);
            } else {
				// With an encryptor the folder name is the MD5 of the configured name and Prefix
				// is cleared, so Load's Prefix + "*" pattern matches every file in the folder.
				dir = Path.Combine (ZenbeNex.DataDir, OzMD5.CalculateMD5 (pConfig.DirectoryName));
                pConfig.Prefix = String.Empty;
            }

            if (!dir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                dir += Path.DirectorySeparatorChar;

            pConfig.DirectoryName = dir;
            ZenbeNex.CreateDirIfNe(pConfig.DirectoryName);
        }

        /// <summary>
        /// Returns an empty string, not null, for objects that are not T and for items that are not
        /// persistent.
        /// </summary>
        private string getPath(object item)
        {
            var managed = item as T;

            if (managed == null)
                return "";

            if (!IsPersistent(managed))
                return "";

            return GetPath(managed);
        }

        #endregion

        #region Save

        /// <summary>
        /// Update and Insert both go through SaveSynced; being virtual, either can be overridden
        /// separately.
        /// </summary>
        protected virtual bool Update(object item, out string errorMessage)
        {
            return SaveSynced(item, out errorMessage);
        }

        protected virtual bool Insert(object item, out string errorMessage)
        {
            return SaveSynced(item, out errorMessage);
        }

        // If AllowDelayedWrite is set to false, this executes in the calling thread
        protected bool SaveSynced(object item, out string errorMessage)
        {
            // Without a config nothing is written, and the call counts as a success.
            if (Config == null)
            {
                errorMessage = null;
                return true;
            }

			if (!((OzPersistenceFileConfig)Config).AllowDelayedWrite)
                return SaveSyncedNow(item, out errorMessage);

            // In delayed mode the result of SaveSyncedNow is discarded and success is reported at
            // once. Serialization and path errors from this branch never reach the caller.
            OzFeatureBackground.Instance.BackgroundThreadDisk.RunJobSync("OzPersistenceFile/SaveSynced", () => SaveSyncedNow(item, out _));
            errorMessage = null;
            return true;
        }

        protected bool SaveSyncedNow(object item, out string errorMessage)
        {
            string path;
            bool ret;

            // Can I Save? 
            if (canSave(item, out path, out errorMessage, out ret) == false)
                return ret;

            // Save file
            if (SerializeAndSaveToPath(item, path, out errorMessage) == false)
                return false;

            return true;
        }

        private bool SerializeAndSaveToPath(object item, string path, out string errorMessage)
        {
            byte[] bytes;

            try
            {
				bytes = OzSerialize.Serialize_Env_ToBytes(item, Config.Zip, Config.Encryptor);
            }
            catch (Exception ex)
            {
                OzLogger.Log(new[] { this.LogSource, OzFramework.LogSource }, LogLevel.Error, "While serializing object '" + item.ToString() + "'. Could not save item '" + path + "'." + ex.Message);
                errorMessage = "Serialization exception: " + ex.Message;
                return false;
            }

            // saveToPath logs its own write errors and returns nothing, so a failed disk write
            // still reports success here.
            saveToPath(path, bytes);
            errorMessage = "";
            return true;
        }

        private bool canSave(object item, out string path, out string errorMessage, out bool ret)
        {
            path = null;
            var managed = item as T;

            if (managed == null)
            {
                errorMessage = "This is not a managed item.";
                ret = false;
                return false;
            }

            // A type without DataContractAttribute is skipped, but ret is true, so the caller
            // treats it as a successful save.
            if (!IsPersistent(managed))
            {
                errorMessage = "This is not a persistent item.";
                ret = true;
                return false;
            }

            path = GetPath(managed);

            if (string.IsNullOrEmpty(path))
            {
                errorMessage = "The save path is empty.";
                OzLogger.Log(LogSource, LogLevel.Error, "While serializing object '" + item.ToString() + "'. Could not save item. The path is empty.'");
                ret = false;
                return false;
            }

            errorMessage = "";
            ret = true;
            return true;
        }

        /// <summary>
        /// On failure it retries once only when the directory is missing. If the directory exists
        /// the original error is logged.
        /// </summary>
        private void saveToPath(string path, byte[] bytes)
        {
            // If the first write and the directory retry both fail, the first exception is the one
            // logged and the retry's exception is ignored.
            lock (_fileAccessLock)
            {
                try
                {
                    File.WriteAllBytes(path, bytes);
                }
                catch (Exception ex)
                {
                    try
                    {
                        var dir = Path.GetDirectoryName(path);

                        if (!Directory.Exists(dir))
                        {
                            ZenbeNex.CreateDirIfNe(dir);
                            File.WriteAllBytes(path, bytes);
                            return;
                        }
                    }
                    catch
                    {
                        // ignore
                    }

                    OzLogger.Log(LogSource, LogLevel.Error, "While saving file '" + path + "'. " + ex.Message);
                }
            }
        }

        private string GetPath(T managed)
        {
            return OzPersistence.GetPath(managed, Config);
        }

        #endregion

        #region Select

        protected virtual List<T> Items()
        {
            // lock throws on a null reference, so a missing dictionary is checked before locking.
            if (_itemsByID == null)
                return new List<T>();

            lock (_itemsByID)
            {
                if (_itemsByID == null)
                    return new List<T>();

                // Returns a copy taken under the map lock, so callers can enumerate it while other
                // threads change the store.
                return _itemsByID.Values.ToList();
            }
        }

        public override OzQuery<T> Select()
        {
            // The query runs over a snapshot, so items added or removed afterwards do not show up
            // in it.
            var query = new OzMemoryQuery<T>(Items());
            query.Select();
            return query;
        }

        #endregion

        #region Update

        /// <summary>
        /// The key must already exist. The in-memory value is replaced before the save, so it stays
        /// replaced if Update fails. The key and item.ID are not compared.
        /// </summary>
        public override bool TryUpdate(string key, T item, out string errorMessage)
        {
            if (!TryUpdateInMemory(key, item, out errorMessage))
                return false;

            return Update(item, out errorMessage);
        }

        protected virtual bool TryUpdateInMemory(string key, T item, out string errorMessage)
        {
            lock (_itemsByID)
            {
                if (!_itemsByID.ContainsKey(key))
                {
                    errorMessage = "The item is not in the list";
                    return false;
                }

                _itemsByID[key] = item;
            }

            errorMessage = null;
            return true;
        }

        /// <summary>
        /// The key checks and the read happen under one lock. The later remove and add take the
        /// lock separately, so between them the item is briefly absent from the store.
        /// </summary>
        public override bool UpdateID(string oldKey, string newKey, out string errorMessage)
        {
            T existingItem;

            lock (_itemsByID)
            {
                if (oldKey == newKey)
                {
                    errorMessage = "New key is the same as the current key (" + newKey + ")";
                    return false;
                }

                if (!_itemsByID.ContainsKey(oldKey))
                {
                    errorMessage = "Could not find old key (" + oldKey + ") in item list";
                    return false;
                }

                if (_itemsByID.ContainsKey(newKey))
                {
                    errorMessage = "A key with new key id (" + newKey + "), already exists in the list";
                    return false;
                }

                existingItem = _itemsByID[oldKey];
            }

            if (existingItem == null)
            {
                errorMessage = "Could not change ID from '" + oldKey + "' to '" + newKey + "'. The item was not found.";
                OzLogger.Log(Manager.LogSource, LogLevel.Error, errorMessage);
                return false;
            }

            // The ID changes before removal. TryRemoveByID still deletes the old file through the
            // old key string, and TryAdd then stores and saves the item under the new ID.
            if (existingItem.ID != newKey)
                existingItem.ID = newKey;

            TryRemoveByID(oldKey);

            if (!TryAdd(existingItem.ID, existingItem, out errorMessage))
            {
                errorMessage = "Could not add item to the list '" + newKey + "'. " + errorMessage;
                return false;
            }

            errorMessage = null;
            return true;
        }

        #endregion

        #region Creator / Dispose

        public OzPersistenceFile(OzItemManager<T> manager) : base(manager)
        {
            // Init must run before anything touches the dictionary or the file lock.
            Init();
        }
        /// <summary>
        /// This overload also sets the config.
        /// </summary>
        public OzPersistenceFile(OzItemManager<T> manager, OzPersistenceConfig config) : base(manager)
        {
            Init();
            // Set after Init and without running initUsingConfig, so the directory is resolved
            // only when DoMakePersistent runs.
            Config = config;
        }

        protected override void OnDeserialized()
        {
            base.OnDeserialized();
            // Init creates a new dictionary and lock, so a deserialized store starts with no items
            // in memory.
            Init();
        }

        protected virtual void Init()
        {
            _itemsByID = new Dictionary<string, T>();
            _fileAccessLock = new object();
        }

        public override void Dispose()
        {
            if (Config != null)
            {
                // With a config set, the whole data directory is queued for deletion as a
                // background disk job, and then memory is cleared.
                OzFeatureBackground.Instance.Run("OzPersistanceFile/Dispose", OzJobClass.Disk, () => ZenbeNex.DeleteDirIfE(Config.DirectoryName));
            }

            if (_itemsByID != null)
                _itemsByID.Clear();
        }

        #endregion
    }
}
