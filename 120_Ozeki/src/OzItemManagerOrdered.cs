/*
 * Keeps a list of item IDs beside the managed items so that the items have a set order. Adds
 * append their ID or place it at the index Insert passed, deletions drop it, and SwapItems
 * exchanges two entries. Select hands a copy of the list to the query as SortedIDList. Insert
 * passes its index to CallOnItemAdded through _insertAt around its call to Add. When the storage
 * is a persistent file store with a prefix, every change rewrites an order file, and
 * CallOnItemsLoaded reads that file back so the items keep their places over a restart.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// An item manager that keeps its items in a set order: new items go to the end or to the
    /// place Insert names, SwapItems exchanges two, and Select returns them in that order.
    /// </summary>
    [DataContract(Name = "OzItemManagerOrderedOf{0}", Namespace = "Ozeki")]
    public class OzItemManagerOrdered<T> : OzItemManager<T> where T : OzManagedItem, new()
    {
        /// <summary>
        /// IDs in display order, created lazily by Order. The list is also the lock object for
        /// itself and for _insertAt.
        /// </summary>
        private List<string> _order;
        /// <summary>
        /// Index the next added item should take; -1 means append. It is set only while Insert
        /// runs.
        /// </summary>
        private int _insertAt = -1;

        private List<string> Order
        {
            get { return _order ?? (_order = new List<string>()); }
        }

        /// <summary>
        /// Items kept in files hold no place of their own: their order is kept in a file beside
        /// them (Order_&lt;prefix&gt;, outside the items' file pattern), so it stays over a restart.
        /// </summary>
        private string OrderFile
        {
            get
            {
                var file = PersistentStorage as OzPersistenceFile<T>;
                var config = file?.Config as OzPersistenceFileConfig;
                // Null, meaning no order file, unless the storage is an OzPersistenceFile with a
                // prefixed config and IsPersistent is true. For example, prefix "Users" in
                // directory D gives D/Order_Users.
                return config == null || string.IsNullOrEmpty(config.Prefix) || !file.IsPersistent() ? null
                    : Path.Combine(config.DirectoryName, "Order_" + config.Prefix);
            }
        }

        private void saveOrder()
        {
            string file = OrderFile;
            if (file == null)
            {
                return;
            }
            try
            {
                // Rewrites the whole file, one ID per line, while Order is locked, so the file
                // matches the list. A write error is only logged, and the in-memory order keeps
                // the change.
                File.WriteAllLines(file, Order);
            }
            catch (Exception ex)
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Cannot save the order of items. " + ex.Message);
            }
        }

        public List<string> GetOrder()
        {
            lock (Order)
            {
                // Returns a copy, so callers can enumerate it while other threads change the
                // order.
                return Order.ToList();
            }
        }

        public override OzQuery<T> Select()
        {
            OzQuery<T> q = base.Select();
            // OzMemoryQuery applies this order only when no explicit OrderBy or Limit has fixed
            // the sequence.
            q.SortedIDList = GetOrder();
            return q;
        }

        public override void Insert(int index, T item)
        {
            if (item == null)
            {
                return;
            }
            lock (Order)
            {
                // CallOnItemAdded reads this during Add; it is reset afterwards so later plain
                // adds append.
                _insertAt = index;
            }
            Add(item);
            lock (Order)
            {
                _insertAt = -1;
            }
        }

        public override void SwapItems(string id1, string id2)
        {
            lock (Order)
            {
                int i1 = Order.IndexOf(id1);
                int i2 = Order.IndexOf(id2);
                // If either ID is not in the list, the order stays unchanged and nothing is
                // written.
                if (i1 < 0 || i2 < 0)
                {
                    return;
                }
                Order[i1] = id2;
                Order[i2] = id1;
                saveOrder();
            }
        }

        protected override void CallOnItemAdded(T item)
        {
            lock (Order)
            {
                // Removing first keeps each ID unique when an item with an existing ID is added
                // again; the ID then moves to its new place.
                Order.Remove(item.ID);
                // An index past the end falls back to append; for example, 7 with 5 IDs appends,
                // and so does an index equal to Count.
                if (_insertAt >= 0 && _insertAt <= Order.Count)
                {
                    Order.Insert(_insertAt, item.ID);
                }
                else
                {
                    Order.Add(item.ID);
                }
                saveOrder();
            }
            base.CallOnItemAdded(item);
        }

        public override void CallOnItemsLoaded(IEnumerable<T> items)
        {
            if (items != null)
            {
                lock (Order)
                {
                    foreach (T item in items)
                    {
                        // Loaded IDs that are not yet known are appended in load order before the
                        // kept file order is applied.
                        if (!Order.Contains(item.ID))
                        {
                            Order.Add(item.ID);
                        }
                    }
                    // Items the kept order names take their places; the others follow as loaded.
                    string file = OrderFile;
                    List<string> kept = file != null && File.Exists(file) ? File.ReadAllLines(file).ToList() : new List<string>();
                    // OrderBy is stable. For example, kept file [b, a] and list [a, b, c] give [b,
                    // a, c]: c has no kept place (int.MaxValue), so it stays last. IDs that are in
                    // the file but were not loaded are not added.
                    List<string> sorted = Order.OrderBy(id => kept.IndexOf(id) is int i && i >= 0 ? i : int.MaxValue).ToList();
                    Order.Clear();
                    Order.AddRange(sorted);
                }
            }
            base.CallOnItemsLoaded(items);
        }

        protected override void CallOnItemDeleted(T item, bool raiseEvent = true)
        {
            lock (Order)
            {
                // The ID leaves both the list and the file before the base deletion callback runs.
                Order.Remove(item.ID);
                saveOrder();
            }
            base.CallOnItemDeleted(item, raiseEvent);
        }
    }
}
