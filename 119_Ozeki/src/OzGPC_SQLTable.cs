/*
 * Shows the result of one SQL command as a paged, searchable table with a title and an error
 * label, 200 rows per page. Given an OzSQLCommand, it renders that result at once. Given a
 * database and SQL text, it re-executes the query with ExecuteAndWait on each IndexB call before
 * rendering. displaySQLResult is the shared path: an error clears the table and shows the message,
 * otherwise loadData fills _columnNames, _rows and a copied _filtered, and the header, pager and
 * first page are drawn. The search box narrows _filtered and highlights matching cells, and the
 * pager redraws the chosen page.
 */
using System.Collections.Generic;

namespace Ozeki {
    public class OzGPC_SQLTable : OzGPC_List {

        /// <summary>
        /// Rows per page, read by both UpdatePaging and GenerateRows.
        /// </summary>
        private const int _itemsPerPage = 200;
        private string _lastOperation;
        private OzGPC_Table _tableResult;
        private OzGPC_GridPaging _paging;
        private OzGPC_List _header;
        private OzGPC_Label _errorLabel;
        private string[] _columnNames;
        private string[][] _rows;
        private List<string[]> _filtered;
        /// <summary>
        /// _db is set only by the database constructor. When it is null, runQuery does nothing and
        /// the table keeps whatever displaySQLResult last drew.
        /// </summary>
        private OzC_Database _db;
        /// <summary>
        /// Optional fixed title. When it is null, the header shows the last SQL text instead.
        /// </summary>
        private string _tableTitle;
        private OzGPC_Label _labelTableTitle;
        private OzGPC_TextBox searchText;

        #region Display rows in the table
        /* Displaying result rows in the table */
        private void GenerateRows(int from = 0, string filter = "") {
            // Old records are disposed first, and the column row is rebuilt so it stays on top of
            // each page.
            ClearRows();

            AddColumnNames(); // column names added

            // result table generation
            if (_filtered == null) {
                return; // no result rows
            }

            // With 450 rows and from 400, maxRowIndex 600 is clamped to 450, and rows 401 to 450
            // are drawn.
            int maxRowIndex = from + _itemsPerPage; // range set for the page
            if (maxRowIndex > _filtered.Count) {
                maxRowIndex = _filtered.Count;
            }

            List<string[]> filteredList = _filtered.GetRange(from, maxRowIndex - from);
            int i = from; // counter for displayed row numbers

            foreach (var row in filteredList) {
                _tableResult.AddItem(new OzGPC_HtmlRaw(++i), width: "auto", height: "auto"); // add row number

                foreach (var cell in row) {
                    // add this and other rows to the result table
                    var data = new OzGPC_TableData(displayCell(cell));

                    // filter arrives lower-cased; an empty filter skips highlighting.
                    if (filter != string.Empty && cell.ToString().ToLower().Contains(filter) == true) {
                        data.CSS.Background.Color = OzColor.FromArgb(1, 194, 205, 233); // light blue
                        data.CSSUpdate();
                    }

                    data.CSS.Text.TextAlign = TextAlign.Left;
                    data.CSSUpdate();
                    _tableResult.AddCellToRow(data);
                }

                _tableResult.AddRow();
            }

            _tableResult.Refresh();
        }

        /// <summary>
        /// Cell text is passed through CyneTraStrings.HtmlSpecialChars and then trimmed. Column
        /// names in AddColumnNames are not trimmed.
        /// </summary>
        private OzGPC displayCell(string data) {
            return new OzGPC_HtmlRaw(CyneTraStrings.HtmlSpecialChars(data, false).Trim());
        }

        private void ClearRows() {
            foreach (var r in _tableResult.Records) {
                r.Dispose();
            }
            _tableResult.Records.Clear();
        }

        private void AddColumnNames() {
            if (_columnNames == null) {
                return; // no column names
            }

            // add column names to the result table
            _tableResult.AddCellToRow(new OzGPC_TableData());

            foreach (string columnName in _columnNames) {
                var cell = new OzGPC_TableData(new OzGPC_HtmlRaw(CyneTraStrings.HtmlSpecialChars(columnName, false)));
                cell.CSS.Text.TextAlign = TextAlign.Left;
                cell.CSSUpdate();
                _tableResult.AddCellToRow(cell); // write column name into a cell
            }

            _tableResult.AddRow(); // add header row to the result table
        }
        #endregion

        protected override List<OzHtmlHead> HeadElements() {
            var list = base.HeadElements();
            list.Add(new OzHtmlHead_CSS("Database_Test.css"));
            return list;
        }

