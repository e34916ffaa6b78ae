using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// A selection of source items T (each holding items U) with a merge rule per selected source.
    /// Merge applies the rules in selection order: Or adds the source's items, And keeps only items
    /// also in the source, Not removes the source's items; the result has no duplicates and is
    /// reported through OnMerged. Only the selection is stored; Items is rebuilt from the manager.
    /// </summary>
    [DataContract(Name = "OzCombinedList", Namespace = "Ozeki")]
    public class OzCombinedList<T, U> : IDisposable where T : OzManagedItemWithName, new() where U : OzManagedItemWithName, new()
    {
        private OzItemManager<T> _manager;
        private List<OzCombinedListItem> _items;

        [DataMember]
        private List<OzCombinedListItem> _selected = new List<OzCombinedListItem>();

        public event EventHandler<CombinedItemAddedArgs> OnAdded;
        public event EventHandler<CombinedItemDeletedArgs> OnDeleted;
        public event EventHandler<CombinedItemsMergedArgs<U>> OnMerged;

        public OzCombinedList()
        {
        }

        public OzCombinedList(OzItemManager<T> manager)
        {
            _manager = manager;
        }

        /// <summary>
        /// The ID of the owner; an owner of type T is never offered as its own source.
        /// </summary>
        [DataMember]
        public string ID { get; set; }

        /// <summary>
        /// Sources of this type (or derived from it) are not offered.
        /// </summary>
        public Type IgnoreType { get; set; }

        public virtual OzItemManager<T> GetManager()
        {
            return _manager;
        }

        /// <summary>
        /// Every offered source, selected or not; built on first use.
        /// </summary>
        public List<OzCombinedListItem> Items
        {
            get
            {
                if (_items == null) BuildItems();
                return _items;
            }
        }

        /// <summary>
        /// The selected sources in the order they were selected.
        /// </summary>
        public List<OzCombinedListItem> Selected
        {
            get
            {
                if (_items == null) BuildItems();
                return _selected;
            }
        }

        private void BuildItems()
        {
            var saved = (_selected ?? new List<OzCombinedListItem>()).Where(s => s != null).ToList();
            _selected = new List<OzCombinedListItem>();
            _items = new List<OzCombinedListItem>();
            IEnumerable<T> sources = (IEnumerable<T>)GetManager() ?? Enumerable.Empty<T>();
            foreach (T source in sources.ToList())
            {
                if (source == null || source.ID == ID) continue;
                if (IgnoreType != null && IgnoreType.IsAssignableFrom(source.GetType())) continue;
                var item = new OzCombinedListItem(source);
                _items.Add(item);
            }
            foreach (var s in saved)
            {
                var item = _items.FirstOrDefault(x => x.ItemID == s.ItemID);
                if (item == null) continue;
                item.Rule = s.Rule;
                item.IsSelected = true;
                _selected.Add(item);
            }
            foreach (var item in _items)
            {
                item.OnSelectedChanged += Item_OnSelectedChanged;
            }
        }

        private void Item_OnSelectedChanged(object sender, EventArgs e)
        {
            var item = (OzCombinedListItem)sender;
            if (item.IsSelected)
            {
                if (!_selected.Contains(item)) _selected.Add(item);
                OnAdded.Raise(this, new CombinedItemAddedArgs(item));
            }
            else
            {
                _selected.Remove(item);
                OnDeleted.Raise(this, new CombinedItemDeletedArgs(item));
            }
        }

        /// <summary>
        /// Applies the rules of the selected sources and raises OnMerged with the result.
        /// </summary>
        public List<U> Merge()
        {
            var result = new List<U>();
            bool first = true;
            foreach (var sel in Selected.ToList())
            {
                List<U> content = sel.Item is IEnumerable<U> e ? e.Where(x => x != null).ToList() : new List<U>();
                switch (sel.Rule)
                {
                    case OzMergeRule.Union:
                        result = result.Union(content).ToList();
                        break;
                    case OzMergeRule.Intersect:
                        result = first ? content.Distinct().ToList() : result.Intersect(content).ToList();
                        break;
                    case OzMergeRule.Except:
                        result = result.Except(content).ToList();
                        break;
                }
                first = false;
            }
            OnMerged.Raise(this, new CombinedItemsMergedArgs<U>(result));
            return result;
        }

        public void Dispose()
        {
            if (_items != null)
            {
                foreach (var item in _items)
                {
                    item.OnSelectedChanged -= Item_OnSelectedChanged;
                }
            }
        }
    }
}
