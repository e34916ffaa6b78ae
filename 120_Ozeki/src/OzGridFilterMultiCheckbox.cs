using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Ozeki
{
    /// <summary>
    /// Grid filter with one checkbox per distinct key of the managed items (the key is read by
    /// predicate). Only rows whose key is checked are listed; with every box checked no condition is
    /// added. The condition is kept in the grid's item filter and replaced on every change, and
    /// OnFilterChanged tells the grid to list again.
    /// </summary>
    public class OzGridFilterMultiCheckbox<T, TKey> : OzGPC_List where T : OzManagedItem, new()
    {
        private readonly Func<T, TKey> _getKey;
        private Expression<Func<T, bool>> _expression;
        private OzGPC_Label _label;

        public event EventHandler OnFilterChanged;

        protected OzItemFilter<T> Filter { get; private set; }

        protected OzItemManager<T> Manager { get; private set; }

        /// <summary>
        /// The checkbox rows and any extra controls of derived filters.
        /// </summary>
        protected OzGPC_List Items { get; private set; }

        protected Dictionary<TKey, OzGPC_CheckBox> CheckList { get; private set; } = new Dictionary<TKey, OzGPC_CheckBox>();

        /// <summary>
        /// The keys not checked, in their text form.
        /// </summary>
        public List<string> UncheckedValues
        {
            get { return CheckList.Where(x => x.Value != null && !x.Value.Checked).Select(x => x.Key?.ToString()).ToList(); }
        }

        public OzGridFilterMultiCheckbox(OzItemFilter<T> filter, OzItemManager<T> manager, Expression<Func<T, TKey>> predicate, string label)
        {
            Filter = filter;
            Manager = manager;
            _getKey = predicate.Compile();
            Class = "GridFilterMultiCheckbox";
            _label = new OzGPC_Label(label);
            Items = new OzGPC_List() { Orientation = OzListItemType.Horizontal, ItemDistance = "2px" };
            AddItems(true);
            AddItems(_label, Items);
            if (Manager != null)
            {
                Manager.OnUpdated += Manager_OnUpdated;
            }
        }

        private void Manager_OnUpdated(object sender, OzArgsItemUpdate e)
        {
            var unchecked_values = UncheckedValues;
            ClearItems();
            AddItems();
            foreach (var item in CheckList)
            {
                if (unchecked_values.Contains(item.Key?.ToString())) item.Value.Checked = false;
            }
            Items.Refresh();
            ManagerModified();
        }

        /// <summary>
        /// One checkbox row per distinct key, in text order. init is true for the first build.
        /// </summary>
        protected virtual void AddItems(bool init = false)
        {
            IEnumerable<T> items = (IEnumerable<T>)Manager ?? Enumerable.Empty<T>();
            var keys = items.ToList().Where(x => x != null).Select(_getKey).Where(x => x != null).Distinct().OrderBy(x => x.ToString()).ToList();
            foreach (TKey key in keys)
            {
                OzGPC_CheckBox checkbox = createCheckbox(key, true, init);
                CheckList[key] = checkbox;
                Items.Add(CreateLabeledList(checkbox));
            }
        }

        protected virtual OzGPC_CheckBox createCheckbox(TKey item, bool isChecked = false, bool init = false)
        {
            var checkbox = new OzGPC_CheckBox(item.ToString(), isChecked);
            checkbox.OnInputValueChanged += Check_OnInputValueChanged;
            return checkbox;
        }

        /// <summary>
        /// The checkbox with its name as a label beside it.
        /// </summary>
        protected OzGPC CreateLabeledList(OzGPC_CheckBox checkbox)
        {
            var list = new OzGPC_List() { Orientation = OzListItemType.Vertical, ItemDistance = "5px" };
            list.AddItems(checkbox, new OzGPC_Label(checkbox.Name));
            return list;
        }

        protected void Check_OnInputValueChanged(object sender, OzAjaxUpdateArgs_WithItemT<bool> e)
        {
            OnFilterMethod();
            OnCheckInputValueChanged();
        }

        protected virtual void ClearItems()
        {
            foreach (var checkbox in CheckList.Values)
            {
                if (checkbox == null) continue;
                checkbox.OnInputValueChanged -= Check_OnInputValueChanged;
            }
            CheckList.Clear();
            Items?.Clear(true);
        }

        /// <summary>
        /// Replaces this filter's condition in the item filter and returns it; null when every key
        /// is checked.
        /// </summary>
        protected virtual Expression<Func<T, bool>> GetExpression()
        {
            if (_expression != null)
            {
                Filter.Remove(_expression);
                _expression = null;
            }
            var checkedKeys = new HashSet<TKey>(CheckList.Where(x => x.Value != null && x.Value.Checked).Select(x => x.Key));
            if (checkedKeys.Count == CheckList.Count)
            {
                return null;
            }
            Func<T, TKey> getKey = _getKey;
            _expression = x => checkedKeys.Contains(getKey(x));
            Filter.Add(_expression);
            return _expression;
        }

        /// <summary>
        /// Applies the checked state to the item filter and tells the grid.
        /// </summary>
        protected void OnFilterMethod()
        {
            GetExpression();
            Filter.Start = 0;
            OnFilterChanged.Raise(this, EventArgs.Empty);
        }

        protected virtual void OnCheckInputValueChanged()
        {
        }

        protected virtual void ManagerModified()
        {
        }

        public override void Dispose()
        {
            if (IsDisposed) return;
            lock (SYNC)
            {
                if (IsDisposed) return;
                if (Manager != null)
                {
                    Manager.OnUpdated -= Manager_OnUpdated;
                }
                ClearItems();
                base.Dispose();
            }
        }
    }
}