        #region Constructors
        /// <summary>
        /// this() runs first and builds all child controls while _tableTitle is still null, so the
        /// title label starts from null. runQuery sets the real title before each query.
        /// </summary>
        public OzGPC_SQLTable(OzC_Database db, string sql, string tableTitle = null) : this() {
            _db = db;
            _lastOperation = sql;
            _tableTitle = tableTitle;
        }
        /// <summary>
        /// Renders the given result immediately. With no _db set, IndexB never re-runs a query for
        /// this instance.
        /// </summary>
        public OzGPC_SQLTable(OzSQLCommand result) : this() {
            displaySQLResult(result);
        }

        // displaying the table
        public OzGPC_SQLTable() {
            setup();

            Add(createErrorLabel());
            Add(createResultTableHeader()); // label, search box
            Add(createResultTable());

            Add(createGridPaging()); // for paging
        }

        private void setup() {
        }
        #endregion

        #region runQuery
        /// <summary>
        /// The query runs before base.IndexB, so each call executes the SQL again and renders fresh
        /// rows.
        /// </summary>
        public override void IndexB(OzHttpRequestParams r) {
            runQuery();
            base.IndexB(r);
        }

        private void runQuery() {
            if (_db == null) {
                return;
            }

            // The table is cleared before executing, so an empty result leaves it hidden rather
            // than showing old rows.
            ClearTable();
            setTableTitle(_tableTitle);
            OzSQLCommand result = _db.ExecuteAndWait(_lastOperation);
            displaySQLResult(result);
        }
        #endregion

        private OzGPC_Label createErrorLabel() {
            _errorLabel = new OzGPC_Label(); // label for error message
            return _errorLabel;
        }

        private OzGPC createResultTableHeader() {
            _header = CreateTableHeader(); // table header created
            _header.CSS.Box.Display = BoxDisplay.None;
            _header.CSSUpdate();
            return _header;
        }

        private OzGPC createResultTable() {
            _tableResult = new OzGPC_Table();
            _tableResult.AddClass("Database_Test");
            return _tableResult;
        }

        /// <summary>
        /// Public, so a caller can push a new result into an existing table. An empty result
        /// returns before loadData, leaving the stored rows and _lastOperation unchanged.
        /// </summary>
        public void displaySQLResult(OzSQLCommand result) {
            if (handleResultError(result)) {
                // had error
                return;
            }

            if (result.Results.Length < 1) {
                // no data
                return;
            }
            _lastOperation = result.SQL;


            // load data from query
            loadData(result);

            UpdateTableHeader(); // add header labels to the table
            UpdatePaging();
            GenerateRows(); // add rows to the table
        }

        /// <summary>
        /// Executes error handling
        /// </summary>
        /// <param name="result"></param>
        /// <returns>True if error happened</returns>
        private bool handleResultError(OzSQLCommand result) {
            // Returns false when no exception is attached. Otherwise the table is cleared, the
            // message is logged at Info level, and the label is refreshed only when its text
            // changes.
            if (result.ExceptionObject == null) {
                return false;
            }
            // if there is an error
            ClearTable();
            string message = result.ExceptionObject.Message;
            OzLogger.Log(OzGPC.LogSourceGPC, LogLevel.Info, message);
            if (result.ExceptionObject.Message != _errorLabel.Text) {
                _errorLabel.Text = result.ExceptionObject.Message;
                _errorLabel.Refresh();
            }
            return true;
        }

        /// <summary>
        /// _filtered is always replaced by a new list, which stays empty when Results is null. Each
        /// row is copied into its own array.
        /// </summary>
        private void loadData(OzSQLCommand result) {
            _columnNames = result.ColumnNames; // set column names

            _rows = result.Results; // set result rows to the member
            _filtered = new List<string[]>();

            if (_rows == null) {
                return;
            }
            foreach (string[] row in _rows) {
                var r = new List<string>();
                foreach (string cell in row) {
                    r.Add(cell);
                }

                _filtered.Add(r.ToArray());
            }
        }

        #region UpdateTableHeader
        /// <summary>
        /// Passes the title through CyneTraStrings.Substring with 30 and skips the refresh when the
        /// resulting text equals the current label.
        /// </summary>
        private void setTableTitle(string tableTitle) {
            string labelText = CyneTraStrings.Substring(tableTitle, 30);
            if (labelText == _labelTableTitle.Text) {
                return;
            }
            _labelTableTitle.Text = labelText;
            _labelTableTitle.Refresh();
        }

