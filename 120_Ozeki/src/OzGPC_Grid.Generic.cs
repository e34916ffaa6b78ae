/*
 * A web grid control that shows the items of an OzItemManager<T> as an HTML table, with paging,
 * column ordering, search, checkbox selection, row previews, a delete button and header icons.
 * initGrid builds the parts in a fixed order; then GenerateTable, under the SYNC lock, adjusts the
 * filter, queries the item manager, turns each item into an OzGridRecord of cells and builds table
 * rows, headers and paging from them. Item manager events either remove a shown row at once or set
 * managerDirtyFlag, which IndexB and IndexAjax_UpdateIfNeeded consume by regenerating the table.
 * Checked items live in _selectedRows, keyed by record ID, across page changes and regenerations.
 * A column order chosen by a header click is saved to the persistent session under a URL-and-type
 * key and reapplied on the first render.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Ozeki.Web;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Collections.Concurrent;

namespace Ozeki
{
    /// <summary>
    /// The OzA_Model attribute ties this grid to OzGPC_Grid_Model, which is the type the Model
    /// property casts base.Model to.
    /// </summary>
    [OzA_Model(typeof(OzGPC_Grid_Model), "Grid")]
    public class OzGPC_Grid<T> : OzGPC_Grid where T : OzManagedItem, new()
    {
        /// <summary>
        /// Holds the records built from the last ItemManager.SelectItems(Filter) call. That call is
        /// bounded by Filter.Start and Filter.Count, so in practice this is the current page. The
        /// Page selection handler and UnSelect work on this list. disposeGridRecords and Dispose
        /// dispose its records.
        /// </summary>
        private List<OzGridRecord> _gridRecords;    //All the records in the filter.
        /// <summary>
        /// Lazily filled by ListHeaderStyle and cleared in Dispose.
        /// </summary>
        private OzA_ListHeader _cacheOfListHeader;

        /// <summary>
        /// Set by setItemDescription during initGrid. ItemDescription builds it from typeof(T) only
        /// if it is still null.
        /// </summary>
        private OzEntityDescription _cacheOfItemDescription;

        /// <summary>
        /// False until selectItems or OrderItems first runs. The item manager event handlers ignore
        /// events while it is false, and IndexB uses it to choose between the first-render path and
        /// the dirty-flag path.
        /// </summary>
        private bool TableGenerated = false;
        //The grid fills all the features into this list.
        private List<OzPropertyDesc> _itemDescPropertiesCache;

        /// <summary>
        /// Starts every session key made by GenerateSessionDataKey for storing a column order.
        /// </summary>
        private const string OrderPrefix = "GridOrder_";
        /// <summary>
        /// Set when an item change needs a full rebuild, or when removing a single row fails. Only
        /// IndexB and IndexAjax_UpdateIfNeeded read it; they regenerate the table and then clear
        /// it.
        /// </summary>
        private bool managerDirtyFlag = false;

        /// <summary>
        /// Checked items keyed by record ID. It is read and written from request handlers, the
        /// background delete job and the background search task. Dispose sets it to null, and the
        /// row-building and selection helpers check for that.
        /// </summary>
        private ConcurrentDictionary<string, T> _selectedRows;

        //The model represents the generated html.
        public new OzGPC_Grid_Model Model
        {
            get
            {
                // Returns null if the base model is not an OzGPC_Grid_Model.
                return base.Model as OzGPC_Grid_Model;
            }
        }

        //Html head elements are registered here.
        protected override List<OzHtmlHead> HeadElements()
        {
            // Each grid page gets the grid stylesheet and script as head elements.
            return new List<OzHtmlHead>()
            {
                new OzHtmlHead_CSS("Grid.css"),
                new OzHtmlHead_Script("Grid.js")
            };
        }

        //The display manager deals with the display settings and features, like: colors, fonts, searching...
        public OzGridDisplayManager<T> Display { get; private set; }
        public OzA_ListHeader ListHeaderStyle
        {
            get
            {
                // Falls back to a default OzA_ListHeader when the item type has no such attribute,
                // so the getter does not return null.
                if (_cacheOfListHeader != null)
                {
                    return _cacheOfListHeader;
                }
                _cacheOfListHeader = ItemDescription.Attribute<OzA_ListHeader>();
                if(_cacheOfListHeader == null)
                {
                    _cacheOfListHeader = new OzA_ListHeader();
                }
                return _cacheOfListHeader;
            }
        }
        public OzEntityDescription ItemDescription
        {
            get
            {
                if (_cacheOfItemDescription == null)
                {
                    // Builds the description from T only when none was set.
                    _cacheOfItemDescription = OzEntityDescription.Create(typeof(T));
                }
                return _cacheOfItemDescription;
            }
            set
            {
                _cacheOfItemDescription = value;
            }
        }
        private string _uniqueID;
        public override string ToString()
        {
            // _uniqueID is a random string made in initGrid, so two grids of the same item type
            // print differently.
            return "Grid " + ItemDescription.NiceTypeName + " " + _uniqueID;
        }

        //The item manager deals with the input/output and ordering.
        public OzItemManager<T> ItemManager { get; private set; }

        #region ItemManager Events

        /// <summary>
        /// Hooks the grid to the manager's item events. All three failure events share one handler.
        /// Dispose unhooks the same six handlers, so any handler added here must also be removed
        /// there.
        /// </summary>
        private void attachToDataProvider(OzItemManager<T> dataProvider)
        {
            ItemManager = dataProvider;
            ItemManager.OnItemAdded += dataProvider_OnItemAdded;
            ItemManager.OnItemAddFailed += dataProvider_OnItemFailed;
            ItemManager.OnItemUpdated += dataProvider_OnItemUpdated;
            ItemManager.OnItemUpdateFailed += dataProvider_OnItemFailed;
            ItemManager.OnItemDeleted += dataProvider_OnItemDeleted;
            ItemManager.OnItemDeleteFailed += dataProvider_OnItemFailed;
        }
        /// <summary>
        /// Does not touch the table directly. When the new item passes the filter, setting the
        /// dirty flag makes the next IndexB or ajax update rebuild the page so the item can appear
        /// at its sorted position.
        /// </summary>
        private void dataProvider_OnItemAdded(object sender, OzEventArgs<T> e)
        {
            if (!TableGenerated)
            {
                //Grid is deactivated or deleted.
                return;
            }

            //Add the item to the preview if there is empty space.
            if (!isItemMatchFilter(e.Item))
            {
                return;
            }
            //Update the screen, the new item can be immediately seen.
            managerDirtyFlag = true;
        }
        /// <summary>
        /// An item that no longer matches the filter is removed at once if it is shown. Any
        /// matching item, shown or not, sets the dirty flag, because it may now belong on the page
        /// or its cells may have changed.
        /// </summary>
        private void dataProvider_OnItemUpdated(object sender, OzEventArgs<T> e)
        {
            if (!TableGenerated)
            {
                //Grid is deactivated or deleted.
                return;
            }

            // A shown row whose updated item still matches stays in place until the dirty rebuild.
            if (!isItemMatchFilter(e.Item))
            {
                //The item updated, it is no longer in the filter.
                //It need to be removed from the item view.
                if (isItemInView(e.Item))
                {
                    removeRowFromTable(e.Item);
                }
                return;
            }
            managerDirtyFlag = true;
        }
        /// <summary>
        /// Only rows actually present in the table are removed. A deleted item on another page
        /// changes nothing here.
        /// </summary>
        private void dataProvider_OnItemDeleted(object sender, OzEventArgs<T> e)
        {
            if (!TableGenerated)
            {
                //Grid is deactivated or deleted.
                return;
            }

            if (!isItemInView(e.Item))
            {
                return;
            }
            removeRowFromTable(e.Item);
        }
        private void dataProvider_OnItemFailed(object sender, OzItemListArgsWithMessage<T> e)
        {
            // Add, update and delete failures all surface through the same message box text.
            displayMessageBox(e.Message);
        }

        #endregion

        /// <summary>
        /// After Dispose, MessageBox is null and the message is dropped. Pending browser executes
        /// are cleared before setting the text, so only this message is shown.
        /// </summary>
        private void displayMessageBox(string message)
        {
            if (Model.MessageBox == null)
            {
                return;
            }
            Model.MessageBox.ClearExecutesFromAllBrowsers();
            Model.MessageBox.Text = message;
            Model.MessageBox.Show(null);
        }
        /// <summary>
        /// Builds a fresh filter that copies only the combined expression, the search text and the
        /// hidden column indexes from Filter. It then runs an in-memory query over a one-element
        /// list, so the grid's current page position plays no part. A result count of zero means
        /// the item would not be listed.
        /// </summary>
        private bool isItemMatchFilter(T item)
        {
            OzItemFilter<T> newFilter = new OzItemFilter<T>();
            newFilter.Add(Filter.CombinedExpression());
            newFilter.SearchText = Filter.SearchText;
            newFilter.HiddenColumnsIndexes.AddRange(Filter.HiddenColumnsIndexes.ToList());

            OzMemoryQuery<T> memQuery = new OzMemoryQuery<T>(new T[] { item }.ToList());
            int count = memQuery.Select().SelectItems(newFilter).Count;
            if (count == 0)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Scans a copy of the rendered rows for a record whose ID equals the item's ID. Before the
        /// first generation it always answers false.
        /// </summary>
        private bool isItemInView(T item)
        {
            if (!TableGenerated)
            {
                return false;
            }

            //Update the previously generated records.
            List<OzGPC_GridTableRow> records = Model.Table.Model.GetRecordsCopy();
            foreach (OzGPC_GridTableRow record in records)
            {
                if (record.Record.ID == item.ID)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// The error text from TryAdd is not used here. Null records are ignored.
        /// </summary>
        public void AddNewRecord(T record, OzAjaxUpdateArgs e)
        {
            if (record == null)
            {
                return;
            }
            string error;
            ItemManager.TryAdd(record, out error);
        }
        /// <summary>
        /// A null list is ignored. Grid refresh relies on the manager's item events.
        /// </summary>
        public void AddNewRecords(List<T> records)
        {
            if (records == null)
            {
                return;
            }
            ItemManager.Add(records);
        }
        /// <summary>
        /// Removes a snapshot of the currently checked items. The virtual overload lets derived
        /// grids change what the delete button removes.
        /// </summary>
        public virtual void RemoveRecords(bool isDispose = true)
        {
            ItemManager.Remove(SelectedRows, isDispose);
        }
        public void RemoveRecords(List<T> toRemove, bool isDispose = true)
        {
            ItemManager.Remove(toRemove, isDispose);
        }

        /// <summary>
        /// Null records are ignored. Any OnItemUpdated event the manager raises for the item
        /// reaches dataProvider_OnItemUpdated.
        /// </summary>
        public void UpdateRecord(string id, T record)
        {
            if (record == null)
            {
                return;
            }
            ItemManager.UpdateItem(record);
        }
        /// <summary>
        /// Removes one row without regenerating the whole page: it decrements the filter total,
        /// drops the record and its selection, unhooks and disposes the row, and refreshes the
        /// table, count label and control. Any failure is logged and falls back to the dirty flag,
        /// so the next render rebuilds the page from the item manager.
        /// </summary>
        private void removeRowFromTable(T item)
        {
            if (!TableGenerated)
            {
                //Grid is deactivated or deleted.
                return;
            }
            try
            {
                OzGPC_GridTableRow row;
                //Remove from Shown List.
                int index = getTableRow(item, out row);
                if (index == -1)
                {
                    // Throwing here routes a missing row into the catch block, which schedules a
                    // full rebuild.
                    throw new Exception("The row representing the item could not be found.");
                }
                // When the last row goes, for example Total 1 becomes 0, a rebuild is scheduled
                // instead. generateRecords then produces the empty placeholder row.
                Filter.Total--;
                if (Filter.Total <= 0)
                {
                    managerDirtyFlag = true;
                    return;
                }
                _gridRecords.Remove(row.Record);
                // Drops the selection so the selected count does not include an item that is no
                // longer listed.
                _selectedRows.TryRemove(row.Record.ID, out _);

                // Unhook the handlers before the row is disposed so the row no longer calls back
                // into the grid.
                wireDownTableRowEvents(row);
                Model.Table.RemoveRow(row);
                Model.Table.Refresh();
                row.Dispose();
                setSelectedCountText();
                refreshSelectedCount();
                Refresh();
            }
            catch(Exception ex)
            {
                OzLogger.Log(LogSourceGPC, LogLevel.Error, $"Error occured while removing row from table. {ex.Message} Item: {item}");
                managerDirtyFlag = true;
            } 
        }
        /// <summary>
        /// Matches on Record.Object.ID within a copy of the rendered rows. It returns -1 and a null
        /// row when the item is not shown.
        /// </summary>
        private int getTableRow(T item, out OzGPC_GridTableRow row)
        {
            List<OzGPC_GridTableRow> currentRecords = Model.Table.RecordsCopy;
            int indexToDelete = currentRecords.FindIndex(r => r.Record.Object.ID == item.ID);
            if (indexToDelete >= 0)
            {
                row = currentRecords[indexToDelete];
            }
            else
            {
                row = null;
            }
            return indexToDelete;
        }

        /// <summary>
        /// Raised by the refresh icon before the items are reloaded.
        /// </summary>
        public event EventHandler OnRefreshButtonClicked;
        private void CallOnRefreshButtonClicked()
        {
            OnRefreshButtonClicked.Raise(this, EventArgs.Empty);
        }

        #region Filters

        /// <summary>
        /// Created in addFilterManager; it owns the Filter that every query in this grid uses.
        /// </summary>
        public OzGridFilterManager<T> FilterManager { get; private set; }

        //The default filter manages the paging, the ordering and the search.
        public OzItemFilter<T> Filter
        {
            // Null until addFilterManager runs during initGrid, and again after Dispose.
            get
            {
                if (FilterManager == null)
                {
                    return null;
                }
                return FilterManager.Filter;
            }
        }

        /// <summary>
        /// Creates the filter manager and an empty filter form, then sets up the default order and
        /// extra conditions. The order comes from the entity description's OrderByProperty, but
        /// only if its list attribute is an OzA_ListHeader. The caller's filter expression is added
        /// last, on top of any type condition.
        /// </summary>
        private void addFilterManager(OzEntityDescription entityDescription, Expression<Func<T, bool>> filter = null)
        {
            FilterManager = new OzGridFilterManager<T>(this, entityDescription);
            Model.FilterForm = new OzGPC_FilterForm();
            if (ItemDescription.OrderDefined)
            {
                OzA_ListHeader attr = ItemDescription.OrderByProperty.ListAttr as OzA_ListHeader;
                if (attr != null)
                {
                    OzItemOrder itemOrder = new OzItemOrder()
                    {
                        Direction = ItemDescription.OrderByDirection,
                        PropertyName = attr.Name
                    };
                    FilterManager.Filter.Order = itemOrder;
                }
            }

            if (ItemDescription.T != typeof(T))
            {
                Type type = ItemDescription.T;
                // When the description describes a type other than T, only items whose runtime
                // type is assignable to that type are listed. For example, with T a base class and
                // the description for one subclass, other subclasses are filtered out.
                Filter.Add(x => type.IsAssignableFrom(x.GetType()));
            }
            if (filter != null)
            {
                FilterManager.Filter.Add(filter);
            }
        }
        #endregion

        /// <summary>
        /// The whole selection and rebuild runs under SYNC. Helpers such as disposeGridRecords lock
        /// SYNC again, which works because a C# lock is re-entrant on the same thread.
        /// </summary>
        public void GenerateTable(bool refreshRequested = false)
        {
            lock (SYNC)
            {
                selectItems(refreshRequested);
                refreshGridAfterGridGeneration(refreshRequested);
            }
        }
        /// <summary>
        /// Copies the filter's total, start and page size into the paging control. selectItems
        /// calls this before generateTable, because generateRows takes its starting index and page
        /// size from Model.Paging.
        /// </summary>
        private void UpdatePaging(bool refresh)
        {
            if (Model == null || Model.Paging == null)
            {
                return;
            }
            Model.Paging.TotalNumberOfItems = Filter.Total;
            Model.Paging.FromItem = Filter.Start;
            Model.Paging.ItemsPerPage = Display.ItemsPerPage;
            Model.Paging.UpdatePaging(refresh);
        }
        /// <summary>
        /// The table is pushed to the browser again only when the caller asked for a refresh.
        /// </summary>
        private void refreshGridAfterGridGeneration(bool refreshRequested)
        {
            if (!refreshRequested)
            {
                return;
            }
            Model.Table.Refresh();
        }

        #region generate

        /// <summary>
        /// Disposes the old rows, builds new ones from the records, swaps them into the table, and
        /// then builds the header and paging. The records themselves are not disposed here, because
        /// the caller passes in the list it has just built.
        /// </summary>
        private void generateTable(List<OzGridRecord> records, bool refresh)
        {
            if (Model == null)
            {
                return;
            }
            if (Model.Table == null)
            {
                return;
            }
            cleanupPreviousTable();
            List<OzGPC_GridTableRow> rows = generateRows(records);
            Model.Table.ReplaceRecords(rows);

            //Display table, columnHeader.
            if (Display.HideColumnHeaders != true)
            {
                List<int> colHiddenIndexList = FilterManager.Filter.HiddenColumnsIndexes;
                // GenerateColumnHeaders reads the first row from Model.Table, so this must follow
                // ReplaceRecords.
                displayTableHeader(colHiddenIndexList);
            }
            displayPaging(refresh);
        }

        /// <summary>
        /// Turns each record into a table row numbered from Model.Paging.FromItem. For example,
        /// with FromItem 50 the first row gets index 50. Returns an empty list when the model or
        /// paging is missing. Any exception is swallowed, so the rows built before the failure are
        /// still returned.
        /// </summary>
        private List<OzGPC_GridTableRow> generateRows(List<OzGridRecord> records)
        {
            List<OzGPC_GridTableRow> rows = new List<OzGPC_GridTableRow>();
            if (Model == null)
            {
                return rows;
            }
            if (Model.Paging == null)
            {
                return rows;
            }
            List<OzGridRecord> localRecords = records.ToList();
            var index = Model.Paging.FromItem;
            //Selected/Hidden
            List<int> hiddenList = FilterManager.Filter.HiddenColumnsIndexes;
            var maxItemsPerPage = Model.Paging.ItemsPerPage;
            // Decided once per page, so every row either gets the order cell or none does.
            bool isordered = IsOrderColumnRequired();
            try
            {
                //Show/Hide checkbox.
                if (FilterManager.CheckBoxesVisible == OzVisibility.Visible)
                {
                    // With checkboxes shown, rows also pick up their checked state and the
                    // highlight of the current record.
                    addVisibleRecordsToGrid(rows, index, localRecords, isordered, hiddenList);
                }
                else
                {
                    addNonVisibleRecordsToGrid(rows, index, localRecords, isordered, hiddenList);
                }
            }
            catch (Exception)
            {
            };
            return rows;
        }

        /// <summary>
        /// Returns without rows when _selectedRows is null, which is the case after Dispose.
        /// </summary>
        private void addVisibleRecordsToGrid(List<OzGPC_GridTableRow> rows, int index, List<OzGridRecord> records, bool isordered, List<int> hiddenList)
        {
            if (_selectedRows == null)
            {
                return;
            }
            for (int j = 0, end = records.Count; j < end; j++)
            {
                addVisibleRecordToGrid(j, records[j], rows, ref index, records, isordered, hiddenList);
            }
        }
        /// <summary>
        /// i is the position within this page, which addUpDownArrow uses to link a row to rows[i -
        /// 1]. index is the absolute position passed to the row, and it is advanced by reference so
        /// the caller's loop sees the next value.
        /// </summary>
        private void addVisibleRecordToGrid(int i, OzGridRecord rec, List<OzGPC_GridTableRow> rows, ref int index, List<OzGridRecord> records, bool isordered, List<int> hiddenList)
        {
            //Check if its selected.
            SetIsSelectedPropOfRow_from_selectedRowsList(rec);
            OzGPC_GridTableRow row = CreateRow(rec, hiddenList, index);
            addUpDownArrow(row, isordered, rec.IsTemp, i, rows);

            // Keeps the highlight of the last selected record when its page is rebuilt.
            if (Current != null && Current.ID == rec.ID)
            {
                //Change the background color of the table row and puts the image of the preview panel into the DIV.
                SetSelectedRow(row);
            }
            wireUpTableRowEvents(row);
            // Items implementing IOzGridRowFormatter can restyle their own row after it is built.
            if (rec.Object is IOzGridRowFormatter formatter)
            {
                formatter.FormatRow(row);
            }
            rows.Add(row);
            index++;
        }
        /// <summary>
        /// Same as the visible path, but without restoring checked state or highlighting the
        /// current record.
        /// </summary>
        private void addNonVisibleRecordsToGrid(List<OzGPC_GridTableRow> rows, int index, List<OzGridRecord> records, bool isordered, List<int> hiddenList)
        {
            if (_selectedRows == null)
            {
                return;
            }
            int length = records.Count;
            for (var j = 0; j < length; j++)
            {
                var record = records[j];
                OzGPC_GridTableRow row = CreateGridTableRow(record, hiddenList, index);
                //record is unselectable.
                addUpDownArrow(row, isordered, record.IsTemp, j, rows);
                wireUpTableRowEvents(row);

                if (record.Object is IOzGridRowFormatter formatter)
                {
                    formatter.FormatRow(row);
                }
                rows.Add(row);
                index++;
            }
        }

        /// <summary>
        /// Rows whose record has IsTemp set get no click or check handlers. wireDownTableRowEvents
        /// removes the same two handlers.
        /// </summary>
        private void wireUpTableRowEvents(OzGPC_GridTableRow record)
        {
            if (record.Record.IsTemp)
            {
                return;
            }
            record.JS.OnClick += record_OnSelectedRow;
            record.OnCheckedChanged += Record_OnCheckedChanged;
            //Backward compatibility.
            record.SelectAble = true;
        }

        /// <summary>
        /// Unchecked records get null rather than false. Records without an ID are never shown as
        /// checked.
        /// </summary>
        private void SetIsSelectedPropOfRow_from_selectedRowsList(OzGridRecord row)
        {
            if (_selectedRows == null)
            {
                return;
            }
            string id = row.ID;
            if (string.IsNullOrEmpty(id))
            {
                row.IsSelected = null;
            }
            else if (_selectedRows.ContainsKey(id))
            {
                row.IsSelected = true;
            }
            else
            {
                row.IsSelected = null;
            }
        }

        /// <summary>
        /// Decides whether a column may be dropped for this item: true means empty. A null
        /// container counts as filled. Hidden columns always count as empty and Visible columns
        /// never do; any other setting reads the value. Null or an empty ToString() counts as
        /// empty, so "" is empty but 0 ("0") is not. A value equal to the item itself is never
        /// empty. A value that is an OzGPC control is disposed after the test; GetCell reads the
        /// property again later.
        /// </summary>
        private bool IsNullorEmpty(object item, OzPropertyDesc propDesc)
        {
            if (item == null)
            {
                return false;
            }
            switch (propDesc.ListAttr.Visible)
            {
                case OzVisibility.Hidden:
                    return true;

                case OzVisibility.Visible:
                    return false;

                default:
                    object value = propDesc.Info.GetValue(item);
                    bool isNullOrEmpty = false;
                    if (!item.Equals(value))
                    {
                        isNullOrEmpty = value == null || string.IsNullOrEmpty(value.ToString());
                    }

                    if (value is OzGPC gpc)
                    {
                        gpc.Dispose();
                        gpc = null;
                    }

                    return isNullOrEmpty;
            }
        }
        /// <summary>
        /// Returns nothing unless the list header enables RemoveEmptyColumns. Only one item is
        /// tested here; keepColumnsIfNeccessary then checks the others.
        /// </summary>
        private List<OzPropertyDesc> createPropertyListToRemove(T item)
        {
            List<OzPropertyDesc> propsToRemove = new List<OzPropertyDesc>();
            if (ListHeaderStyle == null|| ListHeaderStyle.RemoveEmptyColumns == false)
            {
                return propsToRemove;
            }

            foreach (OzPropertyDesc propDesc in GetItemDescProperties())
            {
                OzManagedItem containerItem = GetPropertyContainerItem(propDesc, item);
                if (IsNullorEmpty(containerItem, propDesc))
                {
                    propsToRemove.Add(propDesc);
                }
            }
            return propsToRemove;
        }
        /// <summary>
        /// Takes the first candidate that has a value in any item, removes it from the list and
        /// recurses. Each pass rescues one column. For example, with candidates [A, B] where B is
        /// filled only in the second item, pass one removes B and pass two finds nothing and stops.
        /// Recursion depth is at most the number of candidates.
        /// </summary>
        private void keepColumnsIfNeccessary(List<OzPropertyDesc> propsToRemove, IEnumerable<T> items)
        {
            //It would not show all the cells, if it is not necessary.
            OzPropertyDesc dataToShow = null;
            foreach (OzPropertyDesc prop in propsToRemove)
            {
                bool isFilled = false;
                foreach (T item in items)
                {
                    OzManagedItem containerItem = GetPropertyContainerItem(prop, item);
                    if (!IsNullorEmpty(containerItem, prop))
                    {
                        isFilled = true;
                        break;
                    }
                }
                if (isFilled)
                {
                    dataToShow = prop;
                    break;
                }
            }
            if (dataToShow != null)
            {
                propsToRemove.Remove(dataToShow);
                //Rerun it to check the values again.
                keepColumnsIfNeccessary(propsToRemove, items);
            }
        }
        /// <summary>
        /// Returns no columns for a null item set. Otherwise it keeps every property, in
        /// ItemDescProperties order, that is not empty in all items.
        /// </summary>
        private List<OzPropertyDesc> findCellsToInclude(List<OzPropertyDesc> ItemDescProperties, IEnumerable<T> items)
        {
            List<OzPropertyDesc> cellsToInclude = new List<OzPropertyDesc>();
            if (items == null)
            {
                return cellsToInclude;
            }
            T firstItem = items.FirstItem();
            List<OzPropertyDesc> propsToRemove = createPropertyListToRemove(firstItem);
            keepColumnsIfNeccessary(propsToRemove, items);

            foreach (OzPropertyDesc prop in ItemDescProperties)
            {
                if (!propsToRemove.Contains(prop))
                {
                    cellsToInclude.Add(prop);
                }
            }
            return cellsToInclude;
        }

        /// <summary>
        /// Matches by list attribute name, not by reference, so two descriptions of the same column
        /// compare equal.
        /// </summary>
        private bool isPropInList(List<OzPropertyDesc> proplist, OzPropertyDesc prop)
        {
            foreach (OzPropertyDesc p in proplist)
            {
                if (p.ListAttr.Name == prop.ListAttr.Name)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the column properties that will be displayed in the grid.
        /// </summary>
        /// <returns></returns>
        private List<OzPropertyDesc> GetItemDescProperties(List<T> itemsWithPowersToInclude = null)
        {
            // Once cached, the list is returned as is, whatever itemsWithPowersToInclude holds.
            if (_itemDescPropertiesCache != null)
            {
                return _itemDescPropertiesCache;
            }
            // The power properties found in the items passed to the first call become part of the
            // cached column set.
            _itemDescPropertiesCache = GetItemDescProperties_PowersIncluded(itemsWithPowersToInclude);

            //After the shake remove/filter options.
            if (Display.IgnoreProperties != null)
            {
                _itemDescPropertiesCache = _itemDescPropertiesCache.Where(x => !Display.IgnoreProperties.Contains(x.ListAttr.Name)).ToList();
            }
            if (Display.RequiredProperties != null)
            {
                _itemDescPropertiesCache = _itemDescPropertiesCache.Where(x => Display.RequiredProperties.Contains(x.ListAttr.Name)).ToList();
            }
            foreach (OzPropertyDesc prop in _itemDescPropertiesCache)
            {
                OzA_List attr = prop.ListAttr;
                //Its a List property based on: FormType or OzGFormDefaultInputs.
                if (attr.Type == null)
                {
                    if (OzGFormDefaultInputs.TryGet(prop.Info.PropertyType, out var form) && form.List != null && form.List.Type != null)
                    {
                        attr.Type = form.List.Type;
                    }
                    else
                    {
                        attr.Type = null;
                    }
                }
            }
            //List ordering
            _itemDescPropertiesCache = _itemDescPropertiesCache.OrderBy(x => x.ListAttr.Order).ToList();

            return _itemDescPropertiesCache;
        }

        private List<OzPropertyDesc> GetItemDescProperties_PowersIncluded(List<T> itemsWithPowers)
        {
            // Only properties that carry a list attribute become columns.
            List<OzPropertyDesc> mainDescProps = ItemDescription.Properties.Where(x => x.ListAttr != null).ToList();
            // Powers are considered only when T itself implements IOzPowerHost and items were
            // supplied.
            if (typeof(IOzPowerHost).IsAssignableFrom(typeof(T)) == false)
            {
                return mainDescProps;
            }
            if (itemsWithPowers == null || itemsWithPowers.Count == 0)
            {
                return mainDescProps;
            }
            // Each power type of each item adds its listed properties, except name and
            // description, that are not already present, in the order they are found.
            foreach (T item in itemsWithPowers)
            {
                if (item is IOzPowerHost powerhost)
                {
                    var powers = powerhost.PowerHost.GetPowers();
                    foreach (Type powerT in powers)
                    {
                        OzEntityDescription powerDesc = OzEntityDescription.Create(powerT);
                        var powerProps = powerDesc.Properties.Where(filterPowerProp).ToList();
                        foreach (OzPropertyDesc powerProp in powerProps)
                        {
                            if (!mainDescProps.Contains(powerProp))
                            {
                                mainDescProps.Add(powerProp);
                            }
                        }
                    }
                }
            }
            return mainDescProps;
        }

        /// <summary>
        /// Rejects properties without a list attribute, with an empty list name, or named "name" or
        /// "description" in any letter case, so powers do not add duplicate name or description
        /// columns.
        /// </summary>
        private bool filterPowerProp(OzPropertyDesc propertyDesc)
        {
            if (propertyDesc.ListAttr == null)
            {
                return false;
            }

            //This is the property which shows the name of the item.
            //We dont bother with this.
            if (string.IsNullOrEmpty(propertyDesc.ListAttr.Name))
            {
                return false;
            }

            string name = propertyDesc.ListAttr.Name.ToLowerInvariant();
            if (name == "name")
            {
                return false;
            }
            if (name == "description")
            {
                return false;
            }
            return true;
        }
        #endregion


        #region remove
        /// <summary>
        /// Unhooks the delete click handler while leaving the button in place.
        /// </summary>
        internal void RemoveDeleteHandler()
        {
            if (DeleteButton != null && DeleteButton.JS != null)
            {
                DeleteButton.JS.OnClick -= BtDelete_OnClick;
            }
        }
        #endregion

        #region display table/columnheader

        /// <summary>
        /// TableGenerated is set first, so from here on the item manager events are acted on. Old
        /// records and rows are disposed before the query. The filter's start and count are
        /// adjusted before SelectItems. Paging is updated before generateTable because the rows
        /// take their numbering from it.
        /// </summary>
        private void selectItems(bool refresh)
        {
            TableGenerated = true;
            disposePreviousTable();
            configureFilterForPaging();
            List<T> items = ItemManager.SelectItems(Filter);
            _gridRecords = generateRecords(items);
            UpdatePaging(refresh);
            generateTable(_gridRecords, refresh);
            showSelectedCount(refresh);
            if (Filter != null)
            {
                // Filter.Total here is the value left by the SelectItems call above.
                hidePagingIfNotEnoughItems(Filter.Total, refresh);
            }
        }

        /// <summary>
        /// Header errors are swallowed, so a failure leaves the table without new headers rather
        /// than breaking the render.
        /// </summary>
        private void displayTableHeader(List<int> hiddenList)
        {
            try
            {
                //GenerateColumnHeaders generates the column header list based on the record's Load column attributes.
                List<OzGPC_GridTableColumnHeader> headerList = GenerateColumnHeaders();

                if (Model.Table.Header != null)
                {
                    //Check has record combo.
                    if (Model.Table.Header.CheckCombo != null && Model.Table.Header.CheckCombo.Check != null)
                    {
                        // The header check box state is saved because SetHeader may reset it.
                        bool isChecked = Model.Table.Header.CheckCombo.Check.IsChecked;
                        int comboIndex = Model.Table.Header.CheckCombo.Combo.SelectedIndex;
                        Model.Table.SetHeader(headerList, hiddenList, Filter);
                        // The saved check state is put back only when the combo shows its first
                        // entry.
                        if (Model.Table.Header.CheckCombo.Check.IsChecked != isChecked && comboIndex == 0)//no item.
                        {
                            Model.Table.Header.CheckCombo.Check.IsChecked = isChecked;
                        }
                    }
                    else
                    {
                        Model.Table.SetHeader(headerList, hiddenList, Filter);
                    }
                }
                else
                {
                    Model.Table.SetHeader(headerList, hiddenList, Filter);
                }
            }
            catch { }
        }

        /// <summary>
        /// Generates the column headers from the cells of the first row.
        /// </summary>
        /// <returns>Returns the list of column headers.</returns>
        private List<OzGPC_GridTableColumnHeader> GenerateColumnHeaders()
        {
            var list = new List<OzGPC_GridTableColumnHeader>();
            List<OzGPC_GridTableRow> rowslist = Model.Table.RecordsCopy;
            if (rowslist.Count == 0)
            {
                return list;
            }

            List<OzGridCell> record;
            try
            {
                record = rowslist[0].Record.GetCells();
                if (record == null)
                {
                    return list;
                }
            }
            catch
            {
                return list;
            }

            //normal properties
            foreach (OzGridCell item in record)
            {
                addColumnHeader(item, list);
            }

            //order property
            if (IsOrderColumnRequired())
            {
                OzGPC_GridTableColumnHeader column = new OzGPC_GridTableColumnHeader("Order", "");
                column.SetHead(new OzGPC_HtmlRaw("Order"));
                list.Add(column);
            }

            return list;
        }

        private void addColumnHeader(OzGridCell item, List<OzGPC_GridTableColumnHeader> headerList)
        {
            OzGPC_GridTableColumnHeader header = createColumnHeaderGPC(item);
            // Columns that collapse on phones get the MobileTD class.
            if (item.ListAttribute.Collapse == OzA_List.OzCollapse.MobilePhone)
            {
                header.AddClass("MobileTD");
            }
            headerList.Add(header);
        }

        private OzGPC_GridTableColumnHeader createColumnHeaderGPC(OzGridCell item)
        {
            OzA_List attribute = item.ListAttribute;
            // The label is only for display; attribute.Name becomes the header name that
            // ColumnHeaderClick uses as the order property.
            string name = attribute.Label ?? attribute.Name;
            OzGPC header = createColumnHeaderLabel(item, name);

            OzGPC_GridTableColumnHeader column = new OzGPC_GridTableColumnHeader(attribute.Name, attribute.Popup);
            column.SetHead(header);
            return column;
        }

        private OzGPC createColumnHeaderLabel(OzGridCell item, string name)
        {
            // The text is wrapped as raw HTML.
            return new OzGPC_HtmlRaw(name);
        }

        /// <summary>
        /// cleanupPreviousTable to remove the preview rows, disposes the row html elements for memory management.
        /// </summary>
        private void cleanupPreviousTable()
        {
            // Only the rendered rows are removed; the records are left to the caller.
            disposeModelTable();
        }
        /// <summary>
        /// disposePreviousTable is basically the dispose function of the grid, cleans up the references.
        /// </summary>
        private void disposePreviousTable()
        {
            // Used before a new query, when both the old records and the old rows are discarded.
            disposeGridRecords();
            disposeModelTable();
        }

        private void disposeGridRecords()
        {
            // The null check is repeated inside the lock. The loop runs over a copy before the
            // list is cleared.
            if (_gridRecords == null)
            {
                return;
            }
            if (SYNC == null)
            {
                return;
            }
            lock (SYNC)
            {
                if (_gridRecords == null)
                {
                    return;
                }
                foreach (OzGridRecord item in _gridRecords.ToList())
                {
                    item.Dispose();
                }
                _gridRecords.Clear();
            }
        }
        private void disposeModelTable()
        {
            // The disposed and null checks are repeated inside the lock because Dispose may run on
            // another thread.
            if (IsDisposed || Model.Table == null)
            {
                return;
            }
            lock (SYNC)
            {
                if (IsDisposed || Model.Table == null)
                {
                    return;
                }
                // Handlers are removed before RemoveRows(true) so disposed rows no longer call
                // back into the grid.
                wireDownTableRowEvents(Model.Table);
                Model.Table.RemoveRows(true);
            }
        }
        private void wireDownTableRowEvents(OzGPC_GridTable table)
        {
            if (table == null)
            {
                return;
            }
            // Iterates a copy, so rows removed meanwhile do not break the loop.
            foreach (OzGPC_GridTableRow row in table.RecordsCopy)
            {
                if (row != null)
                {
                    wireDownTableRowEvents(row);
                }
            }
        }

        private void wireDownTableRowEvents(OzGPC_GridTableRow row)
        {
            if (row == null)
            {
                return;
            }
            if (row.JS != null)
            {
                row.JS.OnClick -= record_OnSelectedRow;
            }
            // Removing a handler that was never added is harmless, so temp rows can pass through
            // here too.
            row.OnCheckedChanged -= Record_OnCheckedChanged;
        }
        #endregion

        #region generating runtime.

        /// <summary>
        /// Generates the OzGridRowRecord collection from the ItemManager.
        /// </summary>
        /// <returns></returns>
        protected virtual List<OzGridRecord> generateRecords(IEnumerable<T> items)
        {
            // Returns an empty list for null items or before the display manager exists.
            List<OzGridRecord> gridRecords = new List<OzGridRecord>();
            if (items == null || Display == null)
            {
                return gridRecords;
            }

            // When the filter total is zero, the result is a single placeholder record with one
            // empty cell per column, and no power or empty-column analysis runs.
            if (Filter.Total == 0) //nem kell a powers miatt/mert nincs sor amire meg kell
            {
                gridRecords.Add(generateEmptyRow());
                return gridRecords;
            }

            List<T> itemsWithPowers = items.ToList();
            List<OzPropertyDesc> itemDescProperties = GetItemDescProperties(itemsWithPowers);

            //Remove these cells from the list - they are empty.
            List<OzPropertyDesc> cellsToInclude = findCellsToInclude(itemDescProperties, itemsWithPowers);

            foreach (T item in itemsWithPowers)
            {
                OzGridRecord row = generateRow(item, cellsToInclude);
                // Items whose row could not be built are left out, so the page may hold fewer
                // records than the query returned.
                if (row != null)
                {
                    gridRecords.Add(row);
                }
            }
            return gridRecords;
        }

        /// <summary>
        /// Builds one cell for each included column. Any exception drops the whole record by
        /// returning null.
        /// </summary>
        private OzGridRecord generateRow(T item, List<OzPropertyDesc> cellsToInclude)
        {
            try
            {
                OzGridRecord row = new OzGridRecord(item);
                foreach (OzPropertyDesc propDesc in cellsToInclude)
                {
                    OzGridCell cell = GetCell_PowersIncluded(propDesc, item);
                    if (cell != null)
                    {
                        row.Add(cell);
                    }
                }

                return row;
            }
            catch
            {
            }
            return null;
        }

        //Returns the value for the cell. In case of OzPower, it gets the item from the power.
        private OzGridCell GetCell_PowersIncluded(OzPropertyDesc propDesc, T item)
        {
            // For power hosts, the value is read from the power that declares the property.
            OzManagedItem containerItem = GetPropertyContainerItem(propDesc, item);
            return GetCell(propDesc, containerItem);
        }
        /// <summary>
        /// A null container, such as a power that could not be found, makes GetValue throw. The
        /// catch then yields a cell with a null value and no Info, so one bad property blanks a
        /// cell without losing the row.
        /// </summary>
        private OzGridCell GetCell(OzPropertyDesc propDesc, OzManagedItem item)
        {
            try
            {
                PropertyInfo propertyInfo = propDesc.Info;
                object value = propertyInfo.GetValue(item, null);
                return new OzGridCell(propDesc.ListAttr, value)
                {
                    Info = propertyInfo
                };
            }
            catch
            {
                return new OzGridCell(propDesc.ListAttr, null);
            }
        }

        /// <summary>
        /// The placeholder record has no object and cannot be selected. Each of its cells has Type
        /// set to OzGPC and no value.
        /// </summary>
        private OzGridRecord generateEmptyRow()
        {
            List<OzPropertyDesc> itemDescProperties = GetItemDescProperties();
            OzGridCell cell = null;
            OzGridRecord emptyRecord = new OzGridRecord
            {
                Selectable = false,
                Object = null
            };
            foreach (OzPropertyDesc property in itemDescProperties)
            {
                if (property.ListAttr != null)
                {
                    cell = new OzGridCell(property.ListAttr, null)
                    {
                        Type = typeof(OzGPC)
                    };

                    emptyRecord.Add(cell);
                }
            }
            return emptyRecord;
        }



        #region powers

        /// <summary>
        /// Ordinary items hold all their properties. For a power host, properties in the
        /// description's ListProperties are read from the item itself, and the rest from the power
        /// that declares them. That lookup returns null when no power does.
        /// </summary>
        private OzManagedItem GetPropertyContainerItem(OzPropertyDesc propDesc, T item)
        {
            if (!(item is IOzPowerHost powerHost))
            {
                return item;
            }
            if (ItemDescription.ListProperties.Contains(propDesc))
            {
                return item;
            }
            return GetPropertyContainerPower(propDesc, powerHost);
        }

        /// <summary>
        /// Scans each power's listed properties and compares them with ==. The first match decides
        /// which power instance is returned.
        /// </summary>
        private OzPower GetPropertyContainerPower(OzPropertyDesc propDesc, IOzPowerHost powerHost)
        {
            var powers = powerHost.PowerHost.GetPowers();
            foreach (Type powerType in powers)
            {
                OzEntityDescription powerDesc = OzEntityDescription.Create(powerType);
                List<OzPropertyDesc> powerProps = powerDesc.Properties.Where(x => x.ListAttr != null).ToList();
                foreach (OzPropertyDesc powerProp in powerProps)
                {
                    if (powerProp == propDesc)
                    {
                        return powerHost.PowerHost.GetPower(powerType);
                    }
                }
            }
            return null;
        }
        #endregion
        /// <summary>
        /// Createrow is the main generation code for the rows.
        /// </summary>
        /// <param name="row">The row data item.</param>
        /// <param name="hiddenList">The hidden columns.</param>
        /// <param name="index">The index of the row in the result list.</param>
        /// <returns></returns>
        protected OzGPC_GridTableRow CreateGridTableRow(OzGridRecord row, List<int> hiddenList, int index)
        {
            return CreateRow(row, hiddenList, index);
        }

        /// <summary>
        /// Createrow is the main generation code for the rows.
        /// </summary>
        /// <param name="row">The row data item.</param>
        /// <param name="hiddenList">The hidden columns.</param>
        /// <param name="index">The index of the row in the result list.</param>
        /// <returns></returns>
        protected virtual OzGPC_GridTableRow CreateRow(OzGridRecord row, List<int> hiddenList, int index)
        {
            // The current search text is passed along with the record, the hidden columns and the
            // absolute row index.
            return new OzGPC_GridTableRow(row, hiddenList, Filter.SearchText, index);
        }


        private bool IsOrderColumnRequired()
        {
            // The order column appears only with an ordered item manager and when the display
            // enables it.
            return ItemManager is OzItemManagerOrdered<T> and not null && Display.OrderColumnVisible;
        }
        /// <summary>
        /// Does nothing unless the order column is shown. Rows flagged to display an empty cell get
        /// a blank "order" cell so every row keeps the same column count. Otherwise the row is
        /// linked to the previous row in the page and given the item manager, and then its up and
        /// down arrows are added.
        /// </summary>
        private void addUpDownArrow(OzGPC_GridTableRow record, bool isordered, bool displayAsEmptyCell, int i, List<OzGPC_GridTableRow> rows)
        {
            if (!isordered)
            {
                return;
            }
            if (displayAsEmptyCell)
            {
                record.Model.Add(new OzGPC_GridTableData("order", new OzGPC()));
                return;
            }
            if (i > 0)
            {
                //Connection between the records.
                OzGPC_GridTableRow prev = rows[i - 1];
                prev.Next = record;
                record.Previous = prev;
            }
            record.Manager = ItemManager;
            record.AddUpDownArrowToModel();
        }
        #endregion

        #region paging

        private void addPaging()
        {
            // The paging control is created with fixed constructor arguments, and Paging_OnPaging
            // handles its page changes.
            Model.Paging = new OzGPC_GridPaging(0, 100);
            Model.Paging.OnPaging += Paging_OnPaging;
            Model.Paging.Mode = OzGPC_GridPaging.DisplayMode.Enhanced;
        }
        /// <summary>
        /// Sets the page size and keeps the start offset valid before a query. prevtotal is the
        /// total from the previous query. A new search text starts at zero. A start at or beyond
        /// the old total moves back one page from the end. For example, total 120, page size 50 and
        /// start 150 give start 70. With a total no larger than the page size, start becomes 0.
        /// </summary>
        private void configureFilterForPaging()
        {
            if (Filter == null)
            {
                return;
            }
            if (Display is null == false)
            {
                Filter.Count = Display.ItemsPerPage;
            }
            int prevtotal = Filter.Total;
            if (Model.Paging == null)
            {
                return;
            }
            if (!string.IsNullOrEmpty(Filter.SearchText))
            {
                Filter.Start = 0;
                return;
            }
            if (Filter.Start == 0 || Filter.Start < prevtotal)
            {
                return;
            }
            if (prevtotal > Filter.Count)
            {
                Filter.Start = prevtotal - Filter.Count;
                return;
            }
            Filter.Start = 0;
        }

        #region displaypaging
        /// <summary>
        /// Page numbers are hidden when everything fits on one page; for example, 50 items at 50
        /// per page hide them.
        /// </summary>
        private void displayPaging(bool refresh)
        {
            if (IsDisposed)
            {
                return;
            }
            if (Model.Paging.TotalNumberOfItems <= Display.ItemsPerPage)
            {
                hidePageNumbers(refresh);
                return;
            }
            showPageNumbers(refresh);
        }

        /// <summary>
        /// Hiding also resets FromItem to 0. It does nothing if the numbers are already hidden.
        /// </summary>
        private void hidePageNumbers(bool refresh)
        {
            if (Model.Paging.CSS.Box.Display == BoxDisplay.None)
            {
                return;
            }
            Model.Paging.CSS.Box.Display = BoxDisplay.None;
            Model.Paging.FromItem = 0;
            RefreshPaging(refresh);
        }

        private void hidePagingIfNotEnoughItems(int numOfItems, bool refresh)
        {
            // Model.Paging.ItemsPerPage has just been set by UpdatePaging to the display's page
            // size.
            if (numOfItems > Model.Paging.ItemsPerPage)
            {
                return;
            }
            if (Model.Paging.CSS.Box.Display == BoxDisplay.None)
            {
                return;
            }
            Model.Paging.FromItem = 0;
            Model.Paging.CSS.Box.Display = BoxDisplay.None;
            RefreshPaging(refresh);
        }
        /// <summary>
        /// RefreshStyle is used when a refresh was requested, and CSSUpdate otherwise.
        /// </summary>
        private void RefreshPaging(bool refresh)
        {
            if (Model.Paging == null)
            {
                return;
            }
            if (refresh)
            {
                Model.Paging.RefreshStyle();
                return;
            }
            Model.Paging.CSSUpdate();
        }
        private void showPageNumbers(bool refresh)
        {
            if (Model.Paging.CSS.Box.Display == BoxDisplay.None)
            {
                // The Display property is removed rather than set, so the paging box returns to
                // its stylesheet default.
                Model.Paging.CSS.Box.RemoveCSS(BoxPropertiesEnum.Display);
                RefreshPaging(refresh);
            }
        }
        #endregion

        private void Paging_OnPaging(object sender, PagingEventArgs e)
        {
            lock (SYNC)
            {
                // From is one-based, so page "from 51" becomes Filter.Start 50. The page is then
                // queried, rebuilt and refreshed under SYNC.
                Filter.Start = e.Info.From - 1;
                Filter.Count = Display.ItemsPerPage;
                List<T> items = ItemManager.SelectItems(Filter);
                _gridRecords = generateRecords(items);
                if (Model != null)
                {
                    generateTable(_gridRecords, true);
                    Model.Table.Refresh();
                }
            }
        }

        #endregion

        private void Record_OnCheckedChanged(object sender, OzEventArgs<bool> e)
        {
            // Only row senders are handled. A row is added to or removed from _selectedRows by
            // record ID, and the count label is then updated.
            if (!(sender is OzGPC_GridTableRow gpcrow))
            {
                return;
            }
            OzManagedItem item = gpcrow.Record.Object;
            OzAjaxUpdateArgs_ItemSelected clickEvent = new OzAjaxUpdateArgs_ItemSelected(item);
            if (e.Item)
            {
                // In single-select mode the other checked rows are unchecked on screen and the
                // selection is replaced with this one item.
                if (SelectedRows.Count > 0 && Display.MultiSelect == false)
                {
                    //Uncheck the other one
                    List<OzGPC_GridTableRow> recordsCopy = Model.Table.RecordsCopy;
                    foreach (var selectedRow in _selectedRows)
                    {
                        var tableRow = recordsCopy.FirstOrDefault(i => i.Record.ID == selectedRow.Key);
                        if (tableRow != null)
                        {
                            tableRow.UnCheckRow(false);
                        }
                    }
                    _selectedRows.Clear();
                    //Add the current checkbox
                    _selectedRows.TryAdd(gpcrow.Record.ID, (T)item);
                }             //end of UnCheck
                else
                {
                    // In multi-select mode, checking a row that is already stored removes it, so
                    // the dictionary acts as a toggle.
                    if (_selectedRows.ContainsKey(gpcrow.Record.ID))
                    {
                        _ = _selectedRows.TryRemove(gpcrow.Record.ID, out _);
                    }
                    else
                    {
                        _ = _selectedRows.TryAdd(gpcrow.Record.ID, (T)item);
                    }
                }
                SetSelectedCount();

                return;
            }
            // When a row is unchecked, its entry is removed if present, and the count label is
            // updated only in that case.
            OzGridRecord row = gpcrow.Record;
            if (_selectedRows.ContainsKey(row.ID))
            {
                _ = _selectedRows.TryRemove(row.ID, out _);
                SetSelectedCount();
            }
        }

        #region deletebutton

        /// <summary>
        /// The button is stored on the model, so it is null when the checkbox column is hidden and
        /// after Dispose.
        /// </summary>
        public OzGPC_Button DeleteButton
        {
            get
            {
                return Model.Delete;
            }
            private set
            {
                Model.Delete = value;
            }
        }

        private void BtDelete_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            var background = OzFeatureBackground.Instance;
            //Remove
            background.BackgroundThreadCPUAsync.RunJobAsync("OzGPC_Grid<T>/BtDelete_OnClick", () =>
            {
                RemoveSelectedItems();
            });
        }
        public void RemoveSelectedItems(bool isDispose = true)
        {
            // Whether anything was checked is read before removal. The selection, the header check
            // box and the label are reset only in that case.
            bool hadAny = _selectedRows.Count > 0;
            RemoveRecords(isDispose);
            if (hadAny)
            {
                ClearSelected();
                if (Model.Table != null)
                {
                    if (Model.Table.Header.CheckCombo != null)
                    {
                        Model.Table.Header.CheckCombo.Check.UnCheck();
                    }
                }
                refreshSelectedCount();
            }
        }

        #endregion

        /// <summary>
        /// ClearSelected removes the selected items without touching the input list.
        /// </summary>
        public void ClearSelected()
        {
            // The label text is not updated here; callers refresh it themselves.
            if (_selectedRows != null)
            {
                _selectedRows.Clear();
            }
        }

        #region order

        private void ColumnHeaderClick(object sender, OzAjaxUpdateArgs e)
        {
            if (!(sender is OzGPC_GridTableColumnHeader header))
            {
                return;
            }
            // The header's name and current order mode form the new order, which is applied and
            // then stored for this page and item type.
            OzItemOrder order = new OzItemOrder()
            {
                PropertyName = header.Name,
                Direction = header.OrderMode
            };

            OrderItems(order);
            SaveOrderToSession(e.Request, order);
        }

        /// <summary>
        /// Applies the order, queries the current filter and rebuilds the table. Unlike
        /// selectItems, it does not adjust the start offset or update paging. TableGenerated is set
        /// so item events are handled afterwards. isRefresh controls only the final push of the
        /// table.
        /// </summary>
        private void OrderItems(OzItemOrder order, bool isRefresh = true)
        {
            Filter.Order = order;
            List<T> items = ItemManager.SelectItems(Filter);
            _gridRecords = generateRecords(items);
            if (Model == null)
            {
                return;
            }
            TableGenerated = true;
            generateTable(_gridRecords, true);
            if (isRefresh)
            {
                Model.Table.Refresh();
            }
        }

        private void SaveOrderToSession(OzHttpRequestParams request, OzItemOrder order)
        {
            // Nothing is saved without a session, an order or a usable key.
            if (request == null || request.Session == null || order == null)
            {
                return;
            }

            string serializedOrder = OzSerialize.Serialize(order);
            string key = GenerateSessionDataKey(request);
            if (string.IsNullOrEmpty(key))
            {
                return;
            }

            request.Session.AddOrUpdatePersistentSessionData(key, serializedOrder);
        }

        /// <summary>
        /// Returns null when there is no session, no key or no stored value, so IndexB falls back
        /// to a plain GenerateTable.
        /// </summary>
        private OzItemOrder LoadOrderFromSession(OzHttpRequestParams request)
        {
            if (request == null || request.Session == null)
            {
                return null;
            }

            string key = GenerateSessionDataKey(request);
            if (string.IsNullOrEmpty(key) || !request.Session.TryGetPersistentSessionData(key, out string serializedOrder))
            {
                return null;
            }

            return OzSerialize.Deserialize<OzItemOrder>(serializedOrder);
        }

        /// <summary>
        /// Builds "GridOrder_" + URL up to its first '&amp;' + ";;" + the full type name of T. For
        /// example, a URL ending in ?a=List&amp;x=1 contributes only up to ?a=List, so further
        /// query parameters share one stored order. Different item types on one page get separate
        /// keys.
        /// </summary>
        private string GenerateSessionDataKey(OzHttpRequestParams request)
        {
            if (request == null)
            {
                return string.Empty;
            }

            Type type = typeof(T);
            string url = request.Context.Request.Url.ToString();

            if (url.Contains("&"))
            {
                url = url.Substring(0, url.IndexOf("&"));
            }

            return OrderPrefix + url + ";;" + type.ToString();
        }

        private void LoadItemOrder(OzItemOrder order, bool refresh)
        {
            //Order the items
            OrderItems(order, refresh);
        }
        #endregion

        #region search

        private void DisplayManager_SearchTextChanged(object sender, OzAjaxUpdateArgs_WithItemT<string> e)
        {
            // The search text is lower-cased with the current culture. An unchanged text does
            // nothing.
            string tolower = e.Item.ToLower();
            if (Filter.SearchText == tolower)
            {
                return;
            }

            const int backgroundSearchThreshold = 10000;
            // With more than 10000 matching items, the search runs on a separate task that
            // rechecks disposal under SYNC. Smaller sets are searched synchronously within the
            // request.
            if (Filter.Total > backgroundSearchThreshold)
            {
                _ = Task.Factory.StartNew(() =>
                {
                    lock (SYNC)
                    {
                        if (IsDisposed)
                        {
                            return;
                        }
                        Filter.SearchText = tolower;
                        Filter.Count = Display.ItemsPerPage;
                        GenerateTable(true);
                    }
                });
            }
            else
            {
                Filter.SearchText = tolower;
                Filter.Count = Display.ItemsPerPage;
                GenerateTable(true);
            }
        }
        #endregion

        #region overrides

        /// <summary>
        /// On the first render the grid is built from a stored column order if one exists, and
        /// otherwise with the default order. The dirty flag is cleared because the table has just
        /// been built. Later renders rebuild only when an item event has set the flag.
        /// </summary>
        public override void IndexB(OzHttpRequestParams r)
        {
            if (!TableGenerated)
            {
                OzItemOrder order = LoadOrderFromSession(r);
                if (order != null)
                {
                    //Order the items
                    LoadItemOrder(order, true);
                }
                else
                {
                    GenerateTable(true);
                }
                managerDirtyFlag = false;
                base.IndexB(r);
                return;
            }
            if (managerDirtyFlag)
            {
                GenerateTable(true);
                managerDirtyFlag = false;
            }
            base.IndexB(r);
        }


        /// <summary>
        /// Ajax updates rebuild a dirty table before the base class sends its changes. A disposed
        /// grid sends nothing.
        /// </summary>
        protected override void IndexAjax_UpdateIfNeeded(OzHttpRequestParams request)
        {
            if (IsDisposed)
            {
                return;
            }
            if (managerDirtyFlag)
            {
                GenerateTable(true);
                managerDirtyFlag = false;
            }
            base.IndexAjax_UpdateIfNeeded(request);
        }
        #endregion

        #region selected count

        private void addSelectedCountLabel()
        {
            // setItemDescription has normally created the dictionary already; this keeps the label
            // code from seeing null.
            if (_selectedRows == null)
            {
                _selectedRows = new ConcurrentDictionary<string, T>();
            }
            Model.SelectedCount = new OzGPC_Label();
            setSelectedCountText();
        }

        /// <summary>
        /// The label is refreshed only when a refresh was requested and its text actually changed.
        /// </summary>
        private void showSelectedCount(bool refresh)
        {
            if (Model.SelectedCount == null)
            {
                return;
            }

            if (!refresh)
            {
                return;
            }
            if (setSelectedCountText())
            {
                refreshSelectedCount();
            }

        }
        /// <summary>
        /// Updates the label text and pushes it only when the text changed.
        /// </summary>
        private void SetSelectedCount()
        {
            if (Model.SelectedCount == null)
            {
                return;
            }

            if (setSelectedCountText())
            {
                refreshSelectedCount();
            }
        }

        /// <summary>
        /// With checkboxes hidden it shows "total item(s)"; otherwise "selected/total item(s)
        /// selected". For example, 1 of 25 gives "1/25 item selected" and 3 of 25 gives "3/25 items
        /// selected". It returns true only when the text changed, so callers skip needless
        /// refreshes.
        /// </summary>
        private bool setSelectedCountText()
        {
            int selected = SelectedRows.Count;
            int total = Filter.Total;
            string selectedCount = FilterManager.CheckBoxesVisible == OzVisibility.Hidden
                ? getItemCount(total)
                : getSelectedCount(selected, total);
            if (Model.SelectedCount.Text != selectedCount)
            {
                Model.SelectedCount.Text = selectedCount;
                return true;
            }
            return false;
        }

        private void refreshSelectedCount()
        {
            if (Model.SelectedCount is null)
            {
                return;
            }
            Model.SelectedCount.Refresh();
        }


        /// <summary>
        /// Disposes the label and clears it from the model; the null checks elsewhere then skip
        /// label work.
        /// </summary>
        private void disposeSelectedCount()
        {
            if (Model.SelectedCount == null)
            {
                return;
            }
            Model.SelectedCount.Dispose();
            Model.SelectedCount = null;
        }
        /// <summary>
        /// Counts the items matching the filter's combined expression with QueryCountFast. The
        /// search text and paging are not applied.
        /// </summary>
        private int getFilteredTotalCount()
        {
            return ItemManager.Select().Where(Filter.CombinedExpression()).QueryCountFast();
        }

        private string getSelectedCount(int count, int total)
        {
            const string format = "{0}/{1} {2} selected";
            string itemWord = (count == 1 || count == 0) ? "item" : "items";
            count.ToString(CultureInfo.InvariantCulture);
            total.ToString(CultureInfo.InvariantCulture);
            return string.Format(format, count, total, itemWord);
        }

        /// <summary>
        /// The word follows the total: 0 gives "0 item", 1 gives "1 item" and 2 gives "2 items".
        /// </summary>
        private string getItemCount(int total)
        {
            const string format = "{0} {1}";
            string itemWord = (total == 1 || total == 0) ? "item" : "items";
            total.ToString(CultureInfo.InvariantCulture);
            return string.Format(format, total, itemWord);
        }
        #endregion

        #region OnSelectedRow
        /// <summary>
        /// The record of the last selected row. Row generation highlights the row with the same ID
        /// when the page is rebuilt.
        /// </summary>
        public OzGridRecord Current { get; internal set; }
        private void addSelectedRows()
        {
            // Replaces the dictionary, discarding any current selection.
            _selectedRows = new ConcurrentDictionary<string, T>();
        }

        public List<T> SelectedRows
        {
            get
            {
                // Returns a snapshot list; it is empty when nothing is stored or after Dispose.
                if (_selectedRows != null)
                {
                    return _selectedRows.Values.ToList();
                }
                return new List<T>();
            }
        }

        /// <summary>
        /// All selects every matching item across pages by querying with start 0 and count
        /// ItemManager.Count, then replaces the selection with them. The page size is then restored
        /// to ItemsPerPage and the start to its saved value. Page selects or clears only the
        /// records of the current page. Unchecking All clears the whole selection.
        /// </summary>
        private void TableAllRowSelected(object sender, OzCheckChangedArgs e)
        {
            switch (e.Selection)
            {
                case OzGridSelection.All:
                    if (e.IsChecked == true)
                    {
                        int filterFrom = Filter.Start;
                        Filter.Start = 0;
                        Filter.Count = ItemManager.Count;
                        List<T> items = ItemManager.SelectItems(Filter);
                        OzGridSelectManager<T>.OnAllPageRowUnSelect(_selectedRows);
                        OzGridSelectManager<T>.OnAllPageRowSelect(items, _selectedRows);

                        //Update the filter selection count.
                        Filter.Start = 0;
                        Filter.Count = Display.ItemsPerPage;
                        SetSelectedCount();//count of _selectedRows.

                        //restore values.
                        Filter.Start = filterFrom;
                    }
                    else
                    {
                        OzGridSelectManager<T>.OnAllPageRowUnSelect(_selectedRows);
                        SetSelectedCount();
                    }
                    break;
                case OzGridSelection.Page:
                    if (e.IsChecked == true)
                    {
                        OzGridSelectManager<T>.OnAllPageRowUnSelect(_selectedRows);
                        OzGridSelectManager<T>.OnAllRowSelect(_gridRecords, _selectedRows);
                        SetSelectedCount();
                    }
                    else
                    {
                        OzGridSelectManager<T>.OnAllRowUnSelect(_gridRecords, _selectedRows);
                        SetSelectedCount();
                    }
                    break;
            }
        }

        #region preview
        /// <summary>
        /// Toggles or inserts the preview row when previews are enabled, raises the item selected
        /// event, and navigates to the item's details URL when the list header asks for details.
        /// With the Both behaviour a preview opens but no navigation happens.
        /// </summary>
        private void record_OnSelectedRow(object sender, OzAjaxUpdateArgs e)
        {
            OzGPC_GridTableRow row = sender as OzGPC_GridTableRow;
            if (row == null)
            {
                return;
            }
            if (IsPreviewEnabled())
            {
                if (!HasPreview(row))
                {
                    InsertPreview(row);
                }
                else
                {
                    SetPreviewVisibility(row);
                }
            }

            //Preview will also call this function because preview is a row and has a standard click event.
            T data = (T)row.Record.Object;
            OnSelectedRow(data, e);

            //Check if details is defined
            //if yes, get the details url and set it as the redirect value
            if (!IsDetailsRowClickEnabled())
            {
                return;
            }
            string url = data.GetURL();
            if (url != null)
            {
                var response = e.Response;
                string nextstring = OzGPC_Button_Details.GetUrl(e.Request, url);
                response.NavigateTo(nextstring);
            }
        }

        /// <summary>
        /// Invokes every time when an item selected.
        /// </summary>
        /// <param name="row"></param>
        public void OnSelectedRow(T row, OzAjaxUpdateArgs e)
        {
            // Wraps the session, request parameters, response and item into the selection args
            // passed to CallOnItemSelected.
            var args = new OzAjaxUpdateArgs_ItemSelected(e.Session, e.RequestParameters, e.Response, row);
            CallOnItemSelected(args);
        }

        /// <summary>
        /// Inserts a preview row right after the clicked row. Its single cell spans as many columns
        /// as the clicked row has cells and starts visible. Nothing is inserted when the row is not
        /// found or no preview control can be built.
        /// </summary>
        private void InsertPreview(OzGPC_GridTableRow row)
        {
            int index = Model.Table.RecordsCopy.IndexOf(row);
            OzGPC panel = CreatePreviewGPC(row);

            if (index > -1 && panel != null)
            {
                panel.CSS.Box.Display = BoxDisplay.Initial;
                panel.CSSUpdate();

                //Create the TR and put into the list.
                OzGPC_GridTableRow rowPanel = new OzGPC_GridTableRow()
                {
                    Class = "GridTRPreview",
                    IsPreview = true
                };
                OzGPC_GridTableData cell = new OzGPC_GridTableData(string.Empty, panel)
                {
                    Class = "GridTDPreview",
                    Colspan = row.Model.Count(),
                };

                List<OzGPC_GridTableData> cellList = new List<OzGPC_GridTableData> { cell, };
                rowPanel.Model.Data = cellList;
                Model.Table.InsertRow(index + 1, rowPanel);

                Model.Table.Refresh();
            }
        }

        /// <summary>
        /// Only called after HasPreview, so the next row exists. The preview cell switches between
        /// Initial and None; any other display value is left alone.
        /// </summary>
        private void SetPreviewVisibility(OzGPC_GridTableRow row)
        {
            List<OzGPC_GridTableRow> rows = Model.Table.RecordsCopy;
            int index = rows.IndexOf(row);
            if (index > -1)
            {
                if (rows[index + 1].IsPreview == true)
                {
                    OzGPC_GridTableData cell = rows[index + 1].Model.Get(0);
                    if (cell.Element.CSS.Box.Display == BoxDisplay.Initial)
                    {
                        cell.Element.CSS.Box.Display = BoxDisplay.None;
                    }
                    else if (cell.Element.CSS.Box.Display == BoxDisplay.None)
                    {
                        cell.Element.CSS.Box.Display = BoxDisplay.Initial;
                    }

                    cell.Element.RefreshStyle();
                }
            }
        }

        /// <summary>
        /// The last row has nothing after it, so it has no preview. Otherwise the preview is the
        /// row directly following it.
        /// </summary>
        private bool HasPreview(OzGPC_GridTableRow row)
        {
            List<OzGPC_GridTableRow> rows = Model.Table.RecordsCopy;
            int index = rows.IndexOf(row);
            if (index == rows.Count - 1)
            {
                return false;
            }
            return rows[index + 1].IsPreview == true;
        }

        /// <summary>
        /// The preview type comes from the list header's PreviewType and is created with the item
        /// as its only constructor argument. It must be an OzGPC. OzGPC_GridPreview controls also
        /// receive the row. Any exception gives null, and then no preview is shown.
        /// </summary>
        private OzGPC CreatePreviewGPC(OzGPC_GridTableRow row)
        {
            try
            {
                OzEntityDescription entityDescription = ItemDescription;
                if (!(entityDescription.HasAttribute<OzA_ListHeader>()))
                {
                    return null;
                }
                Type previewType = entityDescription.Attribute<OzA_ListHeader>().PreviewType;
                if (previewType == null)
                {
                    return null;
                }
                T item = (T)row.Record.Object;

                if (Activator.CreateInstance(previewType, item) is not OzGPC control)
                {
                    return null;
                }

                if (control is OzGPC_GridPreview previewConstrol)
                {
                    previewConstrol.SetRow(row);
                }

                return control;
            }
            catch
            {
            }
            return null;
        }

        private bool IsPreviewEnabled()
        {
            OzEntityDescription itemDescription = ItemDescription;
            if (!(itemDescription.HasAttribute<OzA_ListHeader>()))
            {
                return false;
            }
            var behaivorType = itemDescription.Attribute<OzA_ListHeader>().RowClickBehaviour;
            // Both Preview and Both enable the preview row.
            return behaivorType == OzEnum_RowClickBehaviour.Both
                || behaivorType == OzEnum_RowClickBehaviour.Preview;
        }

        private bool IsDetailsRowClickEnabled()
        {
            OzEntityDescription itemDescription = ItemDescription;
            if (!itemDescription.HasAttribute<OzA_ListHeader>())
            {
                return false;
            }
            var behaivorType = itemDescription.Attribute<OzA_ListHeader>().RowClickBehaviour;
            // Only Details navigates; Both does not.
            return behaivorType == OzEnum_RowClickBehaviour.Details;
        }
        #endregion
        /// <summary>
        /// Removes the highlight only when there was a previous selection, stores the new current
        /// record and highlights its row. The casts of the row objects to T throw if a record holds
        /// a different type.
        /// </summary>
        protected virtual void Table_SelectionChanged(object sender, TableSelectionChangedArgs e)
        {
            if (e.PreviousItem == null)
            {
                _ = (T)e.CurrentItem.Record.Object;
                Current = e.CurrentItem.Record;
            }
            else
            {
                UnformatSelectedRow();

                _ = (T)e.PreviousItem.Record.Object;
                _ = (T)e.CurrentItem.Record.Object;

                Current = e.CurrentItem.Record;
            }
            FormatSelectedRow(e.CurrentItem);
        }

        /// <summary>
        /// The virtual hooks let derived grids change how the selected row is styled.
        /// </summary>
        protected virtual void UnformatSelectedRow()
        {
            Model.Table.UnformatSelectedRow();
        }

        protected virtual void FormatSelectedRow(OzGPC_GridTableRow row)
        {
            Model.Table.FormatSelectedRow(row);
        }
        public virtual void SetSelectedRow(OzGPC_GridTableRow row)
        {
            Model.Table.SetSelectedRow(row);
        }

        #endregion

        #region unselect
        /// <summary>
        /// Clears the checked flag on the current page's records and empties the stored selection.
        /// The label text is updated but not pushed to the browser.
        /// </summary>
        public void UnSelect()
        {
            if (_selectedRows == null)
            {
                return;
            }
            if (_selectedRows.Count == 0)
            {
                return;
            }
            foreach (OzGridRecord row in _gridRecords)
            {
                row.IsSelected = null;
            }
            //_selectedRows is to store the selected items.
            //These items are stored there between page refreshes.
            //By the refresh we get the results and update the view accordingly based on the previous selecitons.
            _selectedRows.Clear();
            setSelectedCountText();
        }
        #endregion

        #region title
        /// <summary>
        /// The title is the plural type name with its first letter upper-cased.
        /// </summary>
        private void addTitleLabel()
        {
            //Title
            var filterAttr = ItemDescription.Attribute<OzA_ListHeader>();
            if (filterAttr == null)
            {
                filterAttr = new OzA_ListHeader();
            };

            string s = CyneTraStrings.UcFirst(ItemDescription.NiceTypeNamePlural);
            Display.SetTitleLabel(s);
        }
        #endregion

        /// <summary>
        /// Deals with the deletion and action buttons.
        /// </summary>
        public OzGridActionButtons ActionsButtons { get; private set; }

        /// <summary>
        /// Comes from the display manager, so it is unavailable after Dispose.
        /// </summary>
        public OzGPC Title
        {
            get
            {
                return Display.Title;
            }
        }

        #region footer
        /// <summary>
        /// With the checkbox column visible, the grid gets a delete button. Without it, rows cannot
        /// be selected and the paging bar takes the table's bottom border and rounded corners.
        /// Model.Paging must already exist, so addPaging runs earlier in initGrid.
        /// </summary>
        private void addDeleteButton()
        {
            if (Display.CheckboxColumnVisible == OzVisibility.Visible)
            {
                CreateDeleteButton();
                Model.NoneSelectAble = null;
            }
            else//no check box
            {
                Model.NoneSelectAble = true;
                Model.Paging.CSS.Border.BorderBottom = "1px solid #cecece";
                Model.Paging.CSS.Border.BottomLeftRadius = ".4rem";
                Model.Paging.CSS.Border.BottomRightRadius = ".4rem";
                Model.Paging.CSSUpdate();
            }
        }

        private void CreateDeleteButton()
        {
            DeleteButton = new OzGPC_Button("Delete");
            // RemoveDeleteHandler and Dispose remove this same handler.
            DeleteButton.JS.OnClick += BtDelete_OnClick;
            DeleteButton.Class = "OzGrayControlButton OzControlButton";
            DeleteButton.CSS.Box.MarginLeft = "10px";
            DeleteButton.CSSUpdate();
        }

        /// <summary>
        /// Added only when the type has an OzA_Description attribute. Its HelpURL is used if set;
        /// otherwise an entity help URL is generated. The help box starts hidden, and the "?" label
        /// shows it through a jQuery selector on the box ID.
        /// </summary>
        private void addHelpIcon()
        {
            var attribute = ItemDescription.Attribute<OzA_Description>();
            if (attribute == null)
            {
                return;
            }
            string helpvalue = attribute.HelpURL;
            string url;
            if (!string.IsNullOrEmpty(helpvalue))
            {
                url = helpvalue;
            }
            else
            {
                url = createHelpUrl();
            }

            Model.HelpBox = new OzGPC_Grid_HelpBox(url);
            Model.HelpBox.CSS.Box.Display = BoxDisplay.None;
            Model.HelpBox.CSSUpdate();

            Model.HelpIconInHeader = new OzGPC_Label("?");
            Model.HelpIconInHeader.Class = "GridFilterGreyButton";
            Model.HelpIconInHeader.JS.Script.InitScript();
            Model.HelpIconInHeader.JS.Script.OnClick.Function = new OzJSFunction("$('#" + Model.HelpBox.ID + "').show();");
            OzGPCEx_ToolTip.AddToolTip(Model.HelpIconInHeader, "Help");
        }

        private string createHelpUrl()
        {
            string assemblyQualified = ItemDescription.T.AssemblyQualifiedName;
            // The type's assembly-qualified name is URL-encoded into the query string.
            return "/?a=EntityHelp&Assembly=" + CyneTraStrings.UrlEncode(assemblyQualified);
        }

        private void addRefreshIcon()
        {
            // DisposeRefresh unhooks and disposes this icon.
            Model.Refresh = CreateRefreshIcon();
            Model.Refresh.JS.Script.InitScript();
            Model.Refresh.JS.OnClick += refreshButton_OnClick;
        }

        /// <summary>
        /// Creates the refresh icon. Inherited grid classes can modify the style.
        /// </summary>
        /// <returns></returns>
        protected virtual OzGPC CreateRefreshIcon()
        {
            OzGPC_Image returnImage = new OzGPC_Image("/Refresh.svg")
            {
                Class = "GridFilterGreyButton",
            };
            OzGPCEx_ToolTip.AddToolTip(returnImage, "Refresh");
            return returnImage;
        }

        private void refreshButton_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            // Subscribers are notified before the items are reloaded.
            CallOnRefreshButtonClicked();
            RefreshTable();
        }

        protected void RefreshTable()
        {
            // Reloads the manager's items, then rebuilds and pushes the table.
            ItemManager.RefreshItems();
            GenerateTable(true);
        }
        #endregion


        #region init




        #region const

        #region normal
        public OzGPC_Grid(OzItemManager<T> dataProvider, OzEntityDescription entityDescription = null, Expression<Func<T, bool>> filter = null, bool initialzie = true)
            : base()
        {
            // Passing false skips setup so a derived class can call initGrid itself later.
            if (initialzie)
            {
                initGrid(dataProvider, entityDescription, filter);
            }
        }
        /// <summary>
        /// Order matters. setItemDescription creates the collections and the description first.
        /// Paging exists before the table and the delete button. The filter manager needs
        /// ItemDescription. The display manager must exist before the title, the selected count and
        /// the delete button read it. The selected-count label also reads the filter's total.
        /// </summary>
        protected void initGrid(OzItemManager<T> dataProvider, OzEntityDescription entityDescription = null, Expression<Func<T, bool>> filter = null)
        {
            _uniqueID = CyneTraStrings.RandomString();

            setItemDescription(entityDescription);
            attachToDataProvider(dataProvider);
            addPaging();
            addGrid();
            addFilterManager(ItemDescription, filter);
            addDisplayManager(ItemDescription);
            addTitleLabel();
            addEmptyMessageBox();
            addSelectedCountLabel();
            addDeleteButton();
            addRefreshIcon();
            addHelpIcon();
        }

        private void setItemDescription(OzEntityDescription gridEntityDescription)
        {
            // Resets the shared state so initGrid starts from an empty, not-yet-generated grid.
            _gridRecords = new List<OzGridRecord>();
            _selectedRows = new ConcurrentDictionary<string, T>();
            ActionsButtons = new OzGridActionButtons(Model);
            TableGenerated = false;
            managerDirtyFlag = false;
            Class = "DefaultGrid";

            if (gridEntityDescription == null)
            {
                // Falls back to the registered description of T when none is given.
                gridEntityDescription = OzEntityDescription<T>.Get;
            }
            ItemDescription = gridEntityDescription;
        }

        private void addEmptyMessageBox()
        {
            // A reusable empty box; displayMessageBox sets its text for each failure.
            Model.MessageBox = new OzGPC_MessageBox("", "", OzMessageBoxType.Ok);
        }

        private void addGrid()
        {
            // CreateGridTable is virtual so derived grids can supply their own table; the header,
            // multi-select and selection events are hooked here.
            Model.Table = CreateGridTable();
            Model.Table.OnHeaderClick += ColumnHeaderClick;
            Model.Table.OnMultipleSelected += TableAllRowSelected;
            Model.Table.OnSelectionChanged += Table_SelectionChanged;
            IsTableResponsive = true;

            Model.TableContainer = new OzGPC_Container();
            // The container ID is derived from the grid's ID plus "_Table".
            Model.TableContainer.ID = ID + "_Table";
            Model.TableContainer.Class = "GridTable GridTableFixHead";
            Model.TableContainer.Content = Model.Table;
        }

        protected virtual OzGPC_GridTable CreateGridTable()
        {
            return new OzGPC_GridTable();
        }

        /// <summary>
        /// Proxies the table's responsive flag; addGrid turns it on.
        /// </summary>
        public bool IsTableResponsive
        {
            get
            {
                return Model.Table.IsResponsive;
            }
            set
            {
                Model.Table.IsResponsive = value;
            }
        }


        private void addDisplayManager(OzEntityDescription entityDescription)
        {
            Display = new OzGridDisplayManager<T>();
            Display.Init(Model, entityDescription);
            // Search text changes reach DisplayManager_SearchTextChanged, and Dispose removes this
            // handler.
            Display.OnSearchTextChanged += DisplayManager_SearchTextChanged;
        }

        /// <summary>
        /// Uses the same double-checked SYNC lock as the other dispose helpers. Manager events are
        /// unhooked first so no item callback runs on a half-disposed grid. Each part is then
        /// unhooked where needed, disposed and nulled. base.Dispose runs last.
        /// </summary>
        public override void Dispose()
        {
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
                if (ItemManager != null)
                {
                    ItemManager.OnItemAdded -= dataProvider_OnItemAdded;
                    ItemManager.OnItemAddFailed -= dataProvider_OnItemFailed;
                    ItemManager.OnItemUpdated -= dataProvider_OnItemUpdated;
                    ItemManager.OnItemUpdateFailed -= dataProvider_OnItemFailed;
                    ItemManager.OnItemDeleted -= dataProvider_OnItemDeleted;
                    ItemManager.OnItemDeleteFailed -= dataProvider_OnItemFailed;
                }

                if (_itemDescPropertiesCache != null)
                {
                    _itemDescPropertiesCache.Clear();
                    _itemDescPropertiesCache = null;
                }
                _cacheOfItemDescription = null;
                _cacheOfListHeader = null;

                if (Filter != null)
                {
                    Filter.Dispose();
                }

                if (_selectedRows != null)
                {
                    _selectedRows.Clear();
                    _selectedRows = null;
                }
                if (_gridRecords != null)
                {
                    foreach (OzGridRecord record in _gridRecords)
                    {
                        record.Dispose();
                    }
                    _gridRecords.Clear();
                    _gridRecords = null;
                }
                if (Model.Paging != null)
                {
                    Model.Paging.OnPaging -= Paging_OnPaging;
                    Model.Paging.Dispose();
                    Model.Paging = null;
                }
                if (Model.MessageBox != null)
                {
                    Model.MessageBox.Dispose();
                    Model.MessageBox = null;
                }
                if (Model.Table != null)
                {
                    Model.Table.OnHeaderClick -= ColumnHeaderClick;
                    Model.Table.OnMultipleSelected -= TableAllRowSelected;
                    Model.Table.OnSelectionChanged -= Table_SelectionChanged;
                    //DETACH
                    wireDownTableRowEvents(Model.Table);

                    Model.Table.Dispose();
                    Model.Table = null;
                }
                if (Model.TableContainer != null)
                {
                    Model.TableContainer.Dispose();
                    Model.TableContainer = null;
                }
                if (DeleteButton != null)
                {
                    if (DeleteButton.JS != null)
                    {
                        DeleteButton.JS.OnClick -= BtDelete_OnClick;
                    }
                    DeleteButton.Dispose();
                    DeleteButton = null;
                }
                DisposeRefresh();
                disposeSelectedCount();
                if (Model.FilterForm != null)
                {
                    Model.FilterForm.Dispose();
                    Model.FilterForm = null;
                }
                if (ActionsButtons != null)
                {
                    ActionsButtons.Dispose();
                    ActionsButtons = null;
                }

                if (Display != null)
                {
                    Display.OnSearchTextChanged -= DisplayManager_SearchTextChanged;
                    Display.Dispose();
                    Display = null;
                }
                if (FilterManager != null)
                {
                    FilterManager.Dispose();
                    FilterManager = null;
                }

                if (Model.Footer != null)
                {
                    Model.Footer.Dispose();
                    Model.Footer = null;
                }
                if (Model.ExportImport != null)
                {
                    Model.ExportImport.Dispose();
                    Model.ExportImport = null;
                }
                base.Dispose();
            }
        }

        /// <summary>
        /// Use it if you have two grids which share the same search/refresh
        /// </summary>
        public void DisposeSearchAndRefresh()
        {
            // Removes only the search box and the refresh icon, so another grid can own them.
            Display.SearchTextDispose();
            DisposeRefresh();
        }

        private void DisposeRefresh()
        {
            // Safe to call repeatedly; the icon is nulled after disposal.
            if (Model == null)
            {
                return;
            }
            if (Model.Refresh == null)
            {
                return;
            }

            if (Model.Refresh.JS != null)
            {
                Model.Refresh.JS.OnClick -= refreshButton_OnClick;
            }
            Model.Refresh.Dispose();
            Model.Refresh = null;
        }

        #endregion

        #endregion

        #endregion
    }
}
