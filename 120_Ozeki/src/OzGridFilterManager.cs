using System;
using System.Linq.Expressions;

namespace Ozeki
{
    /// <summary>
    /// Holds the grid's item filter (paging, order, search and conditions) and the filter combos
    /// shown in the grid header.
    /// </summary>
    public class OzGridFilterManager<T> : IDisposable where T : OzManagedItem, new()
    {
        private OzGPC_Grid<T> _grid;

        public OzItemFilter<T> Filter { get; private set; }

        /// <summary>
        /// The row checkbox column; Visible shows it.
        /// </summary>
        public OzVisibility? CheckBoxesVisible { get; set; }

        public OzGridFilterManager(OzGPC_Grid<T> grid, OzEntityDescription entityDescription)
        {
            _grid = grid;
            Filter = new OzItemFilter<T>();
            var header = entityDescription?.Attribute<OzA_ListHeader>() ?? new OzA_ListHeader();
            CheckBoxesVisible = header.CheckBoxVisible;
        }

        /// <summary>
        /// Adds a combo of the items of manager to the header; choosing one lists only the rows whose
        /// selected value is that item, and the empty option (labelled nullOptionText) lists all.
        /// </summary>
        public OzGPC_ComboBox4ItemManager<TValue> AddComboGenericFilter<TValue>(OzItemManager<TValue> manager, Expression<Func<T, TValue>> selector, string nullOptionText)
            where TValue : OzManagedItem, new()
        {
            var combo = new OzGPC_ComboBox4ItemManager<TValue>(manager, "", nullOptionText);
            Func<T, TValue> get = selector.Compile();
            Expression<Func<T, bool>> condition = null;
            combo.OnInputValueChanged += (sender, e) =>
            {
                if (condition != null) Filter.Remove(condition);
                condition = null;
                TValue chosen = e.Item;
                if (chosen != null)
                {
                    condition = x => Equals(get(x), chosen);
                    Filter.Add(condition);
                }
                Filter.Start = 0;
                _grid?.GenerateTable(true);
            };
            _grid.Model.FilterForm?.Add(combo);
            return combo;
        }

        /// <summary>
        /// The line number column (column 1); Hidden leaves it out of the header and the rows.
        /// </summary>
        public OzVisibility IndexVisible
        {
            get { return Filter.HiddenColumnsIndexes.Contains(1) ? OzVisibility.Hidden : OzVisibility.Visible; }
            set
            {
                if (value == OzVisibility.Hidden) HideColumns(1);
                else Filter.HiddenColumnsIndexes.Remove(1);
            }
        }

        /// <summary>
        /// Leaves the column at index out of the header and the rows: 0 is the checkbox column,
        /// 1 the line number, 2 and on the listed properties.
        /// </summary>
        public void HideColumns(int index)
        {
            if (!Filter.HiddenColumnsIndexes.Contains(index)) Filter.HiddenColumnsIndexes.Add(index);
        }

        /// <summary>
        /// Adds a combo of the values of enum TEnum to the header; choosing one lists only the rows
        /// whose selected value is that value, and the empty option (labelled nullOptionText) lists all.
        /// Adds a combo (labelled label) of the distinct values selector reads from the items; choosing
        /// one lists only the rows with that value, the empty option lists all.
        /// </summary>
        public OzGPC_ComboBox AddComboGenericFilter<TValue>(string label, Expression<Func<T, TValue>> selector)
        {
            var combo = new OzGPC_ComboBox(label, label);
            Func<T, TValue> get = selector.Compile();
            IEnumerable<T> items = (IEnumerable<T>)_grid?.ItemManager ?? Enumerable.Empty<T>();
            foreach (string value in items.Select(get).Where(x => x != null).Select(x => x.ToString()).Distinct().OrderBy(x => x).ToList())
            {
                combo.AddOption(value);
            }
            Expression<Func<T, bool>> condition = null;
            combo.OnInputValueChanged += (sender, e) =>
            {
                if (condition != null) Filter.Remove(condition);
                condition = null;
                string chosen = e.Item;
                if (!string.IsNullOrEmpty(chosen))
                {
                    condition = x => get(x) != null && get(x).ToString() == chosen;
                    Filter.Add(condition);
                }
                Filter.Start = 0;
                _grid?.GenerateTable(true);
            };
            _grid.Model.FilterForm?.Add(combo);
            return combo;
        }

