/*
 * Keeps items in an in-memory B-tree dictionary keyed by ID. It supplies the in-memory steps the
 * file persistence base builds on: adding, removing, updating, finding a key by reference and
 * listing items. The tree is created in Init before base.Init runs. Queries run on a copy of the
 * items taken in key order.
 */
using CSharpTest.Net.Collections;
using System;
using System.Collections.Generic;

namespace Ozeki
{
    public class OzPersistenceBtree<T> : OzPersistenceFile<T> where T : OzManagedItem, new()
    {
        private readonly object _sync = new object();
        public BTreeDictionary<string, T> BTree;

        public OzPersistenceBtree(OzItemManager<T> manager) : base(manager)
        { }
        protected override void Init()
        {
            // Once the tree exists Init returns at once, so base.Init runs only on the first call.
            if (null != BTree)
                return;

            constructBTree();
            base.Init();
        }
        /// <summary>
        /// Comparer&lt;string&gt;.Default compares using the current culture, which sets the key
        /// order seen by Items and FindKeyByReference.
        /// </summary>
        protected static IComparer<string> Comparer => Comparer<string>.Default;
        void constructBTree()
        {
            BTree = new BTreeDictionary<string, T>(1024, Comparer);
        }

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

            lock (BTree)
                return BTree.TryGetValue(key, out item);
        }

        protected override void AddToMemory(string id, T item)
        {
            // Acts as an upsert: an existing key is replaced, otherwise the item is added.
            if (!BTree.TryUpdate(id, item))
            {
                lock (BTree)
                    BTree.TryAdd(id, item);
            }
        }

        protected override bool RemoveFromMemory(string key)
        {
            lock (BTree)
                return BTree.TryRemove(key, out _);
        }

        protected override string FindKeyByReference(T item)
        {
            // Scans the whole tree in key order, comparing values with ==, and returns the first
            // matching key or null.
            var enumerator = BTree.GetEnumerator();

            while (enumerator.MoveNext())
            {
                if (enumerator.Current.Value == item)
                    return enumerator.Current.Key;
            }

            return null;
        }

        #endregion

        public override OzQuery<T> Select()
        {
            var query = new OzMemoryQuery<T>(Items());
            query.Select();
            return query;
        }
        protected override List<T> Items()
        {
            // Capacity is set to the current count so the copy does not reallocate.
            var result = new List<T>(BTree.Count);
            var enumerator = BTree.GetEnumerator();

            while (enumerator.MoveNext())
                result.Add(enumerator.Current.Value);

            return result;
        }
        protected override bool TryUpdateInMemory(string key, T item, out string errorMessage)
        {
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

            // Equal keys count as a failure with a message, not as a successful no-op.
            if (oldKey == newKey)
            {
                errorMessage = "The key update was not neccessary, because the old and the new keys are the same '" + oldKey + "'";
                return false;
            }

            // The item is taken out first, and if newKey is taken it is put back under oldKey.
            // Example: renaming "a" to "b" while "b" exists removes "a", finds "b" and re-adds
            // "a".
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


            // The item's ID was set to newKey just above, so the tree key and item.ID agree after
            // this add.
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
