/*
 * Builds the header row of a grid. Its columns are an optional select-all check combo, an optional
 * line-number column and the caller's column headers. SetHeader replaces the whole set each time
 * and wires click handlers, so OnHeaderClick reports which column was clicked and the previously
 * sorted column is reset. Choosing All or Page in the check combo raises OnSelected. Dispose and
 * DisposePreviousHeaderItems detach handlers before releasing the header controls.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    public class OzGPC_GridTableHeaderRow : OzGPC_TableHeaderRow
    {
        public event EventHandler<OzCheckChangedArgs> OnSelected;
        public event EventHandler<OzAjaxUpdateArgs> OnHeaderClick;

        /// <summary>
        /// The header that shows the current sort order. It is reset to its default look when a
        /// different header is clicked.
        /// </summary>
        private OzGPC_GridTableColumnHeader _selectedHeader;

        private OzGPC_TableColumnHeader _checkHeader;
        public OzGPC_CheckCombo CheckCombo { get; private set; }

        private OzGPC_TableColumnHeader _lineNumberHeader;
        public OzGPC_Label LineNumber { get; private set; }

        /// <summary>
        /// Starts with an empty column list, so DisposePreviousHeaderItems has a list to clear on
        /// the first SetHeader.
        /// </summary>
        public OzGPC_GridTableHeaderRow()
        {
            Model.Data = new();
            Class = "TableHeaderRow";

            _selectedHeader = null;
        }

        /// <summary>
        /// The first step disposes every control from the previous call, including headers the
        /// caller passed in then, so each call needs fresh header instances. Indexes in hiddenCol
        /// are shifted: 0 is the check column, 1 is the line-number column, and data column i is i
        /// + 2. For example, {1, 3} hides the line numbers and elements[1]. A header whose name
        /// matches filter.Order.PropertyName becomes the selected header.
        /// </summary>
        public void SetHeader(List<OzGPC_GridTableColumnHeader> elements, List<int> hiddenCol, OzItemFilter filter)
        {
            DisposePreviousHeaderItems();
            _selectedHeader = null;

            List<OzGPC_TableColumnHeader> modelData = new List<OzGPC_TableColumnHeader>();

            //Check Combo
            if (!hiddenCol.Contains(0))
            {
                CheckCombo = CreateCheckCombo();
                CheckCombo.CheckChanged += CheckCombo_OnCheckChanged;
                _checkHeader = new OzGPC_TableColumnHeader("CheckBoxes")
                {
                    Class = "FirstColumnHead",
                };
                _checkHeader.SetHead(CheckCombo);
                // The check column gets no sort click, so the header's click handler and client
                // onclick script are removed.
                _checkHeader.JS.OnClick -= Elem_OnHeaderClick;
                _checkHeader.JS.Script.RemoveScript(OzScriptType.OnClick);
                modelData.Add(_checkHeader);
            }

            //Line Number
            if (!hiddenCol.Contains(1))
            {
                LineNumber = new OzGPC_Label("N°");
                _lineNumberHeader = new OzGPC_GridTableColumnHeader("LineNumber", "");
                _lineNumberHeader.SetHead(LineNumber);
                _lineNumberHeader.Class = "GridLineNumber MobileTD";

                modelData.Add(_lineNumberHeader);
            }

            //Column Headers
            for (int i = 0; i < elements.Count; i++)
            {
                if (!hiddenCol.Contains(i + 2))
                {
                    modelData.Add(elements[i]);
                }
            }

            foreach (OzGPC_TableColumnHeader item in modelData)
            {
                if (item != _lineNumberHeader)
                    PrepareForFilterClick(item, filter);
            }

            Model.Data = modelData;
        }

        /// <summary>
        /// Only OzGPC_GridTableColumnHeader instances become clickable. The plain check-column
        /// header is skipped here.
        /// </summary>
        private void PrepareForFilterClick(OzGPC_TableColumnHeader item, OzItemFilter filter)
        {
            if (item is OzGPC_GridTableColumnHeader)
            {
                OzGPC_GridTableColumnHeader elem = item as OzGPC_GridTableColumnHeader;

                if (filter?.Order != null && elem.Name == filter.Order.PropertyName)
                {
                    _selectedHeader = elem;
                    elem.SetOrderMode(filter.Order.Direction, false);
                }

                item.JS.Script.InitScript(OzScriptType.OnClick);
                item.JS.OnClick += Elem_OnHeaderClick;
            }
        }

        /// <summary>
        /// Resets the old sorted header only when a different header was clicked, then raises
        /// OnHeaderClick with the clicked header as sender. If the sender is not a grid column
        /// header, the remembered selection becomes null.
        /// </summary>
        private void Elem_OnHeaderClick(object sender, OzAjaxUpdateArgs e)
        {
            OzGPC_GridTableColumnHeader colHeader = sender as OzGPC_GridTableColumnHeader;

            if (colHeader != null && _selectedHeader != null && colHeader.ID != _selectedHeader.ID)
            {
                _selectedHeader.Default();
                _selectedHeader.Refresh();
            }

            OnHeaderClick.Raise(colHeader, e);
            _selectedHeader = colHeader;
        }

        /// <summary>
        /// Index 0 is "All" (value totalall) and index 1 is "Page" (value pageall).
        /// CheckCombo_OnCheckChanged relies on these positions.
        /// </summary>
        private OzGPC_CheckCombo CreateCheckCombo()
        {
            OzGPC_CheckDiv checkDiv = new OzGPC_CheckDiv();
            OzGPC_ComboBox comboBox = new OzGPC_ComboBox("CheckTypeCombo");

            comboBox.AddOption(new OzGPC_Option("All", "totalall"));
            comboBox.AddOption(new OzGPC_Option("Page", "pageall"));

            return new OzGPC_CheckCombo(checkDiv, comboBox);
        }

        /// <summary>
        /// CheckCombo exists only after SetHeader ran with column 0 visible. Options added here sit
        /// at index 2 or above, so OnSelected never raises for them.
        /// </summary>
        public void AddCheckComboOption(OzGPC_Option option)
        {
            if (option == null) return;

            CheckCombo.AddOption(option);
        }

        /// <summary>
        /// Maps combo index 0 to All and index 1 to Page, then raises OnSelected. Indexes above 1
        /// return early. Any other index not above 1 leaves e.Selection unchanged but still raises.
        /// </summary>
        private void CheckCombo_OnCheckChanged(object sender, OzCheckChangedArgs e)
        {
            OzGPC_CheckCombo checkCombo = sender as OzGPC_CheckCombo;
            if (checkCombo == null) return;

            if (checkCombo.Combo.SelectedIndex > 1) return;

            switch (checkCombo.Combo.SelectedIndex)
            {
                case 0: e.Selection = OzGridSelection.All; break;
                case 1: e.Selection = OzGridSelection.Page; break;
            }

            OnSelected.Raise(this, e);
        }

        /// <summary>
        /// Detaches and disposes the combo, the check header, the line-number label and every
        /// column header. It iterates a ToList copy, then clears Model.Data and sets it to null.
        /// </summary>
        private void DisposePreviousHeaderItems()
        {
            if (CheckCombo != null)
            {
                CheckCombo.CheckChanged -= CheckCombo_OnCheckChanged;
                CheckCombo.Dispose();
                CheckCombo = null;
            }

            if (_checkHeader != null)
            {
                _checkHeader.Dispose();
                _checkHeader = null;
            }

            if (LineNumber != null)
            {
                LineNumber.Dispose();
                LineNumber = null;
            }

            if (Model.Data != null)
            {
                foreach (OzGPC_TableColumnHeader header in Model.Data.ToList())
                {
                    if (header.JS != null)
                    {
                        header.JS.OnClick -= Elem_OnHeaderClick;
                    }
                    header.Dispose();
                }
                Model.Data.Clear();
                Model.Data = null;
            }
        }

        /// <summary>
        /// Checks IsDisposed before and again after taking SYNC. It releases the tracked headers,
        /// the combo and the label. The headers in Model.Data are only unhooked from
        /// Elem_OnHeaderClick here, not disposed, before the list is cleared.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed) return;

            lock (SYNC)
            {
                if (IsDisposed) return;

                if (_selectedHeader != null)
                {
                    if (_selectedHeader.JS != null)
                    {
                        _selectedHeader.JS.OnClick -= Elem_OnHeaderClick;
                    }
                    _selectedHeader.Dispose();
                    _selectedHeader = null;
                }

                if (_checkHeader != null)
                {
                    if (_checkHeader.JS != null)
                    {
                        _checkHeader.JS.OnClick -= Elem_OnHeaderClick;
                    }
                    _checkHeader.Dispose();
                    _checkHeader = null;
                }

                if (_lineNumberHeader != null)
                {
                    if (_lineNumberHeader.JS != null)
                    {
                        _lineNumberHeader.JS.OnClick -= Elem_OnHeaderClick;
                    }
                    _lineNumberHeader.Dispose();
                    _lineNumberHeader = null;
                }

                if (CheckCombo != null)
                {
                    CheckCombo.CheckChanged -= CheckCombo_OnCheckChanged;
                    CheckCombo.Dispose();
                    CheckCombo = null;
                }

                if (LineNumber != null)
                {
                    LineNumber.Dispose();
                    LineNumber = null;
                }

                if (Model.Data != null)
                {
                    foreach (OzGPC_TableColumnHeader header in Model.Data.ToList())
                    {
                        if (header.JS != null)
                        {
                            header.JS.OnClick -= Elem_OnHeaderClick;
                        }
                    }
                    Model.Data.Clear();
                    Model.Data = null;
                }

                base.Dispose();
            }
        }
    }
}