        /// <summary>
        /// Adds a combo of the values of the enum selector reads; choosing one lists only the rows
        /// with that value, the empty option (labelled nullOptionText) lists all.
        /// </summary>
        public OzGPC_ComboBox_Enum<TEnum?> AddComboEnumFilter<TEnum>(Expression<Func<T, TEnum>> selector, string nullOptionText)
            where TEnum : struct, Enum
        {
            var combo = new OzGPC_ComboBox_Enum<TEnum?>("", null, nullOptionText);
            Func<T, TEnum> get = selector.Compile();
            Expression<Func<T, bool>> condition = null;
            combo.OnInputValueChanged += (sender, e) =>
            {
                if (condition != null) Filter.Remove(condition);
                condition = null;
                TEnum? chosen = e.Item;
                if (chosen.HasValue)
                {
                    TEnum value = chosen.Value;
                    condition = x => get(x).Equals(value);
                    Filter.Add(condition);
                }
                Filter.Start = 0;
                _grid?.GenerateTable(true);
            };
            _grid.Model.FilterForm?.Add(combo);
            return combo;
        }

        /// <summary>
        /// Adds a date filter with its label; a change of its date lists the grid again.
        /// </summary>
        public OzGridFilterDatetime<T> AddDatetimeFilter(string label, OzGridFilterDatetime<T> filter)
        {
            filter.OnFilterChanged += (sender, e) => _grid?.GenerateTable(true);
            _grid.Model.FilterForm?.Add(new OzGPC_Label(label));
            _grid.Model.FilterForm?.Add(filter);
            return filter;
        }

        /// <summary>
        /// Adds a checkbox filter of type TFilter over the key predicate reads; its changes list the
        /// grid again.
        /// </summary>
        public TFilter AddMultiCheckbox<TFilter, TKey>(Expression<Func<T, TKey>> predicate, string label)
            where TFilter : OzGridFilterMultiCheckbox<T, TKey>
        {
            var filter = (TFilter)Activator.CreateInstance(typeof(TFilter), Filter, _grid.ItemManager, predicate, label);
            filter.OnFilterChanged += (sender, e) => _grid?.GenerateTable(true);
            _grid.Model.FilterForm?.Add(filter);
            return filter;
        }

        public void Dispose()
        {
            Filter?.Dispose();
            _grid = null;
        }

        /// <summary>
        /// As the combo above, over the items of manager (the default manager of TValue when it is
        /// null) that itemFilter lets through (all of them when it is null).
        /// </summary>
        public OzGPC_ComboBox4ItemManager<TValue> AddComboGenericFilter<TValue>(OzItemManager<TValue> manager, Expression<Func<T, TValue>> selector, string nullOptionText, Expression<Func<TValue, bool>> itemFilter)
            where TValue : OzManagedItem, new()
        {
            manager ??= OzDefaultItemManagerList.GetDefaultItemManager<TValue>();
            if (itemFilter == null)
                return AddComboGenericFilter(manager, selector, nullOptionText);

            var combo = new OzGPC_ComboBox4ItemManager<TValue>(manager, itemFilter, "", nullOptionText);
            Func<T, TValue> get = selector.Compile();
            Expression<Func<T, bool>> condition = null;
            combo.OnInputValueChanged += (sender, e) =>
            {
                if (condition != null) Filter.Remove(condition);
                condition = null;
                TValue chosen = e.Item;
                if (chosen != null)
                {
                    condition = x => Equals(get(x), chosen);
                    Filter.Add(condition);
                }
                Filter.Start = 0;
                _grid?.GenerateTable(true);
            };
            _grid.Model.FilterForm?.Add(combo);
            return combo;
        }

        /// <summary>
        /// Adds a checkbox to the header: while it is checked only the rows matching condition are
        /// listed.
        /// </summary>
        public OzGridFilterCheckbox<T> AddCheckbox(string label, Expression<Func<T, bool>> condition, bool isChecked)
        {
            var checkbox = new OzGridFilterCheckbox<T>(Filter, label, condition, isChecked);
            checkbox.OnFilterChanged += (sender, e) =>
            {
                Filter.Start = 0;
                _grid?.GenerateTable(true);
            };
            _grid.Model.FilterForm?.Add(checkbox);
            return checkbox;
        }

        /// <summary>
        /// Adds a combo of row conditions to the header; choosing one lists the grid again.
        /// </summary>
        public OzGridFilterCombo_Expression<T> AddComboExpression(string label, OzGridFilterCombo_Expression<T> combo)
        {
            combo.OnFilterChanged += (sender, e) =>
            {
                Filter.Start = 0;
                _grid?.GenerateTable(true);
            };
            _grid.Model.FilterForm?.Add(combo);
            return combo;
        }
    }
}
