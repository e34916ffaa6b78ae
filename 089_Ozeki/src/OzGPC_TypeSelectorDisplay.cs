/*
 * Builds a vertical list with one clickable icon-and-name item per given type, and records each
 * item's type in a map. A click looks the sender up in that map and raises OnTypeSelected with the
 * type and the request. Dispose unhooks every item's handler and empties the map before calling
 * the base disposal.
 */
using System;
using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// The kinds a type selector offers, each with its icon and name; a click on one raises
    /// OnTypeSelected with that kind.
    /// </summary>
    public class OzGPC_TypeSelectorDisplay : OzGPC_List, IOzTypeSelected
    {
        public event EventHandler<OzTypeArgs> OnTypeSelected;

        /// <summary>
        /// Maps each item control to its type; every read and write happens under a lock on this
        /// map.
        /// </summary>
        private readonly Dictionary<OzGPC, Type> _items = new Dictionary<OzGPC, Type>();

        public OzGPC_TypeSelectorDisplay(List<Type> types)
        {
            Orientation = OzListItemType.Vertical;
            ItemDistance = "6px";
            AddClass("TypeSelectorDisplay");
            // A null list gives an empty selector with only its styling set.
            if (types == null)
                return;
            foreach (Type type in types)
            {
                OzGPC item = OzGPC_Image.CreateIconWithName(type);
                item.AddClass("TypeSelectorItem");
                item.JS.Script.InitScript(OzScriptType.OnClick);
                item.JS.OnClick += item_OnClick;
                lock (_items)
                    _items[item] = type;
                Add(item);
            }
        }

        private void item_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            Type type;
            lock (_items)
                if (!(sender is OzGPC item) || !_items.TryGetValue(item, out type))
                    return;
            // The event is raised after the lock is released, so handlers never run while holding
            // it.
            OnTypeSelected?.Invoke(this, new OzTypeArgs(type) { Request = e.Request });
        }

        public override void Dispose()
        {
            if (IsDisposed)
                return;
            lock (_items)
            {
                foreach (OzGPC item in _items.Keys)
                    item.JS.OnClick -= item_OnClick;
                _items.Clear();
            }
            base.Dispose();
        }
    }
}