        private OzGPC_List CreateTableHeader() {
            _labelTableTitle = new OzGPC_Label(CyneTraStrings.Substring(_tableTitle, 30), "16px");
            _labelTableTitle.Bold = true;
            _labelTableTitle.CSS.Box.MarginLeft = "10px";
            _labelTableTitle.CSSUpdate();

            var searchComponent = AddSearchField();
            searchComponent.CSS.Box.MarginRight = "10px";
            searchComponent.CSSUpdate();

            var header = new OzGPC_List();
            header.Orientation = OzListItemType.Vertical;
            header.Class = "Database_Test_TableHeader";
            header.AddItems(_labelTableTitle, searchComponent);

            return header;
        }

        /// <summary>
        /// A fixed title given to the constructor is left alone; otherwise the label shows the last
        /// SQL through setTableTitle.
        /// </summary>
        private void UpdateTableHeader() {
            if (_tableTitle == null) {
                setTableTitle(_lastOperation);
            }

            // show header
            _header.CSS.Box.Display = BoxDisplay.Flex;
            _header.RefreshStyle();
        }


        private OzGPC AddSearchField() {
            searchText = new OzGPC_TextBox("search", "", "");
            searchText.Placeholder = "Search...";
            searchText.JS.Script.InitScript(OzScriptType.OnKeyUp);
            searchText.JS.Script.OnKeyUp.Function = new OzJSFunction("clientAction(this.id, 'ca=OnKeyUp&Text=' + encodeURIComponent(this.value));");
            searchText.JS.Script.RemoveScript(OzScriptType.OnChange);
            searchText.Class = "SearchText";
            searchText.OnInputValueChanged += SearchText_OnInputValueChanged;
            return searchText;
        }

        /// <summary>
        /// The filter is rebuilt first, then the pager resized, then page one redrawn with matching
        /// cells highlighted.
        /// </summary>
        private void SearchText_OnInputValueChanged(object sender, OzAjaxUpdateArgs_WithItemT<string> e) {
            SetFilteredRows(e.Item.ToLower());
            UpdatePaging();

            GenerateRows(0, e.Item.ToLower());
        }

        /// <summary>
        /// Keeps a row once when any cell contains the filter. An empty filter matches every row.
        /// </summary>
        private void SetFilteredRows(string filter) {
            _filtered.Clear();

            foreach (string[] row in _rows) {
                foreach (string cell in row) {
                    if (cell.ToString().ToLower().Contains(filter)) {
                        _filtered.Add(row);
                        break;
                    }
                }
            }
        }
        #endregion

        #region Add Paging
        private OzGPC_GridPaging createGridPaging() {
            _paging = new OzGPC_GridPaging(); // add paging for the result table
            _paging.ItemsPerPage = _itemsPerPage;
            _paging.OnPaging += Paging_OnPaging;
            _paging.CSS.Box.Width = "100%";
            _paging.CSS.Box.Height = "auto";
            _paging.CSS.Box.MarginTop = "0";
            _paging.CSS.Border.Border = "1px solid #cecece";
            _paging.CSS.Box.Display = BoxDisplay.None;
            _paging.CSSUpdate();
            return _paging;
        }

        private void UpdatePaging() {
            // This parses as (_itemsPerPage < _filtered.Count) == false, so the pager hides at 200
            // rows or fewer. 201 rows show it with TotalNumberOfItems 201.
            if (_itemsPerPage < _filtered.Count == false) {
                _paging.CSS.Box.Display = BoxDisplay.None;
                _paging.RefreshStyle();
                return;
            }

            // add paging if needed
            _paging.CSS.Box.Display = BoxDisplay.Flex;
            _paging.RefreshStyle();

            _paging.FromItem = 0;
            _paging.TotalNumberOfItems = _filtered.Count;
            _paging.UpdatePaging();
        }

        /// <summary>
        /// From is treated as 1-based: From 201 redraws rows 200 to 399, numbered 201 to 400. No
        /// filter is passed, so no cells are highlighted.
        /// </summary>
        private void Paging_OnPaging(object sender, PagingEventArgs e) {
            GenerateRows(e.Info.From - 1);
        }
        #endregion

        /// <summary>
        /// Public, and called before each query run and on errors. It empties the table and hides
        /// the header and the pager.
        /// </summary>
        public void ClearTable() {
            _tableResult.Clear();
            _tableResult.Refresh();

            // remove paging
            _paging.CSS.Box.Display = BoxDisplay.None;
            _paging.RefreshStyle();

            // remove table header
            _header.CSS.Box.Display = BoxDisplay.None;
            _header.RefreshStyle();
        }
    }
}
