/*
 * Keeps items of type T in an in-memory B-tree keyed by ID and, once persistence is on, mirrors
 * adds and deletes to an OzDatabaseEngine on disk. Writes are not done inline: adds go into a
 * pending dictionary and deletes into a key queue, and a job on the disk background thread drains
 * both one entry at a time. DoMakePersistent opens the database and reloads stored items into
 * memory in the background. Until that reload ends, the persistence flag stays false and every
 * change affects memory only.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Ozeki
{
    /// Use B-tree as repository. Saves added items on disk. Deleted items are removed from the memory too. 
    public class OzPersistenceBtreeDatabase<T> : OzPersistence<T> where T : OzManagedItem, new()
    {
        public CSharpTest.Net.Collections.BTreeDictionary<string, T> BTree;

        public OzDatabaseEngine Database;

        private readonly object _sync = new object();

        /// <summary>
        /// Set only at the end of the background reload in DoMakePersistent. Adds, removes and ID
        /// changes made before then are never queued for disk.
        /// </summary>
        private bool _isPersistent;
      
        #region ---------- Disk Store --------------------------------------------

        /// <summary>
        /// Pending disk writes keyed by ID, so only the newest version of each ID waits to be
        /// written.
        /// </summary>
        private CSharpTest.Net.Collections.BTreeDictionary<string, T> DiskJobs;

        /// <summary>
        /// FIFO of keys whose disk records must be deleted; guarded by locking the queue itself.
        /// </summary>
        Queue<string> DeleteJobs;

        /// <summary>
        /// Progress counters for the add and delete jobs. The job counts rise on enqueue and fall
        /// on dequeue, and the other three only ever rise.
        /// </summary>
        public int DeleteJobCount;
        public int DeletedFromJobList;
        public int DeletedFromDisk;
        public int AddJobCount;
        public int AddedToDisk;



        private void requestDiskJob()
        {
            OzFeatureBackground.Instance.BackgroundThreadDisk.RunJobSyncSingleTon("OzPersistenceBtreeDatabase/RequestSave", requestDiskJobNow);
        }

        private void requestDiskJobNow()
        {
            // The non-short-circuit | runs both steps on every pass. With || a pending delete
            // would wait until the add queue was empty. Each pass handles at most one add and one
            // delete, then requests another pass while either step reports work.
            if (requestSaveNow() | requestDeleteNow()) requestDiskJob();
        }

        public override void TryRemove(T item)
        {
            RemoveFromMemory(item.ID);

            if (_isPersistent) RemoveFromDisk(item.ID);
        }

        /// From memory
        protected bool RemoveFromMemory(string key)
        {
            lock (BTree)
            {
                return BTree.TryRemove(key, out T oT);
            }
        }

        /// From disk
        protected void RemoveFromDisk(string key)
        {
            // A key still waiting in the add queue is dropped from it; a disk delete is queued
            // only if an earlier version is already on disk.
            bool wasQueued = false;
            lock (DiskJobs)
            {
                if (DiskJobs.TryGetValue(key, out T dummy))
                {
                    DiskJobs.Remove(key);
                    AddJobCount--;
                    DeletedFromJobList++;
                    wasQueued = true;
                }
            }
            // A delete is skipped only when a pending write was cancelled and the record is absent
            // on disk. With no pending write, the delete is always queued.
            if (wasQueued && !Database.GetRecord(key, out _, out _)) return;

            // The item may already be stored, so a delete job is queued for the
            // background disk job.
            lock (DeleteJobs)
            {
                DeleteJobCount++;
                DeleteJobs.Enqueue(key);
            }

            requestDiskJob();
        }

        private bool requestDeleteNow()
        {
            string key;

            lock (DeleteJobs)
            {
                if (DeleteJobs.Count == 0) return false;
                key = DeleteJobs.Dequeue();
                if (key == null) return false;
                DeleteJobCount--;
            }

            RemoveFromDiskNow(key);
            DeletedFromDisk++;
            return true;
        }

        private void RemoveFromDiskNow(string key)
        {
            Database.Delete(key, out string errorMessage);
        }

        public override bool TryAdd(string id, T item, out string errorMessage)
        {
            AddToMemory(id, item);

            if (_isPersistent) AddToDisk(id, item);

            errorMessage = null;
            return true;
        }

        protected void AddToMemory(string id, T item)
        {
            lock (BTree)
            {
                // Upsert: replaces the item when the ID exists, otherwise inserts it.
                if (!BTree.TryUpdate(id, item)) BTree.TryAdd(id, item);
            }
        }

        private void AddToDisk(string id, IOzID item)
        {
            var t = (T)item;
            // A second add of the same ID before the first is written replaces the pending item.
            lock (DiskJobs)
            {
                if (DiskJobs.TryAdd(t.ID, t)) AddJobCount++;
                else DiskJobs.TryUpdate(t.ID, t);
            }
            requestDiskJob();
        }

        private bool requestSaveNow()
        {
            T oT = null;

            lock (DiskJobs)
            {
                if (DiskJobs.Count == 0) return false;
                // Takes the first pending entry in key order and removes it under the lock. The
                // slow database write then runs outside the lock, so TryAdd callers are not
                // blocked by disk I/O.
                var kvp = DiskJobs.First();
                oT = kvp.Value;
                DiskJobs.Remove(kvp.Key);
                AddJobCount--;
            }

            if (oT == null)
                return false;

            AddedToDisk++;
            SaveSyncedNow(oT, out string errorMessage);

            // The return value reports whether more writes remain, not whether this write
            // succeeded, and it drives the rescheduling in requestDiskJobNow.
            lock (DiskJobs) { if (DiskJobs.Count == 0) return false; }

            return true;
        }

        private bool SaveSyncedNow(T item, out string errorMessage)
        {
            return Database.Add(item, out errorMessage);
        }

        #endregion


        private OzPersistenceBtreeDatabaseConfig ConfigBtreeDatabase => (OzPersistenceBtreeDatabaseConfig)Config;

        protected override void DoMakePersistent()
        {
            string errorMessage;
            // The database lives in a "db" path inside the configured directory. Serializers left
            // null in the config default to the environment byte serializers defined below.
            ZenbeNex.CreateDirIfNe(Config.DirectoryName);

            if (ConfigBtreeDatabase.Serialize == null) ConfigBtreeDatabase.Serialize = serialize;
            if (ConfigBtreeDatabase.Deserialize == null) ConfigBtreeDatabase.Deserialize = deserialize;

            Database = new OzDatabaseEngine(Path.Combine(Config.DirectoryName, "db"), ConfigBtreeDatabase.Serialize, ConfigBtreeDatabase.Deserialize);
            if (!Database.Open(out errorMessage, false))
            {
                OzLogger.Log(Manager.LogSource, LogLevel.Error, "Could not open database. " + errorMessage);
                // On an open failure the persistence flag is never set, so the store keeps working
                // as memory-only.
                return;
            }

            OzFeatureBackground.Instance.BackgroundThreadDisk.RunJobAsync(" OzPersistenceBtreeDatabase/DoMakePersistent/" + Config.DirectoryName, () =>
            {
                // A failed rebuild is logged but does not stop the load. Any items it returns are
                // still merged, the flag is set and load completion is signalled.
                if (!Database.Rebuild(out var items, out errorMessage))
                {
                    OzLogger.Log(Manager.LogSource, LogLevel.Error, "Could not load database. " + errorMessage);
                }


                // An ID already added in memory before the reload finishes keeps its in-memory item.
                if (items != null)
                foreach (T item in items)
                {
                    // TryAdd leaves an existing key alone, so an item added in memory during the
                    // reload wins over the stored copy.
                    lock (BTree) BTree.TryAdd(item.ID, item);
                }
                _isPersistent = true;
                CallOnLoadCompleted();
            });
            
        }

        private byte[] serialize(object o)
        {
            return o.Serialize_Env_ToBytes(false);
        }

        private object deserialize(byte[] b)
        {
            return b.Deserialize_Env_FromBytes(false, null, out _);
        }

        #region ---------- Storage --------------------------------------------

        public OzPersistenceBtreeDatabase(OzItemManager<T> manager) : base(manager)
        {
            Init();
        }

        public OzPersistenceBtreeDatabase(OzItemManager<T> manager, OzPersistenceConfig config) : base(manager)
        {
            Config = config;
            Init();
        }

        private void Init()
        {
            // Guards against building the structures twice if Init runs again on the same
            // instance.
            if (BTree != null) return;
            DiskJobs = new CSharpTest.Net.Collections.BTreeDictionary<string, T>();
            DeleteJobs = new Queue<string>();
            BTree = new CSharpTest.Net.Collections.BTreeDictionary<string, T>(1024, Comparer);
        }

        protected static IComparer<string> Comparer => Comparer<string>.Default;

        public override bool ContainsKey(string id)
        {
            return BTree.ContainsKey(id);
        }

        public override OzQuery<T> Select()
        {
            var ret = new OzMemoryQuery<T>(Items());
            ret.Select();
            return ret;
        }

        protected List<T> Items()
        {
            List<T> items;
            // Copies the values into a list under the lock, so the query returned by Select works
            // on a snapshot that later tree changes do not affect.
            lock (BTree)
            {
                items = new List<T>(BTree.Count);

                var enumerator = BTree.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    items.Add(enumerator.Current.Value);
                }
            }

            return items;
        }

        public override int Length => BTree.Count;

        public override bool TryGetValue(string key, out T item)
        {
            // A null or empty key returns false with a null item and never reaches the tree.
            if (!string.IsNullOrEmpty(key))
                lock (BTree)
                {
                    return BTree.TryGetValue(key, out item);
                }
            else
            {
                item = null;
                return false;
            }
        }

        public override bool TryUpdate(string key, T item, out string errorMessage)
        {
            // Succeeds only for a key already in the tree and never inserts.
            var ret = UpdateInMemory(key, item, out errorMessage);

            if (_isPersistent) UpdateOnDisk(key);

            return ret;
        }

        public override bool UpdateID(string oldKey, string newKey, out string errorMessage)
        {

            // Equal keys return false with an explanatory message. The trailing comment marks this
            // case as not an error.
            if (oldKey == newKey)
            {
                errorMessage = "The key update was not neccessary, because the old and the new keys are the same '" + oldKey + "'"; //this is not an error
                return false;
            }

            if (!BTree.TryRemove(oldKey, out T item))
            {
                errorMessage = "The key update failed, because the old key is not in the list '" + oldKey + "'";
                return false;
            }

            // If the new key is taken, the item is put back under its old key, so a failed rename
            // leaves the tree unchanged.
            if (BTree.TryGetValue(newKey, out _))
            {
                BTree.TryAdd(oldKey, item);
                errorMessage = "The key update failed, because the new key is already in the list '" + newKey + "'";
                return false;
            }

            if (item == null)
            {
                errorMessage = "Could not change ID from '" + oldKey + "' to '" + newKey + "'. The item was not found.";
                OzLogger.Log(Manager.LogSource, LogLevel.Error, errorMessage);
                return false;
            }

            if (item.ID != newKey)
            {
                item.ID = newKey;
            }

            if (!BTree.TryAdd(item.ID, item))
            {
                errorMessage = "Could not add item to btree. " + item.ID;
                return false;
            }

            // On a persistent store the disk record is moved from the old key to the new one.
            if (_isPersistent)
            {
                // The delete of the old key is queued before the write under the new key. A
                // still-pending write for the old key is cancelled by RemoveFromDisk.
                RemoveFromDisk(oldKey);
                AddToDisk(item.ID, item);
            }

            errorMessage = "";
            return true;
        }

        protected bool UpdateInMemory(string key, T item, out string errorMessage)
        {
            if (!BTree.TryUpdate(key, item))
            {
                errorMessage = "Cannot update item, becuase it's key is not in the list.";
                return false;
            }

            errorMessage = "";
            return true;
        }

        protected void UpdateOnDisk(object item)
        {
        }

        #endregion
    }
}
