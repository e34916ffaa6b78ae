/*
 * Builds an interactive SQL console for a database test device. The user types a query or picks a
 * saved one, runs it synchronously against the injected OzC_Database, and sees a status message
 * plus a paged, searchable result table. Execute_OnClick drives the flow: it stores column names,
 * raw rows and a copied _filtered list, which the search box later narrows and GenerateRows pages
 * through 20 rows at a time. Saved queries come from an optional OzSQLTemplate_Manager whose
 * change events rebuild the combo box, and connection events toggle the warning label. Dispose
 * detaches the subscribed handlers and releases the child controls under the SYNC lock.
 */
using System.Collections.Generic;

namespace Ozeki {
    public class OzGPC_Database_Test : OzGPC_TestDevice {

        /// <summary>
        /// Warning shown while the database is not connected. It is hidden at build time if the
        /// database is already connected, and toggled afterwards by Database_OnConnected and
        /// Database_OnDisconnected.
        /// </summary>
        private OzGPC_Label _lbDisconnected;
        private OzGPC_CodeEditor _sqlEditor;
        private OzGPC_CheckBox _checkboxSaveQueryForLater;
        /// <summary>
        /// May be null. Every method that uses it checks first, so saving and the saved query list
        /// are then skipped.
        /// </summary>
        private OzSQLTemplate_Manager _savedQueryManager;
        private OzGPC_ComboBox _cbSavedQueries;
        private OzGPC_Button btnExecute;

        /// <summary>
        /// Rows per result page. UpdatePaging and GenerateRows both read it, which keeps the pager
        /// and the drawn rows in step.
        /// </summary>
        private const int _itemsPerPage = 20;
        private OzC_Database _database;
        private string[] _columnNames;
        /// <summary>
        /// _rows holds the raw result of the last successful query. _filtered holds the rows
        /// visible to search and paging: it starts as a copy of _rows and is narrowed by
        /// SetFilteredRows.
        /// </summary>
        private string[][] _rows;
        private List<string[]> _filtered;
        /// <summary>
        /// SQL text of the most recent Execute click, set even when the query fails.
        /// UpdateTableHeader shows it as the result header title.
        /// </summary>
        private string _lastOperation;
        /// <summary>
        /// Root of the input box. Dispose disposes it before the individual child controls.
        /// </summary>
        private OzGPC_List _contentList;
        private OzGPC_Table _tableResult;
        private OzGPC_GridPaging _paging;
        private OzGPC_List _header;
        private OzGPC_Label _lbSqlMessage;
        /// <summary>
        /// Created inside CreateTableHeader, so it exists once the result header has been built.
        /// </summary>
        private OzGPC_TextBox searchText;

