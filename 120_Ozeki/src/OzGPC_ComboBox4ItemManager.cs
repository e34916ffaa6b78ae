/*
 * A combo box whose options are the items of an item manager. Each option's label is built from
 * the item's properties marked with OzA_ComboOption, found by reflection. The options are rebuilt
 * whenever the manager's item count changes, and the current selection is restored by item ID.
 * Selection flows between the option list and the typed Value property. The reserved value
 * "nulloption" stands for "no item". A hyperlink hint and a create-item form can be hosted in the
 * control, and disposing the control releases both.
 */
using System;
using Ozeki;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
namespace Ozeki
{
    [OzA_Model(typeof(OzGPC_ComboBox4ItemManager_Model), "ComboBox4ItemManager")]
    public class OzGPC_ComboBox4ItemManager<T> : OzGPC_ComboBox<T> where T : OzManagedItem, new()
    {
        /// <summary>
        /// Reflected properties that carry OzA_ComboOption; they drive every option label. When
        /// this is null or empty, FillOptions shows only a placeholder option.
        /// </summary>
        protected List<PropertyInfo> _propsWithComboOption;
        public OzItemManager<T> Manager { get; private set; }

        /// <summary>
        /// An explicitly assigned value; while it is null, Value falls back to the selected
        /// option's item.
        /// </summary>
        private T _value;

        public Type TypeSelector { get; protected set; }
        /// <summary>
        /// The create-new link built by getCreateNewHyperLink. It gets first chance at ajax updates
        /// and is disposed on IndexB and Dispose.
        /// </summary>
        private OzGPC hyperLink;
        private OzGPC_CreateItemInGeneratedForm<T> _defaultType;

        public new OzGPC_ComboBox4ItemManager_Model Model { get { return base.Model as OzGPC_ComboBox4ItemManager_Model; } }

        public new T Value
        {
            // An explicit value wins. Otherwise the selected option's Object is cast with "as", so
            // an option holding no T gives null.
            get => _value == null ? SelectedOption?.Object as T : _value;
            
            set
            {
                // Assigning also moves the selection, either by item ID or to the reserved
                // "nulloption" value, so list and property stay in step.
                this._value = value;
                if (_value != null)
                {
                    SetSelected(_value.ID);
                    return;
                }
                if (_value == null)
                {
                    SetSelected("nulloption");
                }
            }
        }

        /// <summary>
        /// Compares labels exactly and writes IsSelected on every option. Non-matching options are
        /// deselected, and each option whose label matches is selected, so duplicate labels end up
        /// all selected.
        /// </summary>
        public void SetSelectedByLabel(string label)
        {
            foreach (var option in Options)
            {
                option.IsSelected = option.Label == label;
            }
        }

        #region Methodsew
        /// <summary>
        /// Manager item count changed: rebuild the list, then reselect the explicit value by ID,
        /// since FillOptions alone only restores the previously selected option.
        /// </summary>
        private void Manager_OnItemCountChanged(object sender, EventArgs e)
        {
            FillOptions();
            if (_value != null)
            {
                SetSelected(_value.ID);
            }
            Refresh();
        }

        /// <summary>
        /// Gathers T's public properties plus those of each extra type, and keeps the ones carrying
        /// OzA_ComboOption, inherited attributes included.
        /// </summary>
        private List<PropertyInfo> GetPropsWithComboAttr(params Type[] types)
        {
            List<PropertyInfo> propsWithCombo = new List<PropertyInfo>();
            List<PropertyInfo> props = typeof(T).GetProperties().ToList();
            foreach (var type in types)
            {
                props.AddRange(type.GetProperties().ToList());
            }
            _propsWithComboOption = new List<PropertyInfo>();
            foreach (var prop in props)
            {
                object[] comboAttr = prop.GetCustomAttributes(typeof(OzA_ComboOption), true);
                if (comboAttr.Length > 0)
                {
                    propsWithCombo.Add(prop);
                }
            }
            return propsWithCombo;
        }

