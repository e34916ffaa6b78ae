using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    /// <summary>
    /// Edits a collection one row per item: each row is a TItem input with a remove button, and a
    /// last blank row with an Add button takes a new item. On post every row is read by its own
    /// input and the results are handed to ParseCollectionItems, which builds the property value.
    /// </summary>
    public class OzGPC_Collection<TItem> : OzGPC_List, IOzInputCollection
        where TItem : OzGPC, IOzInputCollection, new()
    {
        const string REMOVE = "X";
        const string ADD = "Add";

        private readonly string _itemName;
        private OzPropertyTreeItem _ex;
        private readonly List<Row> _rows = new List<Row>();

        class Row
        {
            public TItem Input;
            public OzGPC_Button Button;
            public OzGPC_List Line;
        }

        public string Name { get; set; }

        /// <summary>
        /// itemName labels the rows ("Field 1", "Field 2" ...).
        /// </summary>
        public OzGPC_Collection(string itemName)
        {
            _itemName = itemName;
        }

        /// <summary>
        /// Builds the property value from the items the rows returned.
        /// </summary>
        protected virtual object ParseCollectionItems(List<object> collectionItems)
        {
            return collectionItems;
        }

        public void SetValue(object item, OzPropertyTreeItem ex)
        {
            _ex = ex;
            clearRows();
            IEnumerable items = item as IEnumerable;
            if (items != null)
            {
                foreach (object element in items)
                    addRow(element, REMOVE);
            }
            addRow(null, ADD);
        }

        /// <summary>
        /// Every row but the trailing blank one gives an item.
        /// </summary>
        public bool TryParse(OzHttpRequestParams request, object sender, Dictionary<string, string> from, object obj, OzPropertyTreeItem reflection, out object to, List<OzInvalidValue> invalidValues)
        {
            var items = new List<object>();
            foreach (Row row in _rows.ToList())
            {
                if (row.Button.Label != REMOVE) continue;
                object item;
                if (!row.Input.TryParse(request, sender, from, obj, reflection, out item, invalidValues))
                {
                    to = null;
                    return false;
                }
                items.Add(item);
            }
            to = ParseCollectionItems(items);
            return true;
        }

        public void SetValueOfObject(Dictionary<string, string> from, object obj, OzPropertyTreeItem reflection)
        {
        }

        /// <summary>
        /// The row's input is named and labelled by its number; the shared form attribute is set
        /// for the call and restored afterwards.
        /// </summary>
        private void addRow(object element, string buttonLabel)
        {
            var row = new Row { Input = new TItem(), Button = new OzGPC_Button(), Line = new OzGPC_List { Orientation = OzListItemType.Horizontal, ItemDistance = "5px" } };
            if (_ex != null && _ex.FormAttr != null)
            {
                string name = _ex.FormAttr.Name, label = _ex.FormAttr.Label;
                _ex.FormAttr.Name = name + _rows.Count;
                _ex.FormAttr.Label = _itemName + " " + (_rows.Count + 1);
                row.Input.SetValue(element, _ex);
                _ex.FormAttr.Name = name;
                _ex.FormAttr.Label = label;
            }
            row.Button.Label = buttonLabel;
            row.Button.JS.OnClick += Button_OnClick;
            row.Line.AddItems(row.Input, row.Button);
            _rows.Add(row);
            Add(row.Line);
        }

        /// <summary>
        /// X removes its row; Add keeps the blank row as an item and adds a new blank row.
        /// </summary>
        private void Button_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            Row row = _rows.FirstOrDefault(r => r.Button == sender);
            if (row == null) return;
            if (row.Button.Label == REMOVE)
            {
                row.Button.JS.OnClick -= Button_OnClick;
                _rows.Remove(row);
                Remove(row.Line, true);
            }
            else
            {
                row.Button.Label = REMOVE;
                addRow(null, ADD);
            }
            Refresh();
        }

        private void clearRows()
        {
            foreach (Row row in _rows)
                row.Button.JS.OnClick -= Button_OnClick;
            _rows.Clear();
            Clear(true);
        }

        public override void Dispose()
        {
            if (IsDisposed)
                return;
            lock (SYNC)
            {
                if (IsDisposed)
                    return;
                foreach (Row row in _rows)
                    row.Button.JS.OnClick -= Button_OnClick;
                _rows.Clear();
                base.Dispose();
            }
        }
    }
}