        #region EventHanlders
        /// <summary>
        /// Clears the visible result first so a failing query never leaves an older result on
        /// screen. ExecuteAndWait then blocks this request until the command returns.
        /// </summary>
        private void Execute_OnClick(object sender, OzAjaxUpdateArgs e) {
            ClearTable(); // clear table before query

            string sql = _sqlEditor.Value;
            OzSQLCommand comm = _database.ExecuteAndWait(sql);
            _lastOperation = sql;
            // On failure, _rows and _filtered keep their previous values and only the view is
            // cleared. The label is refreshed only when the message differs, so a repeated error
            // causes no redundant refresh.
            if (comm.ExceptionObject != null) {
                // if there is an error
                UpdateOnError();
                string message = comm.ExceptionObject.Message;
                OzLogger.Log(OzGPC.LogSourceGPC, LogLevel.Info, message);
                if (comm.ExceptionObject.Message != _lbSqlMessage.Text) {
                    _lbSqlMessage.Text = comm.ExceptionObject.Message;
                    _lbSqlMessage.Refresh();
                }
                return;
            }

            _columnNames = comm.ColumnNames; // set column names

            _rows = comm.Results; // set result rows to the member
            if (_rows != null) {
                // Each row is copied into a new array, so _filtered starts with the same content
                // as _rows but in separate arrays.
                _filtered = new List<string[]>();
                foreach (string[] row in _rows) {
                    var r = new List<string>();
                    foreach (string cell in row) {
                        r.Add(cell);
                    }

                    _filtered.Add(r.ToArray());
                }
            }


            // A query is saved only after it succeeded, and only when the checkbox is ticked.
            AddToSavedQueries(sql);



            int time = comm.ExecutionTime; // set execution time
            // With ExecutionTime 12, the text begins 'SQL query execution took 12 ms.' and ends
            // with the value of comm.RecordsAffected.
            string message2 = "SQL query execution took " + time + " ms. Number of records affected: " + comm.RecordsAffected;
            _lbSqlMessage.Text = message2;
            _lbSqlMessage.Refresh();

            // A missing or empty result keeps header, paging and table hidden after ClearTable.
            if (comm.Results == null || comm.Results.Length == 0) {
                return;
            }

            // Order matters: the header gets its title, UpdatePaging sizes the pager from
            // _filtered.Count, then GenerateRows draws the first page from index 0.
            UpdateTableHeader(); // add header labels to the table
            UpdatePaging();
            GenerateRows(); // add rows to the table
        }
        #endregion


        /// <summary>
        /// Child order sets the layout from top to bottom and also the construction order.
        /// createLastOperations must run before createCodeEditor, because getDefaultQuery reads the
        /// combo options it fills.
        /// </summary>
        protected override OzGPC CreateTestInputBox() {
            _contentList = new OzGPC_List {
                ItemDistance = "10px"
            };
            _contentList.AddClass("ContentList");

            _contentList.Add(createDisconnectedLabel());
            _contentList.Add(createLastOperations());
            _contentList.Add(createCodeEditor());
            _contentList.Add(createSaveQueryCheckbox());
            _contentList.Add(createExecuteButton());
            _contentList.Add(createResultLabel());
            _contentList.Add(createResultTableHeader());
            _contentList.Add(createResultTable());
            _contentList.Add(createGridPaging());
            return _contentList;
        }

        /// <summary>
        /// Reads _database, so it must run after the constructor has assigned it. The label starts
        /// visible and is hidden here only when the database is already connected.
        /// </summary>
        private OzGPC_Label createDisconnectedLabel() {
            _lbDisconnected = new OzGPC_Label("Warning: the database is not connected. Click connect!", "20px", OzColor.Red) {
                Bold = true
            };
            _lbDisconnected.Class += " LabelDisconnected";
            if (_database.ConnectionState == OzConnectionState.Connected) {
                _lbDisconnected.CSS.Box.Display = BoxDisplay.None;
                _lbDisconnected.CSSUpdate();
            }

            return _lbDisconnected;
        }


        /// <summary>
        /// The editor opens with the query behind the first saved option, or with empty text when
        /// there is none.
        /// </summary>
        private OzGPC_CodeEditor createCodeEditor() {
            string defaultQuery = getDefaultQuery();
            _sqlEditor = new OzGPC_CodeEditor(SolvaVexSyntax.SQL, defaultQuery);
            _sqlEditor.CSS.Box.Height = "150px";
            _sqlEditor.CSS.Box.Width = "100%";
            _sqlEditor.CSSUpdate();
            return _sqlEditor;
        }

        /// <summary>
        /// The pager starts hidden, and UpdatePaging shows it only when more rows exist than fit on
        /// one page. Page changes arrive through Paging_OnPaging.
        /// </summary>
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

        /// <summary>
        /// The checkbox is kept in a field because AddToSavedQueries reads its Checked state on
        /// each execute.
        /// </summary>
        private OzGPC createSaveQueryCheckbox() {
            var saveList = new OzGPC_List();
            saveList.Orientation = OzListItemType.Horizontal;
            saveList.CSS.Box.AlignItems = BoxAlignItems.Center;
            saveList.CSSUpdate();

            _checkboxSaveQueryForLater = new OzGPC_CheckBox("storeQuery");
            saveList.Add(_checkboxSaveQueryForLater);
            saveList.Add(new OzGPC_Label("Save this query"));

            return saveList;
        }

