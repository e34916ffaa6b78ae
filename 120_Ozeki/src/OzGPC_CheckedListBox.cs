/*
 * Renders one checkbox row per item of a selection's source, sorted by name, and checks the box
 * when the item is already selected. It also turns the posted checkbox values back into a new
 * selection. SetValue(object, OzPropertyTreeItem) must run before the dictionary TryParse, because
 * it fills the map from checkbox names to items that parsing reads. The other SetValue and
 * SetValueOfObject overloads do nothing, and the string TryParse hands the posted text back
 * unchanged.
 */
using Ozeki;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Ozeki.Maintainance;

namespace Ozeki
{
    /// <summary>
    /// List of checkboxes for selecting managed items.
    /// </summary>
    public class OzGPC_CheckedListBox<T, X> : OzGPC_List, IOzInputCollection
        where T : OzItemManagerSelection<X>
        where X : OzManagedItemWithName, new()
    {

        /// <summary>
        /// The selection being shown. Its SelectionSource is also passed to the constructor of the
        /// parsed result.
        /// </summary>
        private OzItemManagerSelection<X> _selectedItems;
        /// <summary>
        /// Maps each checkbox name to the item that checkbox stands for. Init fills it, TryParse
        /// reads it and Dispose clears it.
        /// </summary>
        private Dictionary<string, OzManagedItemWithName> _lines;

        public string Name { get; set; }

        public OzGPC_CheckedListBox()
        {
            this.ItemDistance = "5px";
        }

        public OzGPC_CheckedListBox(OzItemManagerSelection<X> itemList) : this()
        {
            _selectedItems = itemList;
        }

        protected virtual void Init(OzItemManagerSelection<X> itemList, OzPropertyTreeItem ex)
        {
            _selectedItems = itemList;
            _lines = new Dictionary<string, OzManagedItemWithName>();
            this.Clear(false);
            foreach (X item in itemList.SelectionSource.Select().OrderBy(x => x.Name).Query())
            {
                addOption(item, ex);
            }
        }

        private void addOption(X x, OzPropertyTreeItem ex)
        {
            OzGPC_CheckBox cb = new OzGPC_CheckBox();
            
            string pwname = String.Empty;
            if (ex.ParentDescription != null && ex.ParentDescription.FormAttr != null && ex.ParentDescription.FormAttr.Name != null)
            {
                pwname = ex.ParentDescription.FormAttr.Name;
            }

            // The name joins the parent form name, the field's form name and the checkbox ID. For
            // "User", "Groups" and "c12" it is "UserGroupsc12", the key that the posted value
            // arrives under.
            cb.Name = pwname + ex.FormAttr.Name + cb.ID;

            if (_selectedItems.ContainsKey(x.ID))
            {
                cb.Check();
            }
            _lines.Add(cb.Name, x);

            OzGPC_List content = new OzGPC_List();
            content.Orientation = OzListItemType.Horizontal;
            content.ItemDistance = "8px";
            string label = x.Name;
            content.AddItems(cb, new OzGPC_Label(label));
            this.Add(content);
        }

        public void SetValue(object item, OzPropertyTreeItem ex)
        {
            // A value that is not a selection of X becomes null here, and Init then fails on it.
            OzItemManagerSelection<X> selectedItems = item as OzItemManagerSelection<X>;
            Init(selectedItems, ex);
        }

        public void SetValue(object value)
        {
        }

        public void SetValueOfObject(Dictionary<string, string> from, object obj, OzPropertyTreeItem reflection)
        {
        }

        public bool TryParse(OzHttpRequestParams request, object sender, string from, out object to)
        {
            to = from;
            return true;
        }

        public bool TryParse(OzHttpRequestParams request, object sender, Dictionary<string, string> from, object obj, OzPropertyTreeItem reflection, out object to, List<OzInvalidValue> invalidValues)
        {
            var requestValues = from.Where(e => _lines.Any(p => p.Key == e.Key));

            // T needs a public constructor that takes the selection source. The parsed result is a
            // new T built from the same source as the shown selection.
            T retVal = Activator.CreateInstance(typeof(T), new object[] { _selectedItems.SelectionSource }) as T;
            foreach (var item in _lines)
            {
                // Every checkbox name must be present in the posted values, or First throws. A
                // value counts as checked only when it reads "true", ignoring case.
                if (requestValues.First(i => i.Key == item.Key).Value.ToLower() == "true")
                {
                    retVal.Add(item.Value as X);
                }
            }
            to = retVal;
            return true;
        }
        public override void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }
            // IsDisposed is checked again inside the lock so that two concurrent calls do not both
            // run the cleanup.
            lock (SYNC)
            {
                if (IsDisposed)
                {
                    return;
                }
                if (_lines != null)
                {
                    _lines.Clear();
                }
                base.Dispose();
            }
        }
    }
}