        /// <summary>
        /// Builds a label from the attributed properties in ascending Order. Normal values are
        /// joined with ", " and ExtraInfo values go in parentheses. For example, Name "Alice"
        /// (order 1), City "Rome" (order 2) and ExtraInfo Phone "123" give "Alice, Rome (123)".
        /// </summary>
        protected string getComboLabel(List<PropertyInfo> propsWithComboOption, T item)
        {
            string label = "";
            string extraInfo = "";

            foreach (PropertyInfo prop in propsWithComboOption.OrderBy(x => x.GetCustomAttribute<OzA_ComboOption>().Order))
            {
                var declaringType = prop.DeclaringType;
                var itemType = item.GetType();
                object[] objprsAttr = prop.GetCustomAttributes(typeof(OzA_ComboOption), true);
                // Properties from extra types apply only to items whose runtime type derives from
                // the declaring type, so unrelated properties are skipped.
                if (objprsAttr.Length > 0 && declaringType.IsAssignableFrom(itemType))
                {
                    string value = string.Empty;
                    if (prop.GetValue(item, null) != null)
                        value = prop.GetValue(item, null).ToString();

                    var comboOptionPropertyOrder = (OzA_ComboOption)objprsAttr[0];
                    if (comboOptionPropertyOrder.ExtraInfo)
                    {
                        // Null or empty values add no separator, so missing fields leave no stray
                        // commas.
                        if (extraInfo.Length > 0 && !string.IsNullOrEmpty(value))
                        {
                            extraInfo += ", ";
                        }
                        extraInfo += value;
                    }
                    else
                    {

                        if (label.Length > 0 && !string.IsNullOrEmpty(value))
                        {
                            label += ", ";
                        }
                        label += value;
                    }
                }
            }

            // With only ExtraInfo values, these become the whole label without parentheses.
            if (string.IsNullOrEmpty(label))
            {
                label = extraInfo;
            }
            else if (!string.IsNullOrEmpty(extraInfo))
            {
                label += " (" + extraInfo + ")"; // Having extra info in label
            }

            // When no attributed property yields text, a named item falls back to its Name.
            // Otherwise the label stays empty.
            if (string.IsNullOrEmpty(label))
            {
                var mit = item as OzManagedItemWithName;
                if (mit != null)
                {
                    label = mit.Name;
                }
            }
            return label;
        }

        /// <summary>
        /// Finds the option by reference equality on its Object and returns false when none holds
        /// this item. After removal, the selected index and value are recalculated.
        /// </summary>
        public bool TryRemove(T option)
        {
            var optionToRemove = Options.FirstOrDefault(x => x.Object == option);
            if (optionToRemove == null)
            {
                return false;
            }

            Options.Remove(optionToRemove);

            SetSelectedIndexAndValue();

            return true;
        }

