using System.Collections.Generic;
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
        private List<string> _order;
        private int _insertAt = -1;

        private List<string> Order
        {
            get { return _order ?? (_order = new List<string>()); }
        }

        public List<string> GetOrder()
        {
            lock (Order)
            {
                return Order.ToList();
            }
        }

        public override OzQuery<T> Select()
        {
            OzQuery<T> q = base.Select();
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
                if (i1 < 0 || i2 < 0)
                {
                    return;
                }
                Order[i1] = id2;
                Order[i2] = id1;
            }
        }

        protected override void CallOnItemAdded(T item)
        {
            lock (Order)
            {
                Order.Remove(item.ID);
                if (_insertAt >= 0 && _insertAt <= Order.Count)
                {
                    Order.Insert(_insertAt, item.ID);
                }
                else
                {
                    Order.Add(item.ID);
                }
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
                        if (!Order.Contains(item.ID))
                        {
                            Order.Add(item.ID);
                        }
                    }
                }
            }
            base.CallOnItemsLoaded(items);
        }

        protected override void CallOnItemDeleted(T item, bool raiseEvent = true)
        {
            lock (Order)
            {
                Order.Remove(item.ID);
            }
            base.CallOnItemDeleted(item, raiseEvent);
        }
    }
}
