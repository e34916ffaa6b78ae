/*
 * Keeps an ordered list of child components behind a lock and renders them inside one HTML
 * element, optionally followed by a style block that spaces the children apart. Every reader and
 * mutator checks _items for null before and again inside the lock, because Dispose sets it to
 * null; after that, reads return empty or zero and writes do nothing. GetHTML and IndexChildren
 * work on the snapshot from GetItemsCopy, so they hold no lock while calling into children.
 * Removal methods dispose a removed child only when its IsAutoDisposable is true.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    public class OzGPC_List_Model : OzGPC_Model
    {
        /// <summary>
        /// Null once Dispose has run; the null checks throughout treat that state as an empty list.
        /// </summary>
        protected List<OzGPC> _items;
        public OzListItemType Orientation;
        public string ItemDistance;
        public string TagName;
        /// <summary>
        /// Guards every access to _items except the Items property, whose callers work on the list
        /// without taking this lock.
        /// </summary>
        protected readonly object sync = new object();

        public OzGPC_List_Model()
        {
            _items = new List<OzGPC>();
        }

        /// <summary>
        /// The items themselves (not a copy), e.g. to sort them in place.
        /// </summary>
        public List<OzGPC> Items
        {
            get { return _items; }
        }

        public override string GetHTML(OzHttpRequestParams req = null)
        {
            List<OzGPC> copy = GetItemsCopy();
            // An empty TagName is replaced by "div" and stored back in the field, so later renders
            // reuse it.
            if (string.IsNullOrEmpty(TagName)) TagName = "div";

            var sb = new System.Text.StringBuilder();
            if (!string.IsNullOrEmpty(Prefix))
            {
                sb.Append(Prefix);
            }
            sb.Append("<" + TagName);
            if (!string.IsNullOrEmpty(ID)) Append(sb, "id=\"" + ID + "\"");
            Append(sb, Class);
            Append(sb, CSS);
            Append(sb, Enabled);
            Append(sb, Visibility);
            Append(sb, JS);
            Append(sb, CustomData);
            if (!string.IsNullOrEmpty(TitleAttribute)) Append(sb, "title='" + TitleAttribute + "'");
            sb.Append(">");
            // Children are rendered from the snapshot taken above, so a concurrent Add or Remove
            // does not change this pass.
            Append(sb, copy, req);

            //stretch style
            string stretchedStyle = null;
            // Spacing only matters between items, so zero or one item, or no ItemDistance,
            // produces no style at all.
            if (Count > 1 && !string.IsNullOrEmpty(ItemDistance))
            {
                // For a request that is not forcing a refresh, no style block is written here;
                // instead this list's ID is collected into the req.Styles entry keyed by
                // ItemDistance, created on first use, split by horizontal or vertical orientation,
                // so lists with the same distance share one entry.
                if (req != null && req.ForceRefresh == false)
                {
                    OzListStyle ListStyle;
                    if (req.Styles.TryGetValue(ItemDistance, out ListStyle) == false)
                    {
                        ListStyle = new OzListStyle();
                        req.Styles.Add(ItemDistance, ListStyle);
                    }

                    switch (Orientation)
                    {
                        case OzListItemType.Horizontal:
                        case OzListItemType.Horizontal_Stretched:
                        case OzListItemType.Horizontal_Flex:
                            ListStyle.Horizontal.Add(ID);
                            break;
                        case OzListItemType.Vertical:
                        case OzListItemType.Vertical_Stretched:
                        case OzListItemType.Vertical_Flex:
                            ListStyle.Vertical.Add(ID);
                            break;
                    }
                }
                else
                {
                    // Without a request, or when ForceRefresh is set, the style block is written
                    // inline just before the closing tag; an Orientation outside these six cases
                    // leaves stretchedStyle null, which StringBuilder.Append ignores.
                    switch (Orientation)
                    {
                        case OzListItemType.Horizontal:
                        case OzListItemType.Horizontal_Stretched:
                        case OzListItemType.Horizontal_Flex:
                            stretchedStyle = GetItemDistanceHorizontal();
                            break;
                        case OzListItemType.Vertical:
                        case OzListItemType.Vertical_Stretched:
                        case OzListItemType.Vertical_Flex:
                            stretchedStyle = GetItemDistanceVertical();
                            break;
                    }


                    sb.Append(stretchedStyle);
                }

            }

            sb.Append("</" + TagName + ">");

            if (!string.IsNullOrEmpty(Postfix))
            {
                sb.Append(Postfix);
            }

            return sb.ToString();
        }

        private string GetItemDistanceHorizontal()
        {
            string style = "margin-left: " + ItemDistance + ";";

            return GetStyle(style);
        }

        private string GetItemDistanceVertical()
        {
            string style = "margin-top: " + ItemDistance + ";";

            return GetStyle(style);
        }

        private string GetStyle(string style)
        {
            // Scopes the rule to this element's ID and applies it to each direct child that
            // follows a non-div sibling or a non-empty div, so the first child and a child after
            // an empty div get no margin. For ID "list1", horizontal, ItemDistance "2px", the rule
            // body is "margin-left: 2px;".
            var styleText = "<style> #" + ID + " > *:not(div) + *, #" + ID + " > div:not(:empty) + * " +
                   " { " + style + " } </style>";
            return styleText;
        }

        public override bool IndexChildren(Func<OzGPC, bool> function)
        {
            // Walks a snapshot, so the callback may add or remove items while the walk continues
            // over the items present at the call.
            List<OzGPC> copy = GetItemsCopy();
            return IndexChildren(copy, function);
        }

        public void Add(OzGPC value)
        {
            // The unlocked null check is a quick exit; the second check inside the lock catches a
            // Dispose that ran in between.
            if (_items == null) return;
            lock (sync)
            {
                if (_items == null) return;
                _items.Add(value);
            }
        }

        public void AddRange(IEnumerable<OzGPC> collection)
        {
            if (_items == null) return;

            lock (sync)
            {
                if (_items == null) return;
                _items.AddRange(collection);
            }
        }

        public void Insert(int index, OzGPC item)
        {
            if (_items == null) return;

            lock (sync)
            {
                if (_items == null) return;
                // An index past the end appends instead of throwing: with 3 items, Insert(5, x)
                // puts x at index 3. A negative index reaches List.Insert, which throws
                // ArgumentOutOfRangeException.
                if (index > _items.Count - 1)
                {
                    _items.Add(item);
                    return;
                }

                _items.Insert(index, item);
            }
        }

        public void Remove(OzGPC value, bool dispose = true)
        {
            if (_items == null) return;

            lock (sync)
            {
                if (_items == null) return;
                _items.Remove(value);

                // With dispose true, the default, value is disposed only if its IsAutoDisposable
                // is true.
                if (dispose)
                {
                    if (value.IsAutoDisposable)
                    {
                        value.Dispose();
                    }

                    value = null;
                }
            }
        }

        public bool Contains(OzGPC value)
        {
            if (_items == null) return false;

            lock (sync)
            {
                if (_items == null) return false;
                return _items.Contains(value);
            }
        }

        private int IndexOf(OzGPC value)
        {
            if (_items == null) return -1;

            lock (sync)
            {
                if (_items == null) return -1;
                return _items.IndexOf(value);
            }
        }

        public void Replace(OzGPC oldItem, OzGPC newItem)
        {
            if (_items == null) return;


            lock (sync)
            {
                if (_items == null) return;
                // Only the first match is swapped, and oldItem is not disposed; an absent oldItem
                // leaves the list unchanged.
                int index = _items.IndexOf(oldItem);
                if (index >= 0)
                {
                    _items[index] = newItem;
                }
            }
        }

        public virtual List<OzGPC> GetItemsCopy()
        {
            // Returns a new list holding the same item references, built under the lock; after
            // Dispose it is empty. Being virtual, a derived model can change what GetHTML and
            // IndexChildren see.
            if (_items == null) return new List<OzGPC>();

            lock (sync)
            {
                if (_items == null) return new List<OzGPC>();
                var copy = new List<OzGPC>(_items.Count);
                copy.AddRange(_items);
                return copy;
            }
        }

        public List<OzGPC> GetRange(int index, int count)
        {
            if (_items == null) return new List<OzGPC>();

            lock (sync)
            {
                if (_items == null) return new List<OzGPC>();
                // List.GetRange returns a shallow copy and throws when index or count fall outside
                // the list.
                return _items.GetRange(index, count);
            }
        }

        public void RemoveAt(int index)
        {
            if (_items == null) return;

            lock (sync)
            {
                if (_items == null) return;
                var len = _items.Count;
                // Out-of-range indexes, negative ones and any index on an empty list are ignored
                // silently rather than throwing.
                if (len > 0 && index < len && index >= 0)
                {
                    if (_items[index].IsAutoDisposable)
                    {
                        _items[index].Dispose();
                    }

                    _items.RemoveAt(index);
                }
            }
        }

        public void RemoveRange(int index, int count)
        {
            if (_items == null)
            {
                return;
            }

            lock (sync)
            {
                // A range running past the end is ignored entirely: with 4 items, RemoveRange(2,
                // 3) removes nothing.
                if (index + count > _items.Count)
                {
                    return;
                }

                // c walks from index to index + count - 1, disposing auto-disposable items and
                // clearing each slot before the whole block is removed in one call.
                for (int i = index + count, c = index; c < i; ++c)
                {
                    if (_items[c].IsAutoDisposable)
                    {
                        _items[c].Dispose();
                    }

                    _items[c] = null;
                }

                _items.RemoveRange(index, count);
            }
        }

        /// <summary>
        /// Read under the lock and 0 after Dispose; GetHTML uses it to decide whether spacing is
        /// needed.
        /// </summary>
        public int Count
        {
            get
            {
                if (_items == null)
                {
                    return 0;
                }

                lock (sync)
                {
                    if (_items == null) return 0;
                    return _items.Count;
                }
            }
        }

        public OzGPC Get(int index)
        {
            if (_items == null) return default(OzGPC);

            lock (sync)
            {
                if (_items == null) return default(OzGPC);
                // There is no range check here; the List indexer throws
                // ArgumentOutOfRangeException for a bad index.
                return _items[index];
            }
        }

        public void Set(int index, OzGPC value)
        {
            if (_items == null) return;

            lock (sync)
            {
                if (_items == null) return;
                // Unlike Replace, the displaced item is disposed when auto-disposable before the
                // new one takes its slot.
                if (_items[index].IsAutoDisposable)
                {
                    _items[index].Dispose();
                }

                _items[index] = value;
            }
        }

        public void RemoveById(string id, bool isDispose)
        {
            if (_items == null) return;

            lock (sync)
            {
                if (_items == null) return;
                // Only the first item with a matching ID is removed; Remove takes the same lock
                // again, which C# lock allows on the thread that already holds it.
                OzGPC gpc = _items.FirstOrDefault(x => x.ID == id);
                if (gpc == null) return;
                Remove(gpc, isDispose);
            }
        }

        public void Clear(bool isDispose = false)
        {
            if (_items == null) return;

            lock (sync)
            {
                if (_items == null) return;

                // By default Clear only empties the list; when disposing, null entries are
                // skipped.
                if (isDispose)
                {
                    foreach (var item in _items)
                    {
                        if (item != null && item.IsAutoDisposable == true)
                        {
                            item.Dispose();
                        }
                    }
                }

                _items.Clear();
            }
        }

        public void DisposeItems()
        {
            if (_items == null) return;

            lock (sync)
            {
                if (_items == null) return;

                foreach (var item in _items)
                {
                    if (item != null && item.IsAutoDisposable == true)
                    {
                        item.Dispose();
                    }
                }
                _items.Clear();
            }
        }

        public override void Dispose()
        {
            if (_items == null)
            {
                return;
            }

            // Auto-disposable children are disposed before _items is nulled, which switches every
            // member to its empty behaviour; a second Dispose returns at the null check and does
            // not reach base.Dispose again.
            Clear(true);
            _items = null;
            base.Dispose();
        }
    }
}
