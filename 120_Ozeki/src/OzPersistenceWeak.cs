/*
 * Keeps managed items in memory only through weak references, so the store never keeps an item
 * alive; entries lose their targets once the garbage collector reclaims them.
 * OzWeakObjectContainer wraps each item together with its ID. OzPersistenceWeak<T> maps IDs to
 * these wrappers, returns live targets and prunes dead wrappers in cleanup, which runs when a
 * lookup meets a dead entry and periodically from TryAdd. Nothing is written to or read from disk.
 * Only Dispose touches a directory, and only when a Config is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    /// <summary>
    /// As an OzManagedItem the wrapper carries its own ID, copied from the item at construction. It
    /// does not follow later changes to the item's ID, except in UpdateID, which sets both.
    /// </summary>
    public class OzWeakObjectContainer : OzManagedItem
    {
        /// <summary>
        /// Weak, so the container does not stop the item from being collected. Check IsAlive before
        /// using Target.
        /// </summary>
        public WeakReference R;

        public OzWeakObjectContainer(OzManagedItem item)
        {
            R = new WeakReference(item);
            this.ID = item.ID;
        }
    }

    public class OzPersistenceWeak<T> : OzPersistence<T> where T : OzManagedItem, new()
    {
        #region Private vars

        private object _fileAccessLock;
        private Dictionary<string, OzWeakObjectContainer> _itemsByID;

        /// <summary>
        /// Counts TryAdd calls between periodic sweeps; see cleanupNow.
        /// </summary>
        private int addCounter;

        #endregion

        #region Properties

        /// <summary>
        /// Searches live items only, because Items leaves out collected ones.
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
                    // Counts wrappers, including ones whose targets were collected but not yet
                    // pruned, so it can exceed the number of live items.
                    return _itemsByID.Count;
                }
            }
        }

        #endregion

        #region TryX

        public override bool ContainsKey(string id)
        {
            if (id == null)
                return false;

            lock (_itemsByID)
            {
                return _itemsByID.ContainsKey(id);
            }
        }

        public override bool TryGetValue(string key, out T item)
        {
            // Null and empty keys are rejected here, unlike the file store, which passes them to
            // the base class.
            if (string.IsNullOrEmpty(key))
            {
                item = default;
                return false;
            }

            lock (_itemsByID)
            {
                if (!_itemsByID.TryGetValue(key, out var res))
                {
                    item = default;
                    return false;
                }

                if (!res.R.IsAlive)
                {
                    // A dead entry triggers a sweep of every dead wrapper, not just this one. The
                    // monitor is reentrant, so cleanup can take the lock already held.
                    cleanup();
                    item = default;
                    return false;
                }

                item = res.R.Target as T;
                return true;
            }
        }

        /// <summary>
        /// Same checks as the file store's UpdateID plus a liveness check. The item is removed and
        /// re-added under a new wrapper, with no disk work.
        /// </summary>
        public override bool UpdateID(string oldKey, string newKey, out string errorMessage)
        {
            // Get the item by the key
            OzWeakObjectContainer existingContainer;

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

                existingContainer = _itemsByID[oldKey];
            }

            if (existingContainer == null)
            {
                errorMessage = "Could not change ID from '" + oldKey + "' to '" + newKey + "'. The item was not found.";
                OzLogger.Log(Manager.LogSource, LogLevel.Error, errorMessage);
                return false;
            }

            // Is alive?
            if (!existingContainer.R.IsAlive)
            {
                // A collected item cannot be renamed. The sweep also drops its wrapper, so oldKey
                // is gone afterwards.
                cleanup();
                errorMessage = "This item is not alive. It's ID cannot be updated.";
                return false;
            }

            // Set the new ID
            if (existingContainer.ID != newKey)
            {
                // Both the wrapper and the live item get the new ID, so later sweeps remove the
                // right key and the item itself reports the new ID.
                existingContainer.ID = newKey;
                (existingContainer.R.Target as T).ID = newKey;
            }

            // Remove the old entry
            TryRemoveByID(oldKey);

            // Add the item back
            if (!TryAdd(existingContainer.ID, existingContainer.R.Target as T, out errorMessage))
            {
                errorMessage = "Could not add item to the list '" + newKey + "'. " + errorMessage;
                return false;
            }

            errorMessage = null;
            return true;
        }

        #endregion

        #region Add

        public override bool TryAdd(string id, T item, out string errorMessage)
        {
            // Only memory is touched. Unlike the file store, an existing ID makes the add fail
            // instead of overwriting.
            return TryAddToMemory(id, item, out errorMessage);
        }

        private bool TryAddToMemory(string id, T item, out string errorMessage)
        {
            // Periodic pruning runs before the map lock is taken.
            cleanupNow();

            lock (_itemsByID)
            {
                if (_itemsByID.ContainsKey(id))
                {
                    errorMessage = "This item already exists.";
                    return false;
                }

                // The dictionary key is id, but the wrapper's ID comes from item.ID, and cleanup
                // removes entries by the wrapper's ID.
                _itemsByID.Add(id, new OzWeakObjectContainer(item));
            }

            errorMessage = "";
            return true;
        }

        public override bool TryUpdate(string key, T item, out string errorMessage)
        {
            lock (_itemsByID)
            {
                if (!_itemsByID.ContainsKey(key))
                {
                    errorMessage = "The item is not in the list";
                    return false;
                }

                // Replaces the wrapper with a new one for the given item; the key must already
                // exist.
                _itemsByID[key] = new OzWeakObjectContainer(item);
            }

            errorMessage = "";
            return true;
        }

        private void cleanup()
        {
            lock (_itemsByID)
            {
                // Iterates over a copy of the values because entries are removed inside the loop.
                foreach (var item in _itemsByID.Values.ToList())
                {
                    if (item.R.IsAlive)
                        continue;

                    _itemsByID.Remove(item.ID);
                }
            }
        }

        private void cleanupNow()
        {
            // Maintenance
            if (addCounter++ < 1000)
                return;

            addCounter = 0;
            cleanup();
        }

        #endregion

        #region Remove

        public override void TryRemove(T item)
        {
            var key = item.ID;

            if (!_itemsByID.ContainsKey(key))
                key = findKeyByReference(item);

            TryRemoveByID(key);
        }

        private string findKeyByReference(T item)
        {
            // Records whether a dead wrapper was seen during the scan, so one sweep can run after
            // a match or at the end of the scan.
            var byThis = false;

            lock (_itemsByID)
            {
                foreach (var pair in _itemsByID)
                {
                    if (!pair.Value.R.IsAlive)
                        byThis = true;

                    if (pair.Value.R.Target == item)
                    {
                        // Sweeping changes the dictionary mid-enumeration. The loop never resumes,
                        // because the method returns right after.
                        if (byThis)
                            cleanup();

                        return pair.Key;
                    }
                }
            }
            if (byThis)
                cleanup();

            return null;
        }

        public void TryRemoveByID(string key)
        {
            if (string.IsNullOrEmpty(key))
                return;

            // Only the in-memory entry is removed; there is no file to delete.
            removeFromCache(key);
        }

        private bool removeFromCache(string key)
        {
            lock (_itemsByID)
            {
                if (!_itemsByID.ContainsKey(key))
                    return false;

                _itemsByID.Remove(key);
            }

            return true;
        }

        #endregion
        
        #region Load

        private void Load()
        {
            OzLogger.Log(Manager.LogSource, LogLevel.Error, "Cannot load items. This is a weak item manager.");
        }

        private List<T> Items()
        {
            // Dead entries are only noted inside the loop, since removing them while enumerating
            // would throw. The sweep runs after the lock is released.
            var cleanUpAfterwards = false;
            var list = new List<T>();

            if (_itemsByID == null)
                return new List<T>();

            lock (_itemsByID)
            {
                if (_itemsByID == null)
                    return new List<T>();

                foreach (var item in _itemsByID)
                {
                    var value = item.Value.R;

                    if (value.IsAlive)
                        list.Add((T)value.Target);
                    else
                        cleanUpAfterwards = true;
                }
            }

            if (cleanUpAfterwards)
                cleanup();

            return list;
        }

        #endregion

        #region Select

        public override OzQuery<T> Select()
        {
            // The query sees a snapshot of the items that were alive when Items ran.
            var query = new OzMemoryQuery<T>(Items());
            query.Select();
            return query;
        }

        #endregion

        #region Creator

        public OzPersistenceWeak(OzItemManager<T> manager) : base(manager)
        {
            Init();
        }

        protected override void OnDeserialized()
        {
            base.OnDeserialized();
            Init();
        }

        protected virtual void Init()
        {
            _itemsByID = new Dictionary<string, OzWeakObjectContainer>();
            _fileAccessLock = new object();
        }

        public override void Dispose()
        {
            // Even though nothing is saved, a set Config still makes Dispose queue deletion of its
            // DirectoryName.
            if (Config != null)
            {
                OzFeatureBackground.Instance.Run("OzPersistanceFile/Dispose", OzJobClass.Disk, () => ZenbeNex.DeleteDirIfE(Config.DirectoryName));
            }

            if (_itemsByID != null)
                _itemsByID.Clear();
        }

        #endregion
    }
}