        /// <summary>
        /// A T is assigned directly. Anything else goes through Convert.ChangeType, so a null input
        /// becomes null and clears the selection. A failed conversion also clears it and logs the
        /// error.
        /// </summary>
        public override void SetValue(object value)
        {
            if (value is T)
            {
                this.Value = (T)value;
            }
            else
            {
                try
                {
                    this.Value = (T)Convert.ChangeType(value, typeof(T));
                }
                catch (Exception e)
                {
                    this.Value = null;
                    OzLogger.Log(LogSourceGPC, LogLevel.Error, $"Cannot change type from {value.GetType()} to {typeof(T)}. Reason: {e.Message}");
                }
            }
        }
        /// <summary>
        /// Maps an option value back to an item. "nulloption" parses successfully to null; any
        /// other string must match an item ID in the manager, or parsing fails.
        /// </summary>
        public override bool TryParse(OzHttpRequestParams request, object sender, string from, out object to)
        {
            if ("nulloption" == from)
            {
                to = null;
                return true;
            }

            to = Manager.FirstOrDefault(x => x.ID == from);

            if (to == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The null option is recognised by its label first, then an item attached to the option is
        /// used. Only options without an item are resolved by parsing their value, with no request
        /// available.
        /// </summary>
        protected override void SelectValue(OzGPC_Option option)
        {
            if (NullOptionName != null && option.Label == NullOptionName)
            {
                Value = null;
                return;
            }
            if (option.Object != null)
            {
                var val = (T)option.Object;
                Value = val;
                return;
            }
            object result;
            bool success = TryParse(null, null, option.Value, out result);
            if (success)
            {
                if (result is T)
                {
                    Value = (T)result;
                }
                else if (result == null)
                {
                    Value = null;
                }
            }
        }

        #endregion Methods
        #region Constructors
        /// <summary>
        /// A name-only combo box has no manager and no label properties.
        /// </summary>
        public OzGPC_ComboBox4ItemManager(string name) : base(name, null)
        {
            _propsWithComboOption = new List<PropertyInfo>();
            this.Manager = null;
        }

        /// <summary>
        /// Extra types add their attributed properties to the labels of items derived from them.
        /// </summary>
        public OzGPC_ComboBox4ItemManager(OzItemManager<T> manager, string name = "", params Type[] types)
        {
            Init(manager, name, types);
            FillOptions();
        }

        /// <summary>
        /// The filter is stored by FillOptions and reapplied on every later rebuild.
        /// </summary>
        public OzGPC_ComboBox4ItemManager(OzItemManager<T> manager, Expression<Func<T, bool>> filterExpression, string name = "", string nullOptionValue = null)
            : base(name, nullOptionValue)
        {
            Init(manager, name);
            FillOptions(filterExpression);
        }

        public OzGPC_ComboBox4ItemManager(OzItemManager<T> manager, string name = "", string nullOptionValue = null, Type typeSelector = null)
            : base(name,nullOptionValue)
        {
            Init(manager, name);
            FillOptions();
            // Stored after filling. Only CreateType reads it, choosing which type the create form
            // offers.
            this.TypeSelector = typeSelector;
        }

        /// <summary>
        /// Sets the layout class and the display name, which defaults to T's name. Without a
        /// manager, nothing is subscribed and no label properties are collected, so the list holds
        /// only the placeholder.
        /// </summary>
        private void Init(OzItemManager<T> manager, string name, params Type[] types)
        {
            Model.Class = "OzDefaultVerticalListMax";
            if (string.IsNullOrEmpty(name))
            {
                Name = typeof(T).Name;
            }
            else
            {
                Name = name;
            }
            if (manager == null)
            {
                return;
            }

            Manager = manager;
            // Subscribing here is what keeps the options in step with the manager; Dispose removes
            // this handler.
            Manager.OnItemCountChanged += Manager_OnItemCountChanged;
            _propsWithComboOption = GetPropsWithComboAttr(types);
        }
        #endregion Constructors

        public override void Dispose()
        {
            // Checked once before and once inside the lock, so concurrent calls dispose only once.
            if (IsDisposed)
            {
                return;
            }
            lock (SYNC)
            {
                if (IsDisposed)
                {
                    return;
                }
                if (Manager != null)
                {
                    // Unsubscribing keeps the manager from calling back into a disposed control.
                    Manager.OnItemCountChanged -= Manager_OnItemCountChanged;
                }

                disposeDefaultType();
                disposeHyperlink();

                base.Dispose();
            }
        }

        private void disposeHyperlink()
        {
            if (hyperLink == null)
            {
                return;
            }
            hyperLink.Dispose();
            hyperLink = null;
        }

        private void disposeDefaultType()
        {
            if (_defaultType == null)
            {
                return;
            }
            _defaultType.Dispose();
            _defaultType = null;
        }

        /// <summary>
        /// Disposes each option before clearing, because the list owns its options.
        /// </summary>
        private void clearOptions()
        {
            foreach (var option in Options)
            {
                if (option != null)
                {
                    option.Dispose();
                }
            }
            Options.Clear();
        }
        public Expression<Func<T, bool>> Filter { get; set; }
        /// <summary>
        /// Remembers the selected option's value first, because clearOptions disposes every option.
        /// </summary>
        protected override void FillOptions(Expression<Func<T, bool>> filter = null)
        {
            if (filter != null)
            {
                Filter = filter;
            }

            filter = Filter;
            var selectedOption = Options.Find(new Predicate<OzGPC_Option>(item => item.IsSelected));
            string selectedValue = string.Empty;

            if (selectedOption != null)
            {
                selectedValue = selectedOption.Value;
            }
            clearOptions();

            // Without label properties, there is one "- Please select -" option with the reserved
            // "nulloption" value and no items.
            if (_propsWithComboOption == null || _propsWithComboOption.Count <= 0)
            {
                AddEmptyManagerOption();
                return;
            }

            AddNullOption();
            // Queries all items, then applies the filter in memory.
            List<T> list = Manager.Select().Query();
            if (filter != null)
            {
                list = list.AsQueryable().Where(filter).ToList();
            }

            List<OzGPC_Option> toSort = new List<OzGPC_Option>();

            foreach (T item in list)
            {
                // An option is selected again only if its ID equals the previously selected value.
                bool selected = !String.IsNullOrEmpty(selectedValue) && item.ID == selectedValue;
                OzGPC_Option gpc_option = new OzGPC_Option(getComboLabel(_propsWithComboOption, item), item.ID, item, selected)
                {
                    CustomData = "data-itemtype='" + item.EntityDescription.NiceTypeName + "'"
                };

                toSort.Add(gpc_option);
            }
            // Options are added sorted by label, after the null option.
            foreach (var item in toSort.OrderBy(x => x.Label))
            {
                AddOption(item);
            }
        }

        private void AddEmptyManagerOption()
        {
            AddOption(new OzGPC_Option("- Please select -", "nulloption", false));
        }

        /// <summary>
        /// An item unknown to the manager is added to it first. If an option with its ID then
        /// already exists, nothing more is added. Otherwise a new option is appended, carrying the
        /// ID but no Object.
        /// </summary>
        public void AddOption(T item)
        {
            if (!Manager.ContainsKey(item.ID))
            {
                Manager.Add(item);
                if (ContainsOptionValue(item.ID))
                {
                    return;
                }
            }
            AddOption(new OzGPC_Option(getComboLabel(_propsWithComboOption, item), item.ID, false));
        }

        /// <summary>
        /// Drops any earlier link and renders with an empty hint.
        /// </summary>
        public override void IndexB(OzHttpRequestParams requestParams)
        {
            disposeHyperlink();

            Model.Hint = new OzGPC_Null();
            base.IndexB(requestParams);
        }
        /// <summary>
        /// Uses the manager's own create link when it has a non-empty URL, and the in-form create
        /// link otherwise. The result is kept in hyperLink so ajax updates and disposal reach it.
        /// </summary>
        protected virtual OzGPC getCreateNewHyperLink()
        {
            OzItemManager_CreateNewItemLink info = Manager.GetCreateNewItemLink();

            if (info != null && !String.IsNullOrEmpty(info.Link))
            {
                hyperLink = new OzGPC_Hyperlink(info.Link, info.Label);
            }
            else
            {
                hyperLink = new OzGPC_CreateNewItemLinkInGeneratdForm<T>(this);
            }

            return hyperLink;
        }

        /// <summary>
        /// Replaces any earlier create form. The new form's constructor swaps itself into the
        /// enclosing container.
        /// </summary>
        public void CreateType(OzHttpRequestParams r)
        {
            disposeDefaultType();

            _defaultType = new OzGPC_CreateItemInGeneratedForm<T>(Manager, TypeSelector, r);
        }

        public override bool IndexAjax_UpdateRequestedByID(OzHttpRequestParams request)
        {
            // The hyperlink gets first chance to handle the update; only when it declines does the
            // base control handle it.
            if (hyperLink != null)
            {
                bool res = hyperLink.IndexAjax_UpdateRequestedByID(request);
                if (res)
                {
                    return res;
                }
            }

            return base.IndexAjax_UpdateRequestedByID(request);
        }
    }

    /// <summary>
    /// The render model: wraps the filter, the option markup and the hint in a div with the model's
    /// class.
    /// </summary>
    public class OzGPC_ComboBox4ItemManager_Model : OzGPC_ComboBox_Model
    {
        public OzGPC Hint;
        public OzGPC Filter;

        public override bool IndexChildren(Func<OzGPC, bool> function)
        {
            // Filter is visited before the options, and the search stops at the first child that
            // returns true.
            if (IndexChildren(Filter, function))
            {
                return true;
            }
            
            return IndexChildren(Options, function);
        }

        public override string GetHTML(OzHttpRequestParams req = null)
        {
            string options = base.GetHTML(req);

            var sb = new StringBuilder();
            sb.Append($"<div Class=\"{Class}\">");
            if (Filter != null)
            {
                Append(sb, Filter, req);
            }
            // The option markup is emitted only when there are options.
            if (Options.Count > 0)
            {
                sb.Append(options);
            }
            if (Hint != null)
            {
                Append(sb, Hint, req);
            }
            sb.Append(@"</div>");
            return sb.ToString();
        }
    }
}
