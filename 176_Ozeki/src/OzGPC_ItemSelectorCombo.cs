using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Ozeki
{
    /// <summary>
    /// Picks a list of items of a manager: a combo box of the manager's items, an Add button that
    /// puts the chosen item on the list, and the list of chosen items, each with a remove button.
    /// Each chosen item is posted as a hidden field named "&lt;Name&gt;_&lt;item ID&gt;", which
    /// TryParse turns back into the list.
    /// </summary>
    [OzA_Model(typeof(OzGPC_ItemSelectorCombo_Model), "ItemSelectorCombo")]
    public class OzGPC_ItemSelectorCombo<T> : OzGPC, IOzInputCollection where T : OzManagedItem, new()
    {
        public new OzGPC_ItemSelectorCombo_Model Model { get { return base.Model as OzGPC_ItemSelectorCombo_Model; } }

        public string Name { get; set; }

        /// <summary>The chosen items.</summary>
        public OzList<T> Value { get; set; }

        public OzItemManager<T> Manager { get; private set; }

        /// <summary>The items the combo offers.</summary>
        public Expression<Func<T, bool>> Filter { get; set; }

        public OzGPC_ComboBox4ItemManager<T> Combo { get; private set; }

        public OzGPC_Button Adder { get; private set; }

        public OzGPC_List ItemsList { get; private set; }

        public OzGPC_ItemSelectorCombo()
        {
            Value = new OzList<T>();
            Filter = x => true;
            Init(OzDefaultItemManagerList.GetDefaultItemManager<T>());
        }

        protected virtual void Init(OzItemManager<T> manager)
        {
            Manager = manager;
            Combo = new OzGPC_ComboBox4ItemManager<T>(manager, Filter);
            Adder = new OzGPC_Button("Add");
            Adder.JS.OnClick += Adder_OnClick;
            ItemsList = new OzGPC_List();
            Model.Combo = Combo;
            Model.Adder = Adder;
            Model.ItemsList = ItemsList;
        }

        /// <summary>
        /// The script run when the control is shown; the base runs none.
        /// </summary>
        protected virtual string GetOnload()
        {
            return null;
        }

        public override void IndexB(OzHttpRequestParams requestParams)
        {
            fillItemsList();
            OnLoad = GetOnload();
            base.IndexB(requestParams);
        }

        private void Adder_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            T item = Combo.Value;
            if (item == null || Value.Any(x => x.ID == item.ID))
                return;
            Value.Add(item);
            fillItemsList();
            ItemsList.Refresh();
        }

        /// <summary>
        /// One row per chosen item: its name, the hidden field that posts it and a remove button.
        /// </summary>
        private void fillItemsList()
        {
            ItemsList.Clear(true);
            foreach (T item in Value.ToList())
            {
                T current = item;
                var row = new OzGPC_List { Orientation = OzListItemType.Horizontal, ItemDistance = "5px" };
                var hidden = new OzGPC_HiddenInput(Name + "_" + current.ID, current.ID);
                var remove = new OzGPC_Button("X");
                remove.JS.OnClick += (s, e) =>
                {
                    Value.RemoveAll(x => x.ID == current.ID);
                    ItemsList.Remove(row, true);
                    ItemsList.Refresh();
                };
                row.AddItems(new OzGPC_Label(current.ToString()), hidden, remove);
                ItemsList.Add(row);
            }
        }

        public void SetValue(object item, OzPropertyTreeItem ex)
        {
            if (ex != null && ex.FormAttr != null && string.IsNullOrEmpty(Name))
                Name = ex.FormAttr.Name;
            Value = new OzList<T>();
            IEnumerable<T> items = item as IEnumerable<T>;
            if (items != null)
                Value.AddRange(items);
        }

        /// <summary>
        /// Every posted "&lt;Name&gt;_&lt;ID&gt;" field names a chosen item; IDs the manager no
        /// longer knows are dropped.
        /// </summary>
        public virtual bool TryParse(OzHttpRequestParams request, object sender, Dictionary<string, string> from, object obj, OzPropertyTreeItem reflection, out object to, List<OzInvalidValue> invalidValues)
        {
            var list = new OzList<T>();
            string prefix = Name + "_";
            foreach (KeyValuePair<string, string> field in from)
            {
                if (!field.Key.StartsWith(prefix))
                    continue;
                T item = Manager == null ? null : Manager[field.Key.Substring(prefix.Length)];
                if (item != null)
                    list.Add(item);
            }
            Value = list;
            to = list;
            return true;
        }

        public void SetValueOfObject(Dictionary<string, string> from, object obj, OzPropertyTreeItem reflection)
        {
        }

        public override void Dispose()
        {
            if (IsDisposed)
                return;
            lock (SYNC)
            {
                if (IsDisposed)
                    return;
                if (Adder != null)
                    Adder.JS.OnClick -= Adder_OnClick;
                base.Dispose();
            }
        }
    }

    /// <summary>
    /// Render state of OzGPC_ItemSelectorCombo: the filter (if any), the combo with its Add
    /// button, and the chosen items, in a div carrying the control's ID and class.
    /// </summary>
    public class OzGPC_ItemSelectorCombo_Model : OzGPC_Model
    {
        public OzGPC Filter { get; set; }
        public OzGPC Combo { get; set; }
        public OzGPC Adder { get; set; }
        public OzGPC ItemsList { get; set; }

        public override string GetHTML(OzHttpRequestParams req = null)
        {
            System.Text.StringBuilder b = new System.Text.StringBuilder();
            b.Append("<div id=\"").Append(ID).Append("\"");
            Append(b, Class);
            Append(b, Visibility);
            Append(b, CSS);
            Append(b, JS);
            b.Append(">");
            if (Filter != null) Append(b, Filter, req);
            if (Combo != null) Append(b, Combo, req);
            if (Adder != null) Append(b, Adder, req);
            if (ItemsList != null) Append(b, ItemsList, req);
            b.Append("</div>");
            return b.ToString();
        }

        public override bool IndexChildren(Func<OzGPC, bool> function)
        {
            return IndexChildren(Filter, function) || IndexChildren(Combo, function) ||
                   IndexChildren(Adder, function) || IndexChildren(ItemsList, function);
        }
    }
}