        /// <summary>
        /// Hidden until a query returns at least one row.
        /// </summary>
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

        private OzGPC createExecuteButton() {
            btnExecute = new OzGPC_Button("Execute");
            btnExecute.JS.OnClick += Execute_OnClick;
            return btnExecute;
        }

        private OzGPC createResultLabel() {
            _lbSqlMessage = new OzGPC_Label();
            _lbSqlMessage.AddClass("SqlMessageLabel");
            return _lbSqlMessage;
        }


        /// <summary>
        /// Stores the database and the template manager and subscribes to their events. Dispose
        /// reverses both subscriptions.
        /// </summary>
        public OzGPC_Database_Test(OzC_Database database, OzSQLTemplate_Manager templates) : base(database) {
            CSS.Box.Width = "calc(100% - 2px)";
            CSSUpdate();

            _database = database;
            subscribeDatabaseConnectionEvents();

            _savedQueryManager = templates;
            subscribedSavedQueryChanges();
        }

        /// <summary>
        /// Adds the SQL both to the template store and directly to the combo box.
        /// </summary>
        private void AddToSavedQueries(string sql) {
            if (_savedQueryManager == null || _checkboxSaveQueryForLater == null || !_checkboxSaveQueryForLater.Checked) {
                // can't save
                return;
            }

            _savedQueryManager.AddTemplate(sql);
            addToSavedQueriesCombo(sql);
        }

        #region Handling saved query changes

        /// <summary>
        /// Any added, removed or updated template rebuilds the whole combo box list.
        /// </summary>
        private void subscribedSavedQueryChanges() {
            if (_savedQueryManager == null) {
                return;
            }

            _savedQueryManager.OnItemCountChanged += _savedQueryManager_OnItemCountChanged;
            _savedQueryManager.OnItemUpdated += _savedQueryManager_OnItemUpdated;
        }

        /// <summary>
        /// Mirrors subscribedSavedQueryChanges and is called from Dispose.
        /// </summary>
        private void unsubscribedSavedQueryChanges() {
            if (_savedQueryManager == null) {
                return;
            }

            _savedQueryManager.OnItemCountChanged -= _savedQueryManager_OnItemCountChanged;
            _savedQueryManager.OnItemUpdated -= _savedQueryManager_OnItemUpdated;
        }

        private void _savedQueryManager_OnItemUpdated(object sender, OzEventArgs<OzSQLTemplate> e) {
            populateSavedQueriesCombobox();
        }

        private void _savedQueryManager_OnItemCountChanged(object sender, System.EventArgs e) {
            populateSavedQueriesCombobox();
        }
        #endregion

        private OzGPC createLastOperations() {
            _cbSavedQueries = new OzGPC_ComboBox();
            _cbSavedQueries.JS.OnChange += onSelected_SavedQueryCombo;
            _cbSavedQueries.CSS.Box.MaxWidth = "500px";
            _cbSavedQueries.CSSUpdate();

            populateSavedQueriesCombobox();

            return _cbSavedQueries;
        }

        /// <summary>
        /// Rebuilds the options from scratch in the order Select().OrderBy(Created) returns. Each
        /// option's value is its position as a string ('0', '1', ...). Its label is the template
        /// Name, or the query text when the name is null or empty. Example: an unnamed template
        /// with query 'SELECT 1' followed by one named 'users' gives labels 'SELECT 1' and 'users'
        /// with values '0' and '1'.
        /// </summary>
        private void populateSavedQueriesCombobox() {
            _cbSavedQueries.Clear();
            if (_savedQueryManager == null) {
                return;
            }

            int index = 0;
            _savedQueryManager
                .Select()
                .OrderBy(x => x.Created)
                .Query()
                .ForEach(x => {
                    if(string.IsNullOrEmpty(x.Name)) {
                        _cbSavedQueries.AddOption(index + "", x.Query);
                    } else {
                        _cbSavedQueries.AddOption(index + "", x.Name);
                    }
                    
                    index++;
                });
        }

