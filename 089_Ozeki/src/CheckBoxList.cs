/*
 * Builds a table of checkboxes, one per enum value, collection item or integer in a range, laid
 * out a fixed number per row and optionally topped by a "Select all" box that checks or clears
 * every item at once. Each checkbox is named by its item's ToString text. SetValue ticks the boxes
 * whose names match the elements of a bound list. TryParse and SetValueOfObject go the other way,
 * turning checked names into list elements through the overridable AddParam. A second table class
 * builds its checkboxes from a string list, given up front or fetched by reflection from the bound
 * object each time SetValue runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    /// <summary>
    /// T is the list type of the bound property and U its element type. AddParam turns a checkbox
    /// name back into a U, so a subclass must override it to get anything but default(U).
    /// </summary>
    public class OzGPC_CheckBoxList<T, U> : OzGPC_Table, IOzInputCollection, IName where T : IList<U>
    {
        #region fields

        public string Name { get; set; }

        /// <summary>
        /// Holds the number of checked boxes as last set by CheckBoxAll or SetValue; individual
        /// clicks do not change it.
        /// </summary>
        int _checkCount = 0;
        /// <summary>
        /// Boxes per row, also used as the column span of the header row. It must be at least 1,
        /// since Init divides the item index by it and zero throws DivideByZeroException.
        /// </summary>
        readonly int _columns = 1;
        readonly bool _isallCheckBox = false;
        OzGPC_CheckBox _allCheckBox = null;

        List<OzGPC_CheckBox> _checkboxes = null;

        #endregion


        #region constructors & init

        /// <summary>
        /// Creates List of OzGPC_CheckBoxes from enum.
        /// </summary>
        public OzGPC_CheckBoxList(Type type, int columns = 1, bool isallcheckbox = false)
        {
            // Only enum types are accepted; any other Type throws before any row is built.
            if (!type.IsEnum)
            {
                throw new ArgumentException("The given type is not an enumeration.");
            }
            // The returned Array is an ICollection, so it feeds the same Init path as the
            // collection constructor, in the enum's value order.
            var enumValues = type.GetEnumValues();
            _columns = columns;
            _isallCheckBox = isallcheckbox;
            Init(enumValues);
        }

        /// <summary>
        /// Creates List of OzGPC_CheckBox from collection of items.
        /// </summary>
        public OzGPC_CheckBoxList(ICollection list, int columns = 1, bool isallcheckbox = false)
        {
            _columns = columns;
            _isallCheckBox = isallcheckbox;
            Init(list);
        }

        /// <summary>
        /// Creates list of CheckBoxes, where label are the numbers between the range.
        /// </summary>
        public OzGPC_CheckBoxList(int start, int end, int columns = 1, bool isallcheckbox = false)
        {
            // The count end + 1 - start makes both ends inclusive: 1 to 31 gives 31 items. end
            // equal to start - 1 gives no items, and a smaller end makes the count negative, which
            // Range rejects with an exception.
            var ints = Enumerable.Range(start, end + 1 - start).ToArray();
            _columns = columns;
            _isallCheckBox = isallcheckbox;
            Init(ints);
        }

        /// <summary>
        /// Builds the header row: the select-all box and its label spanning all columns, followed
        /// by a 20px spacer row and a horizontal rule. Init calls it before adding item rows so
        /// that it sits on top.
        /// </summary>
        void AllCheckBox()
        {
            var tr = new OzGPC_TableRow();
            var lab = new OzGPC_Label("Select all");
            lab.CSS.Box.Margin = "auto auto auto 5px";
            lab.CSSUpdate();

            _allCheckBox = new OzGPC_CheckBox();

            var li = new OzGPC_List()
            {
                Orientation = OzListItemType.Horizontal,
                ItemDistance = "5px"
            };
            li.CSS.Box.Margin = "auto 8px 5px auto";
            li.CSSUpdate();
            li.AddItems(_allCheckBox, lab);
            tr.AddTableData(li, _columns);

            AddRow(tr);
            AddEmptyRow("20px");
            AddItem_HR(_columns);

            // Dispose removes this subscription before disposing the box.
            _allCheckBox.OnInputValueChanged += AllCheckBox_OnChanged;
        }

        /// <summary>
        /// Passes refresh true so that every item box is redrawn on the client after the select-all
        /// box changes.
        /// </summary>
        void AllCheckBox_OnChanged(object sender, EventArgs e)
        {
            var cb = sender as OzGPC_CheckBox;
            if (cb != null)
            {
                if (cb.Checked) CheckBoxAll(true, true);
                else CheckBoxAll(false, true);
            }
        }

        void Init(ICollection values)
        {
            // The header has to come first, because AddRow appends rows in call order.
            if (_isallCheckBox) AllCheckBox();
            _checkboxes = new List<OzGPC_CheckBox>(values.Count);

            int index = 0;
            OzGPC_TableRow tr = null;

            foreach (var item in values)
            {
                var lab = new OzGPC_Label(item.ToString());
                lab.CSS.Box.Margin = "auto auto auto 5px";
                lab.CSSUpdate();
                // The checkbox name is the item text. SetValue matches on it, and AddParam
                // receives it.
                var cb = new OzGPC_CheckBox(item.ToString());
                _checkboxes.Add(cb);

                var list = new OzGPC_List()
                {
                    Orientation = OzListItemType.Horizontal,
                    ItemDistance = "5px"
                };
                list.AddItems(cb, lab);
                list.CSS.Box.Margin = "auto 8px 5px auto";
                list.CSSUpdate();

                // Starts a new row every _columns items. With 31 days and 6 columns, rows begin at
                // index 0, 6, 12, 18, 24 and 30, so the last row holds only day 31.
                if (index % _columns == 0)
                {
                    tr = new OzGPC_TableRow();
                    AddRow(tr);
                }
                tr.Add(list);

                index++;
            }
        }

        /// <summary>
        /// Sets every item box to the same state and makes the count match. Refresh is optional, so
        /// server-side resets can skip client redraws.
        /// </summary>
        void CheckBoxAll(bool ischecked = false, bool reflesh = false)
        {
            if (_checkboxes == null) return;
            foreach (var cb in _checkboxes)
            {
                cb.Checked = ischecked;
                if(reflesh) cb.Refresh();
            }
            _checkCount = ischecked ? _checkboxes.Count : 0;
        }
        #endregion


        #region IOzInputCollection

        /// <summary>
        /// Clears every box without a refresh before applying the new value, so that no earlier
        /// selection remains. A value that is null or not a T leaves all boxes unchecked.
        /// </summary>
        public void SetValue(object item, OzPropertyTreeItem ex)
        {
            CheckBoxAll(false, false);
            if (item != null && item is T list)
            {
                _checkCount = list.Count;
                // The select-all box is ticked only when the list length equals the number of
                // boxes. For example, a 31-entry list for days of the month ticks it.
                if (_allCheckBox != null && _checkboxes != null) _allCheckBox.Checked = _checkCount == _checkboxes.Count;
                foreach (var l in list)
                {
                    // Elements are matched by their ToString text. Elements with no matching box
                    // are skipped.
                    var cb = _checkboxes.Find(x => x.Name == l.ToString());
                    if (cb != null)
                    {
                        cb.Checked = true;
                    }
                }
            }
        }

        /// <summary>
        /// Empties the target list, then refills it with AddParam of each checked name, in box
        /// order.
        /// </summary>
        public void SetValueOfObject(Dictionary<string, string> from, object obj, OzPropertyTreeItem reflection)
        {
            if(obj is T item)
            {
                item.Clear();
                foreach (var cb in _checkboxes)
                {
                    if (cb.Checked)
                    {
                        item.Add(AddParam(cb.Name));
                    }
                }
            }
        }

        public bool TryParse(OzHttpRequestParams request, object sender, Dictionary<string, string> from, object obj, OzPropertyTreeItem reflection, out object to, List<OzInvalidValue> invalidValues)
        {
            // Activator needs T to have a public parameterless constructor. The new list gets one
            // AddParam result per checked box, and the method returns true whatever the boxes
            // hold.
            to = (T)Activator.CreateInstance(typeof(T));
            for (int i = 0; i < _checkboxes.Count; i++)
            {
                var cb = _checkboxes[i];
                if (cb.Checked)
                {
                    var item = (T)to;
                    item.Add(AddParam(cb.Name));
                }
            }
            return true;
        }

        /// <summary>
        /// The base version yields default(U). The string subclasses below return the name
        /// unchanged.
        /// </summary>
        public virtual U AddParam(string cbName)
        {
            return default;
        }

        #endregion


        #region IDisposable

        /// <summary>
        /// IsDisposed is checked again inside the SYNC lock, so only one thread runs the teardown
        /// when two call Dispose at once.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed) return;

            lock (SYNC)
            {
                if (IsDisposed) return;

                if (_allCheckBox != null)
                {
                    _allCheckBox.OnInputValueChanged -= AllCheckBox_OnChanged;
                    _allCheckBox.Dispose();
                    _allCheckBox = null;
                }

                if (_checkboxes != null && _checkboxes.Count > 0)
                {
                    for (int i = 0; i < _checkboxes.Count; i++)
                    {
                        if (_checkboxes[i] != null)
                        {
                            _checkboxes[i].Dispose();
                            _checkboxes[i] = null;
                        }
                    }
                    _checkboxes.Clear();
                    _checkboxes = null;
                }
                base.Dispose();
            }
        }

        #endregion

    }

    /// <summary>
    /// Days 1 to 31, six per row, in six rows. The parameterless constructor leaves the select-all
    /// box off.
    /// </summary>
    public class OzGPC_CheckBoxList_DayOfMonth : OzGPC_CheckBoxList<OzStringList, string>
    {
        public OzGPC_CheckBoxList_DayOfMonth() : this(false) { }

        public OzGPC_CheckBoxList_DayOfMonth(bool allcheck) : base(1, 31, 6, allcheck)
        {
        }

        public override string AddParam(string cbName)
        {
            return cbName;
        }
    }

    /// <summary>
    /// One box per DayOfWeek value, one per row and with no select-all box, so enum names such as
    /// "Monday" are what the list stores.
    /// </summary>
    public class OzGPC_CheckBoxList_DayOfWeek : OzGPC_CheckBoxList<OzStringList, string>
    {
        public OzGPC_CheckBoxList_DayOfWeek() : base(typeof(DayOfWeek), 1) { }

        public override string AddParam(string cbName)
        {
            return cbName;
        }
    }

    /// <summary>
    /// Hours 0 to 23, six per row, which gives four rows.
    /// </summary>
    public class OzGPC_CheckBoxList_Hours : OzGPC_CheckBoxList<OzStringList, string>
    {
        public OzGPC_CheckBoxList_Hours() : this(false) { }

        public OzGPC_CheckBoxList_Hours(bool allcheck) : base(0, 23, 6, allcheck)
        {
        }

        public override string AddParam(string cbName)
        {
            return cbName;
        }
    }

    /// <summary>
    /// Minutes 0 to 59, six per row, in ten rows. Unlike the other time lists, the parameterless
    /// constructor turns the select-all box on.
    /// </summary>
    public class OzGPC_CheckBoxList_Minutes : OzGPC_CheckBoxList<OzStringList, string>
    {
        public OzGPC_CheckBoxList_Minutes() : this(true) { }

        public OzGPC_CheckBoxList_Minutes(bool allcheck) : base(0, 59, 6, allcheck)
        {
        }

        public override string AddParam(string cbName)
        {
            return cbName;
        }
    }

    /// <summary>
    /// Months as the numbers 1 to 12, not names, in two rows of six with no select-all box.
    /// </summary>
    public class OzGPC_CheckBoxList_Months : OzGPC_CheckBoxList<OzStringList, string>
    {
        public OzGPC_CheckBoxList_Months() : base(1, 12, 6, false) { }
        
        public override string AddParam(string cbName)
        {
            return cbName;
        }
    }

    public class OzStringList : OzList<string>
    {
        /// <summary>
        /// Splits on commas and drops blank or whitespace-only entries without trimming the rest,
        /// so "a,, b" gives "a" and " b".
        /// </summary>
        public OzStringList(string line) : base(line.Split(',').ToList().Where(s => !string.IsNullOrWhiteSpace(s)).ToList())
        {

        }

        public OzStringList(List<string> list) : base(list.Where(s => !string.IsNullOrWhiteSpace(s)).ToList())
        {

        }

        public OzStringList() { }
    }

    public class OzGPC_CheckboxList_WithOptions : OzGPC_Table, IOzInputCollection, IName
    {
        public string Name { get; set; }

        List<OzGPC_CheckBox> _checkboxes = null;
        /// <summary>
        /// Guards the rebuild in fillOptions so that two rebuilds do not interleave.
        /// </summary>
        private readonly object _sync = new();
        /// <summary>
        /// Name of a public method on the bound object that returns the option names as a
        /// List&lt;string&gt;.
        /// </summary>
        private string _optionListProviderFunction;

        public OzGPC_CheckboxList_WithOptions(string optionListProviderFunction) 
        {
            _optionListProviderFunction = optionListProviderFunction;
        }

        public OzGPC_CheckboxList_WithOptions(List<string> options)
        {
            fillOptions(options);
        }

        /// <summary>
        /// Replaces the tracked checkboxes and the table rows, so each call shows one set of
        /// rows.
        /// </summary>
        private void fillOptions(List<string> options)
        {
            lock(_sync)
            {
                // The old boxes are disposed and the table rows cleared before any new box is
                // added, so rows from an earlier call cannot stay.
                if (_checkboxes != null) foreach (var checkbox in _checkboxes) checkbox.Dispose();
                Clear();
                _checkboxes = new List<OzGPC_CheckBox>();

                foreach (var name in options)
                {
                    _checkboxes.Add(AddCb(name));
                }
            }
        }

        /// <summary>
        /// Each option gets its own row, with the box and its label in a vertical list. The box is
        /// returned so that the caller can track it.
        /// </summary>
        private OzGPC_CheckBox AddCb(string name)
        {
            OzGPC_List li = new();
            li.Orientation = OzListItemType.Vertical;
            OzGPC_CheckBox cb = new OzGPC_CheckBox(name);
            li.AddItems(cb, new OzGPC_Label(name));

            var tr = new OzGPC_TableRow();
            tr.Add(li);
            AddRow(tr);
            return cb;
        }

        /// <summary>
        /// Without a provider name it returns at once, keeping the options from the list
        /// constructor. Otherwise it looks up the public method by name on the parent object, calls
        /// it with no arguments and rebuilds from the List&lt;string&gt; it returns.
        /// </summary>
        private void fillOptions(OzPropertyTreeItem prop)
        {
            if (_optionListProviderFunction == null) return;
            var obj = prop.ParentObject;
            var provider = obj.GetType().GetMethod(_optionListProviderFunction);
            var options = provider.Invoke(obj, new object[] { }) as List<string>;
            
            fillOptions(options);
        }

        /// <summary>
        /// Rebuilds the options first, so the set can change between calls. It then unchecks
        /// everything and checks the boxes whose names appear in a List&lt;string&gt; value; any
        /// other value leaves all boxes unchecked.
        /// </summary>
        public void SetValue(object item, OzPropertyTreeItem prop)
        {
            fillOptions(prop);
            foreach (var box in _checkboxes) box.Checked = false;
            if (item == null) return;

            var list = item as List<string>;
            if (list == null) return;
            foreach (var l in list)
            {
                var cb = _checkboxes.Find(x => x.Name == l);
                if (cb != null)
                {
                    cb.Checked = true;
                }
            }
        }

        public void SetValueOfObject(Dictionary<string, string> from, object obj, OzPropertyTreeItem reflection)
        {
            
        }

        /// <summary>
        /// Collects the names of checked boxes in option order into a new List&lt;string&gt;, and
        /// returns true whatever is checked.
        /// </summary>
        public bool TryParse(OzHttpRequestParams request, object sender, Dictionary<string, string> from, object obj, OzPropertyTreeItem reflection, out object to, List<OzInvalidValue> invalidValues)
        {
            to = new List<string>();
            foreach (var checkbox in _checkboxes)
            {
                if(checkbox.Checked)
                {
                    ((List<string>)to).Add(checkbox.Name);
                }
            }
            return true;
        }

        #region IDisposable

        /// <summary>
        /// The same double check of IsDisposed inside SYNC as in the generic list; each tracked box
        /// is disposed before the base table.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed) return;

            lock (SYNC)
            {
                if (IsDisposed) return;
                if(_checkboxes != null)
                {
                    foreach(var checkbox in _checkboxes)
                    {
                        if (checkbox != null)
                        {
                            checkbox.Dispose();
                        }
                    }
                    _checkboxes.Clear();
                    _checkboxes = null;
                }

                base.Dispose();
            }
        }

        #endregion
    }
}
