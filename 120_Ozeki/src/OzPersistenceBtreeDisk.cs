/*
 * Stores items in a B+ tree file on disk, keyed by ID, with each value written through
 * OzBtreeSerializer. DoMakePersistent calls initUsingConfig, which works out and creates the data
 * directory. CreateBtree then opens or creates the file and signals that loading is complete;
 * until then BTree is null. Reads, writes and renames go straight to the tree, while Select,
 * IndexOf and FindKeyByReference walk all of it.
 */
using CSharpTest.Net.Collections;
using CSharpTest.Net.Serialization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Ozeki
{
    public class OzPersistenceBtreeDisk<T> : OzPersistence<T> where T : OzManagedItem, new()
    {
        private readonly object _sync = new object();
        private BPlusTree<string, T> BTree;
        public OzPersistenceBtreeDisk(OzItemManager<T> manager) : base(manager)
        { }

        public override int Length => BTree.Count;

        #region Methods
        public override bool ContainsKey(string id)
        {
            if (id == null)
                return false;

            return BTree.ContainsKey(id);
        }

        public override bool TryGetValue(string key, out T item)
        {
            if (string.IsNullOrEmpty(key))
            {
                item = null;
                return false;
            }

            return BTree.TryGetValue(key, out item);
        }
        /// <summary>
        /// Builds the full item list on each call, so the index is a position in key order and each
        /// call costs a pass over the whole tree.
        /// </summary>
        public override int IndexOf(T item)
        {
            return Items().IndexOf(item);
        }

        /// <summary>
        /// Upserts the item and always reports success with a null message, whatever TryAdd
        /// returns.
        /// </summary>
        public override bool TryAdd(string id, T item, out string errorMessage)
        {
            if (!BTree.TryUpdate(id, item))
            {
                BTree.TryAdd(id, item);
            }

            errorMessage = null;
            return true;
        }
        public override void TryRemove(T item)
        {
            string key = item.ID;

            // When item.ID is not a key, the item is searched for by reference. If that finds
            // nothing, the null key makes TryRemoveByID return without removing anything.
            if (!ContainsKey(key))
            {
                key = FindKeyByReference(item);
            }

            TryRemoveByID(key);
        }
        public void TryRemoveByID(string key)
        {
            if (string.IsNullOrEmpty(key))
                return;

            RemoveFromMemory(key);
        }
        private bool RemoveFromMemory(string key)
        {
            return BTree.TryRemove(key, out _);
        }
        private string FindKeyByReference(T item)
        {
            var enumerator = BTree.GetEnumerator();

            while (enumerator.MoveNext())
            {
                if (enumerator.Current.Value == item)
                    return enumerator.Current.Key;
            }

            return null;
        }

        public virtual bool IsPersistent()
        {
            // if there is no configuration for persistence, then nothing needed
            return (Config != null);
        }

        /// <summary>
        /// Requires a Config and a DataContract attribute on the item's runtime type itself, since
        /// inherit is false. Values are written with DataContractSerializer.
        /// </summary>
        protected bool IsPersistent(T item)
        {
            // if there is no configuration for persistence, then nothing needed
            if (!IsPersistent())
                return false;

            // if DataContract is not found then return false
            var attributes = item.GetType().GetCustomAttributes(typeof(System.Runtime.Serialization.DataContractAttribute), false) as System.Runtime.Serialization.DataContractAttribute[];
            return !(attributes == null || attributes.Length == 0);
        }

        #endregion

        #region Make persistence
        protected override void DoMakePersistent()
        {
            initUsingConfig();

        }
        #endregion
        #region Load
        private OzPersistenceBtreeDiskConfig ConfigOfBtreeDisk
        {
            get
            {
                // The getter has a side effect. When Config is not a disk config, a default one
                // built from typeof(T) replaces it, and Config is reassigned on every read.
                var config = Config as OzPersistenceBtreeDiskConfig;
                if (config == null)
                {
                    config = new OzPersistenceBtreeDiskConfig(typeof(T));
                }
                Config = config;
                return config;
            }
        }
        private void initUsingConfig()
        {
            string dirName;

            // create directory hierarchy for storing files
            if (Config.Encryptor == null)
            {
                // Without an encryptor, the directory is DirectoryName under ZenbeNex.DataDir.
                dirName = Path.Combine(ZenbeNex.DataDir, ConfigOfBtreeDisk.DirectoryName);
            }
            else
            {
                // With an encryptor, the directory is named by the MD5 of DirectoryName and Prefix
                // is cleared, so the file becomes btd_.btree.
                dirName = Path.Combine(ZenbeNex.DataDir, OzMD5.CalculateMD5(ConfigOfBtreeDisk.DirectoryName));
                ConfigOfBtreeDisk.Prefix = string.Empty;
            }

            // Ensures a trailing separator, so "data/x" becomes "data/x/".
            if (!dirName.EndsWith(Path.DirectorySeparatorChar.ToString()))
                dirName += Path.DirectorySeparatorChar;

            // The combined path is written back into the config, and CreateBtree reads it from
            // there for the file location.
            ConfigOfBtreeDisk.DirectoryName = dirName;

            ZenbeNex.CreateDirIfNe(ConfigOfBtreeDisk.DirectoryName);

            CreateBtree();
        }

        private void CreateBtree()
        {
            string file = Path.Combine(ConfigOfBtreeDisk.DirectoryName, "btd_" + ConfigOfBtreeDisk.Prefix + ".btree");

            // Keys use the library's string serializer; values use the length-prefixed
            // DataContract form.
            var builder = new BPlusTree<string, T>.Options(
                            PrimitiveSerializer.String, new OzBtreeSerializer<T>()
                        );
            builder.BTreeOrder = 1024;
            // IgnoreLockFactory means the tree does no node locking of its own, and this class
            // takes no locks, so concurrent access is left to callers.
            builder.LockingFactory = new CSharpTest.Net.Synchronization.IgnoreLockFactory();
            builder.CachePolicy = CachePolicy.All;
            // CreatePolicy.IfNeeded opens an existing file and creates one only when it is absent,
            // so stored items remain across runs.
            builder.CreateFile = CreatePolicy.IfNeeded;
            builder.FileName = file;
            builder.FileBlockSize = 4096;

            builder.FileGrowthRate = 25;
            builder.ConcurrentWriters = 4;
            builder.FileOpenOptions = FileOptions.None;

            var options = builder;
            this.BTree = new BPlusTree<string, T>(options);
            // Load completion is signaled as soon as the tree is open; no items are handed to the
            // item manager here.
            this.CallOnLoadCompleted();
        }
        #endregion

        public override OzQuery<T> Select()
        {
            OzQuery<T> query = new OzMemoryQuery<T>(Items());
            query.Select();
            return query;
        }
        private List<T> Items()
        {
            List<T> result = new List<T>();
            var enumerator = BTree.GetEnumerator();

            while (enumerator.MoveNext())
                result.Add(enumerator.Current.Value);

            return result;
        }
        public override bool TryUpdate(string key, T item, out string errorMessage)
        {
            // Fails when the key is absent; unlike TryAdd, it never inserts.
            if (!BTree.TryUpdate(key, item))
            {
                errorMessage = "Cannot update item, becuase it's key is not in the list.";
                return false;
            }

            errorMessage = "";
            return true;
        }

        public override bool UpdateID(string oldKey, string newKey, out string errorMessage)
        {
            if (oldKey == newKey)
            {
                errorMessage = "The key update was not neccessary, because the old and the new keys are the same '" + oldKey + "'";
                return false;
            }

            // Uses the same rename sequence as the in-memory tree: remove under oldKey, restore it
            // if newKey is taken, then re-add under newKey.
            if (!BTree.TryRemove(oldKey, out var item))
            {
                errorMessage = "The key update failed, because the old key is not in the list '" + oldKey + "'";
                return false;
            }

            if (BTree.TryGetValue(newKey, out var _))
            {
                BTree.TryAdd(oldKey, item);
                errorMessage = "The key update failed, because the new key is already in the list '" + newKey + "'";
                return false;
            }

            if (item == null)
            {
                errorMessage = "Could not change ID from '" + oldKey + "' to '" + newKey + "'. The item was not found.";
                OzLogger.Log(Manager.LogSource, LogLevel.FAIL, errorMessage);
                return false;
            }

            // set new key to item
            if (item.ID != newKey)
                item.ID = newKey;


            if (!BTree.TryAdd(item.ID, item))
            {
                errorMessage = "Could not add item to btree. " + item.ID;
                return false;
            }

            errorMessage = "";
            return true;
        }
    }
}