        /// <summary>
        /// Unhooks the change handler before disposing the combo box. It then nulls the field, so
        /// onSelected_SavedQueryCombo returns early if it still runs.
        /// </summary>
        private void disposeLastOperations() {
            if (_cbSavedQueries == null) {
                return;
            }

            if (_cbSavedQueries.JS != null) {
                _cbSavedQueries.JS.OnChange -= onSelected_SavedQueryCombo;
            }

            _cbSavedQueries.Dispose();
            _cbSavedQueries = null;
        }

        /// <summary>
        /// Skips the insert when an option already carries this SQL as its label, so executing the
        /// same query repeatedly adds one entry. New entries go to position 0 with the SQL as both
        /// value and label.
        /// </summary>
        private void addToSavedQueriesCombo(string sql) {
            var existing = _cbSavedQueries.Options.Find(o => o.Label == sql);
            if (existing != null) {
                // already exists
                return;
            }

            _cbSavedQueries.InsertOption(new OzGPC_Option(sql, sql, true), 0);
            _cbSavedQueries.Refresh();
        }

        /// <summary>
        /// Copies the selected option's query into the editor. The label, not the value, identifies
        /// the query, because loadQuery resolves it by template name. Any exception is caught and
        /// discarded, so the handler never propagates it.
        /// </summary>
        private void onSelected_SavedQueryCombo(object sender, OzAjaxUpdateArgs e) {
            try {
                if (_cbSavedQueries == null || _cbSavedQueries.Options == null) {
                    return;
                }

                var selectedQueryOpt = _cbSavedQueries.Options.Find(o => o.IsSelected);
                if (selectedQueryOpt == null) {
                    return;
                }

                var query = loadQuery(selectedQueryOpt.Label);
                _sqlEditor.Value = query;
                _sqlEditor.Refresh();
            } catch {

            }
        }

        #region default query logic
        /// <summary>
        /// Maps a combo label back to SQL. If a template's Name equals the label, the first such
        /// template's Query is returned; otherwise the label itself is the SQL, which fits unnamed
        /// templates labelled with their query text. A null manager also returns the label
        /// unchanged.
        /// </summary>
        private string loadQuery(string label) {
            if (_savedQueryManager == null) {
                return label;
            }

            var result = _savedQueryManager.Select().Where(x => x.Name == label).Query();
            if (result.Count == 0) {
                return label;
            }

            return result[0].Query;
        }

        /// <summary>
        /// Requires _cbSavedQueries to exist, so it depends on createLastOperations having run.
        /// Returns an empty string for an empty list, otherwise the query behind the first option.
        /// </summary>
        private string getDefaultQuery() {
            if (_cbSavedQueries.Options.Count == 0) {
                return "";
            }

            var firstOpt = _cbSavedQueries.Options[0];
            return loadQuery(firstOpt.Label);
        }

        #endregion

        protected override List<OzHtmlHead> HeadElements() {
            var list = base.HeadElements();
            list.Add(new OzHtmlHead_CSS("Database_Test.css"));
            return list;
        }

        private void subscribeDatabaseConnectionEvents() {
            _database.OnConnected += Database_OnConnected;
            _database.OnDisconnected += Database_OnDisconnected;
        }

        /// <summary>
        /// The null check covers events that arrive before the input box is built or after Dispose
        /// has cleared the label.
        /// </summary>
        private void Database_OnConnected(object sender, OzConnEventArgs e) {
            if (_lbDisconnected == null) {
                return;
            }

            _lbDisconnected.CSS.Box.Display = BoxDisplay.None;
            _lbDisconnected.RefreshStyle();
        }

        private void Database_OnDisconnected(object sender, OzConnEventArgs e) {
            if (_lbDisconnected == null) {
                return;
            }

            _lbDisconnected.CSS.Box.Display = BoxDisplay.Block;
            _lbDisconnected.RefreshStyle();
        }

        private void UpdateOnError() {
            ClearTable(); // clear table if there is an error
        }

        /// <summary>
        /// Empties the table and hides the pager and the header. Unlike ClearRows, it also
        /// refreshes the table and hides the surrounding controls.
        /// </summary>
        private void ClearTable() {
            _tableResult.Clear();
            _tableResult.Refresh();

            // remove paging
            _paging.CSS.Box.Display = BoxDisplay.None;
            _paging.RefreshStyle();

            // remove table header
            _header.CSS.Box.Display = BoxDisplay.None;
            _header.RefreshStyle();
        }


        /// <summary>
        /// IsDisposed is tested twice: the first test avoids taking the lock, and the second stops
        /// a thread that waited on SYNC from disposing again. Handlers are removed before the
        /// controls that raise them are disposed, and base.Dispose runs last.
        /// </summary>
        public override void Dispose() {
            if (IsDisposed) {
                return;
            }
            lock (SYNC) {
                if (IsDisposed) {
                    return;
                }


                if (_database != null) {
                    _database.OnConnected -= Database_OnConnected;
                    _database.OnDisconnected -= Database_OnDisconnected;
                }

                if (searchText != null) {
                    searchText.OnInputValueChanged -= SearchText_OnInputValueChanged;
                    searchText.Dispose();
                    searchText = null;
                }

                if (_contentList != null) {
                    _contentList.Dispose();
                    _contentList = null;
                }

                if (_lbDisconnected != null) {
                    _lbDisconnected.Dispose();
                    _lbDisconnected = null;
                }

                if (_sqlEditor != null) {
                    _sqlEditor.Dispose();
                    _sqlEditor = null;
                }

                if (_tableResult != null) {
                    _tableResult.Dispose();
                    _tableResult = null;
                }

                if (_paging != null) {
                    _paging.OnPaging -= Paging_OnPaging;
                    _paging.Dispose();
                    _paging = null;
                }

                disposeLastOperations();

                if (_header != null) {
                    _header.Dispose();
                    _header = null;
                }

                if (_lbSqlMessage != null) {
                    _lbSqlMessage.Dispose();
                    _lbSqlMessage = null;
                }

                if (btnExecute != null) {
                    if (btnExecute.JS != null) {
                        btnExecute.JS.OnClick -= Execute_OnClick;
                    }

                    btnExecute.Dispose();
                    btnExecute = null;
                }

                if (_columnNames != null) {
                    _columnNames = null;
                }

                if (_rows != null) {
                    _rows = null;
                }

                // _filtered is emptied rather than set to null.
                if (_filtered != null) {
                    _filtered.Clear();
                }

                unsubscribedSavedQueryChanges();

                base.Dispose();
            }
        }
        /// <summary>
        /// When the rows fit on one page the control is hidden.
        /// </summary>
        private void UpdatePaging() {
            // With 20 rows per page, 20 or fewer matching rows (including zero) hide the pager. 45
            // rows show it, with TotalNumberOfItems 45 starting at item 0.
            if(_filtered.Count <= _itemsPerPage) {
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
        /// The code treats e.Info.From as 1-based and converts it to a 0-based start. From 21
        /// redraws rows 20 to 39 of _filtered, numbered 21 to 40. No filter argument is passed, so
        /// cells are drawn without highlighting.
        /// </summary>
        private void Paging_OnPaging(object sender, PagingEventArgs e) {
            GenerateRows(e.Info.From - 1);
        }

        /// <summary>
        /// Built before any query runs, so the label starts from the current _lastOperation,
        /// usually null; UpdateTableHeader sets the real text later. The label must stay the first
        /// item, because UpdateTableHeader reads it at index 0.
        /// </summary>
        private OzGPC_List CreateTableHeader() {
            var label = new OzGPC_Label(CyneTraStrings.Substring(_lastOperation, 30), "16px");
            label.Bold = true;
            label.CSS.Box.MarginLeft = "10px";
            label.CSSUpdate();

            var searchComponent = AddSearchField();
            searchComponent.CSS.Box.MarginRight = "10px";
            searchComponent.CSSUpdate();

            var header = new OzGPC_List();
            header.Orientation = OzListItemType.Vertical;
            header.Class = "Database_Test_TableHeader";
            header.AddItems(label, searchComponent);

            return header;
        }

        /// <summary>
        /// Shows the full SQL text of the last execution and makes the header visible with flex
        /// layout.
        /// </summary>
        private void UpdateTableHeader() {
            var label = _header[0] as OzGPC_Label;
            label.Text = _lastOperation;
            label.Refresh();

            // show header
            _header.CSS.Box.Display = BoxDisplay.Flex;
            _header.RefreshStyle();
        }

        /// <summary>
        /// Redraws one page from _filtered: old records are disposed, the column row is added, then
        /// up to _itemsPerPage rows starting at from. The end index is clamped to the list size:
        /// with 45 rows and from 40, maxRowIndex becomes 45 and GetRange returns 5 rows numbered 41
        /// to 45.
        /// </summary>
        private void GenerateRows(int from = 0, string filter = "") {
            ClearRows();
            AddColumnNames(); // column names added

            // result table generation
            if (_filtered == null) {
                return; // no result rows
            }

            int maxRowIndex = from + _itemsPerPage; // range set for the page
            if (maxRowIndex > _filtered.Count) {
                maxRowIndex = _filtered.Count;
            }

            List<string[]> filteredList = _filtered.GetRange(from, maxRowIndex - from);
            int i = from; // counter for displayed row numbers

            foreach (var row in filteredList) {
                // Each row starts with a running number cell (from + 1 onwards), which is why
                // AddColumnNames puts an empty cell first.
                _tableResult.AddItem(new OzGPC_HtmlRaw(++i), width: "auto", height: "auto"); // add row number

                foreach (var cell in row) {
                    // add this and other rows to the result table
                    var data = new OzGPC_TableData(new OzGPC_HtmlRaw(CyneTraStrings.HtmlSpecialChars(cell, false)));

                    // The caller passes filter already lower-cased, so this is a case-insensitive
                    // substring match. An empty filter highlights nothing.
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
        /// Disposes each record before clearing the list, so the old cell controls are released on
        /// every redraw.
        /// </summary>
        private void ClearRows() {
            foreach(var r in _tableResult.Records) {
                r.Dispose();
            }
            _tableResult.Records.Clear();
        }

        /// <summary>
        /// Nothing is drawn when the last successful query returned no column names.
        /// </summary>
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

        /// <summary>
        /// The key-up script posts the typed text, URI-encoded, as a client action, so searching
        /// runs while the user types. The OnChange script is removed, leaving key-up as the
        /// trigger.
        /// </summary>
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
        /// The steps run in this order: SetFilteredRows shrinks _filtered, UpdatePaging resizes the
        /// pager to the new count, and GenerateRows redraws the first page with matches
        /// highlighted.
        /// </summary>
        private void SearchText_OnInputValueChanged(object sender, OzAjaxUpdateArgs_WithItemT<string> e) {
            SetFilteredRows(e.Item.ToLower());
            UpdatePaging();

            GenerateRows(0, e.Item.ToLower());
        }

       
        /// <summary>
        /// Rebuilds _filtered from _rows, keeping a row once if any cell contains the filter; the
        /// break stops a row with several matching cells from being added twice. An empty filter
        /// matches every cell, so clearing the search restores all rows. The original row arrays
        /// are added here, not copies.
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
    }
}
