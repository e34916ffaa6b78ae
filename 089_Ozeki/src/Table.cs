using System.Collections;
using System.Text;

namespace Ozeki;

/// <summary>
/// Represents a single table row element containing table cell data.
/// </summary>
[OzA_Model(typeof(OzGPC_TableRow_Model), "TableRow")]
public class OzGPC_TableRow : OzGPC, IEnumerable<OzGPC_TableData>
{
    /// <summary>
    /// Gets the model of the row.
    /// </summary>
    public new OzGPC_TableRow_Model? Model =>
        (OzGPC_TableRow_Model?)base.Model;

    /// <summary>
    /// Gets or sets the row data.
    /// </summary>
    public List<OzGPC_TableData> Data
    {
        get { return Model.Data; }
        set { Model.Data = value; }
    }

    /// <summary>
    /// Gets the cell at the specified index.
    /// </summary>
    /// <param name="index"></param>
    public new OzGPC_TableData? this[int index]
    {
        get
        {
            // Negative or past-the-end indexes return null instead of throwing, so callers such as
            // the two-index table indexer can probe cells that may not exist.
            return (index < 0 || index >= Data.Count) ? null : Data[index];
        }
    }

    /// <summary>
    /// Creates a table row with empty data.
    /// </summary>
    public OzGPC_TableRow()
    {
        // The default row always starts with an empty list, so Add and Contains work before any
        // cell is added.
        Data = [];
    }

    /// <summary>
    /// Creates a table row with custom data.
    /// </summary>
    /// <param name="data">Custom row data.</param>
    public OzGPC_TableRow(List<OzGPC_TableData> data)
    {
        // The list passed in is kept as is rather than copied, so later changes made by the caller
        // show up in the row.
        Data = data;
    }

    /// <summary>
    /// Removes a specific table cell.
    /// </summary>
    /// <param name="tableData">Cell to remove.</param>
    public void RemoveTableData(OzGPC_TableData tableData)
    {
        Data.Remove(tableData);
    }

    /// <summary>
    /// Adds a new cell to the row.
    /// </summary>
    /// <param name="tableData">Cell to add.</param>
    public void AddTableData(OzGPC_TableData tableData)
    {
        Data.Add(tableData);
    }

    /// <summary>
    /// Removes all cell data from the row.
    /// </summary>
    public void Clear()
    {
        // Data is null once the row has been disposed, so a Clear that runs after Dispose does
        // nothing.
        if (Data != null)
        {
            // The lock is on the list object itself, so only other code that locks the same list
            // is kept out while the cells are disposed and removed.
            lock (Data)
            {
                foreach (var i in Data)
                {
                    if (i != null)
                    {
                        // Clearing disposes each cell as well as removing it, so a cell must not
                        // be reused in another row after Clear.
                        i.Dispose();
                    }
                }
                Data.Clear();
            }
        }
    }

    /// <inheritdoc/>
    public override void Dispose()
    {
        // The flag is checked once without the lock for the common case, then again under SYNC, so
        // two threads that call Dispose together run the teardown only once.
        if (IsDisposed)
            return;

        lock (SYNC)
        {
            if (IsDisposed)
                return;

            // Cells must be disposed before Data is set to null, because Clear reaches them
            // through Data.
            Clear();

            Data = null;

            base.Dispose();
        }
    }

    /// <summary>
    /// Creates and adds a cell with a specific content and colspan value.
    /// </summary>
    public OzGPC_TableData AddTableData(OzGPC tableData, int colspan = 1)
    {
        OzGPC_TableData td = new(tableData);
        // Colspan is only set when it is not the default of one, so ordinary cells carry no
        // explicit colspan setting.
        if (colspan != 1)
        {
            td.Colspan = colspan;
        }

        Data.Add(td);
        return td;
    }

    /// <summary>
    /// Creates and adds a cell with a specific content and alignment.
    /// </summary>
    public OzGPC_TableData AddTableData(OzGPC tableData, BoxVerticalAlign align, int colspan = 1)
    {
        OzGPC_TableData td = new(tableData);
        td.CSS.Box.VerticalAlign = align;
        // CSSUpdate is called after the vertical alignment is changed so that the new style is
        // applied to the cell.
        td.CSSUpdate();
        if (colspan != 1)
        {
            td.Colspan = colspan;
        }

        Data.Add(td);
        return td;
    }

    /// <summary>
    /// Creates and adds a cell with a specific content and text-align.
    /// </summary>
    public OzGPC_TableData AddTableData(OzGPC tableData, TextAlign textalign, int colspan = 1)
    {
        OzGPC_TableData td = new(tableData);
        td.CSS.Text.TextAlign = textalign;
        td.CSSUpdate();
        if (colspan != 1)
        {
            td.Colspan = colspan;
        }
        Data.Add(td);
        return td;
    }

    /// <summary>
    /// Creates and adds a cell containing a label with the specified text.
    /// </summary>
    public OzGPC_TableData AddTableData(string tableData)
    {
        return AddTableData(new OzGPC_Label(tableData), 1);
    }

    /// <summary>
    /// Determines whether a cell contains a specific GPC element.
    /// </summary>
    /// <param name="ozgpc">GPC element.</param>
    public bool Contains(OzGPC ozgpc)
    {
        foreach (var d in Data)
        {
            // Elements are compared by reference, so an equal but different instance is not found.
            if (d.Element == ozgpc)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Adds a GPC element to the row.
    /// </summary>
    /// <param name="data">GPC element to add.</param>
    public void Add(OzGPC data)
    {
        AddTableData(data, 1);
    }

    /// <inheritdoc/>
    public IEnumerator<OzGPC_TableData> GetEnumerator()
    {
        return Data.GetEnumerator();
    }

    /// <inheritdoc/>
    IEnumerator IEnumerable.GetEnumerator()
    {
        return Data.GetEnumerator();
    }
}


/// <summary>
/// Represents the model of <see cref="OzGPC_TableRow"/>.
/// </summary>
public class OzGPC_TableRow_Model : OzGPC_Model
{
    /// <summary>
    /// Gets or sets the table cells (<see cref="OzGPC_TableData"/>).
    /// </summary>
    public List<OzGPC_TableData> Data { get; set; }

    /// <inheritdoc/>
    public override string GetHTML(OzHttpRequestParams? req = null)
    {
        StringBuilder b = new();
        b.Append("<tr id=\"").Append(ID).Append("\"");
        Append(b, Class);
        Append(b, CSS);
        Append(b, Enabled);
        Append(b, Visibility);
        Append(b, JS);
        Append(b, CustomData);
        b.Append(">");
        // Data is copied with ToList before rendering, so the list used for the markup is a
        // separate snapshot.
        Append(b, Data.ToList(), req);
        b.Append("</tr>");
        return b.ToString();
    }

    /// <inheritdoc/>
    public override bool IndexChildren(Func<OzGPC, bool> function)
    {
        return base.IndexChildren(Data, function);
    }
}

/// <summary>
/// Represents the table caption.
/// </summary>
[OzA_Model(typeof(OzGPC_Caption_Model), "Caption")]
public class OzGPC_Caption : OzGPC_Container
{
    private OzGPC_Caption_Model? Model => (OzGPC_Caption_Model?)base.Model;

    /// <summary>
    /// Creates an empty caption.
    /// </summary>
    public OzGPC_Caption() : base()
    { }

    /// <summary>
    /// Creates a caption with custom content.
    /// </summary>
    /// <param name="content">Caption content.</param>
    public OzGPC_Caption(OzGPC content)
        : base(content)
    { }
}

/// <summary>
/// Represents the model of <see cref="OzGPC_Caption"/>.
/// </summary>
public class OzGPC_Caption_Model : OzGPC_Container_Model
{
    /// <summary>
    /// Creates an empty caption model.
    /// </summary>
    public OzGPC_Caption_Model()
        : base()
    {
        Tag = "caption";
    }
}

/// <summary>
/// A table in HTML.
/// </summary>
[OzA_Model(typeof(OzGPC_Table_Model), "Table")]
public class OzGPC_Table : OzGPC
{
    /// <summary>
    /// Class name for alternating table style.
    /// </summary>
    private const string AlternateStyle = "OzAlternatingTable";


    private OzGPC_Table_Model? Model => (OzGPC_Table_Model?)base.Model;

    /// <summary>
    /// Gets or sets the list of table rows (<see cref="OzGPC_TableRow"/>).
    /// </summary>
    public List<OzGPC_TableRow> Records { get => Model.Records; private set => Model.Records = value; }

    private string? _horizontalDistance = "2px";
    /// <summary>
    /// Space between the cells horizontally.
    /// </summary>
    public string? HorizontalDistance
    {
        get
        {
            return _horizontalDistance;
        }
        set
        {
            _horizontalDistance = value;
            // The whole style block is rebuilt from both distances every time one of them changes.
            // With the defaults, setting HorizontalDistance to "4px" gives "border-spacing: 4px
            // 2px" for this table's id.
            Model.BorderSpacing = "<style> #" + ID + " { border-spacing: " +
                            _horizontalDistance + " " + _verticalDistance + "; }</style>";
        }
    }

    private string? _verticalDistance = "2px";
    /// <summary>
    /// Space between the cells vertically.
    /// </summary>
    public string? VerticalDistance
    {
        get
        {
            return _verticalDistance;
        }
        set
        {
            _verticalDistance = value;
            // The rule is scoped to this table's id, so the spacing does not affect other tables
            // on the same page.
            Model.BorderSpacing = "<style> #" + ID + " { border-spacing: " +
                            _horizontalDistance + " " + _verticalDistance + "; }</style>";
        }
    }

    /// <summary>
    /// Gets or sets the table caption.
    /// </summary>
    public OzGPC_Caption? Caption
    {
        get { return Model.Caption; }
        set { Model.Caption = value; }
    }

    /// <summary>
    /// Creates a table without any records.
    /// </summary>
    public OzGPC_Table()
        : this([])
    {
    }

    /// <inheritdoc/>
    protected override List<OzHtmlHead> HeadElements()
    {
        var v = base.HeadElements();

        v.Add(new OzHtmlHead_CSS("Table/Table.css"));

        return v;
    }

    /// <summary>
    /// Creates a table with component rows.
    /// </summary>
    /// <param name="rows">Table rows to fill.</param>
    public OzGPC_Table(List<OzGPC_TableRow> rows)
    {
        Records = rows;
    }

    /// <summary>
    /// Sets the alternate style of a table.
    /// </summary>
    public void SetAlternateStyle()
    {
        // When no class is set yet, the style name becomes the whole class. Otherwise it is added
        // to the classes already there.
        if (Class == null)
        {
            Class = AlternateStyle;
        }
        else
        {
            AddClass(AlternateStyle);
        }
    }


    /// <summary>
    /// Gets the table cell at the specified row and column.
    /// </summary>
    public OzGPC_TableData? this[int row, int column]
    {
        get
        {
            var r = GetRow(row);
            // A missing row or a missing column both give null, so callers can probe positions
            // without checking bounds first.
            return r == null ? null : r[column];
        }
    }

    /// <summary>
    /// Creates a table according to the specified rows and columns based on
    /// the number of rows passed in and the number of columns in each row passed
    /// in.
    /// </summary>
    /// <param name="rowCount">Number of rows.</param>
    /// <param name="columnCount">Number of columns.</param>
    public OzGPC_Table(int rowCount, int columnCount)
    {
        Records = [];
        for (int r = 0; r < rowCount; r++)
        {
            OzGPC_TableRow tr = new();
            for (int c = 0; c < columnCount; c++)
            {
                OzGPC_TableData td = new();
                tr.AddTableData(td);
            }
            Records.Add(tr);
        }
    }

    /// <summary>
    /// Creates a cell in the last row of the table and adds data specified
    /// by the user via parameters.
    /// </summary>
    public OzGPC_TableRow AddCellToRow(OzGPC_TableData data)
    {
        // When the table has no rows yet, one is created so that the cell always has a row to go
        // into.
        if (Records.Count == 0)
        {
            AddRow();
        }
        OzGPC_TableRow row = Records.Last();
        row.AddTableData(data);
        return row;
    }


    /// <summary>
    /// Adds a cell to the specified row of the table. If the row is the next
    /// one after the last row, a new row is created for it.
    /// </summary>
    public OzGPC_TableRow AddCellToRow(OzGPC_TableData data, int row)
    {
        // An index of Count appends a new row, for example on an empty table an index of 0 creates
        // row 0. Any larger index returns a detached new row that is not in the table.
        if (Records.Count > row)
        {
            Records[row].Data.Add(data);
            return Records[row];
        }
        if (Records.Count == row)
        {
            OzGPC_TableRow tableRow = new();
            AddRow(tableRow);
            Records[row].Data.Add(data);
            return Records[row];
        }
        return new OzGPC_TableRow();
    }

    /// <summary>
    /// Adds a new table row and returns that row.
    /// </summary>
    public OzGPC_TableRow AddRow()
    {
        OzGPC_TableRow tr = new();
        Records.Add(tr);
        return tr;
    }

    /// <summary>
    /// Adds a horizontal line to the table as a new row that has
    /// a horizontal line as a single cell.
    /// </summary>
    /// <param name="colspan">Table cell colspan.</param>
    public void AddRowHR(int colspan = 1)
    {
        OzGPC_TableRow tr = new();
        tr.AddTableData(new OzGPC_HR("100%", "1px"), colspan);
        Records.Add(tr);
    }

    /// <summary>
    /// Adds an existing row to the table.
    /// </summary>
    /// <param name="row">Row to add.</param>
    public void AddRow(OzGPC_TableRow row)
    {
        Records.Add(row);
    }

    /// <summary>
    /// Adds existing table rows to the table.
    /// </summary>
    /// <param name="rows">Rows to add to the table.</param>
    public void AddRows(List<OzGPC_TableRow> rows)
    {
        Records.AddRange(rows);
    }

    /// <summary>
    /// Adds existing rows by adding them to the existing rows.
    /// The rows that are added are the ones passed in the form
    /// of a parameter. The rows are added to the table as soon
    /// as they are specified from left to right in the parameters.
    /// </summary>
    public void AddRows(params OzGPC_TableRow?[] rows)
    {
        foreach (var row in rows)
        {
            if (row != null)
            {
                AddRow(row);
            }
        }
    }

    /// <summary>
    /// Inserts a new row to the object at a specified
    /// index. Nothing happens if the index is out of range.
    /// </summary>
    public void InsertRow(int index, OzGPC_TableRow row)
    {
        if (Records != null)
        {
            // Index Count is accepted and appends at the end. Out-of-range indexes are ignored
            // without an error.
            if (index >= 0 && index <= Records.Count)
            {
                Records.Insert(index, row);
            }
        }
    }

    /// <summary>
    /// Replaces the content of an existing cell at the place specified by the
    /// parameters. The previous content of the cell is disposed.
    /// </summary>
    public bool SetCellData(OzGPC element, int row, int column)
    {
        if (Records.Count > row)
        {
            OzGPC_TableRow tableRow = Records[row];
            if (tableRow.Data.Count > column)
            {
                OzGPC_TableData cell = tableRow.Data[column];
                // The previous element is disposed before it is replaced, so it must not be used
                // anywhere else after this call.
                if (cell.Element != null)
                {
                    cell.Element.Dispose();
                    cell.Element = null;
                }
                cell.Element = element;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Replaces the content of an existing cell at the place specified by the
    /// parameters with a label. The previous content of the cell is disposed.
    /// </summary>
    public bool SetCellData(string element, int row, int column)
    {
        if (Records.Count > row)
        {
            OzGPC_TableRow tableRow = Records[row];
            if (tableRow.Data.Count > column)
            {
                OzGPC_TableData cell = tableRow.Data[column];
                if (cell.Element != null)
                {
                    cell.Element.Dispose();
                    cell.Element = null;
                }
                cell.Element = new OzGPC_Label(element);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Replaces a row in the table with a new row.The replaced row is passed in the form of a parameter
    /// and if certain condition is true the row is replaced with the row created by the user.
    /// </summary>
    public bool ModifyRow(int index, OzGPC_TableRow row)
    {
        if (Records.Count > index)
        {
            Records[index] = row;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Sets the element of the cell at the specified row and column.
    /// </summary>
    public bool ModifyCellDataElement(OzGPC element, int row, int column)
    {
        if (Records.Count > row && Records[row].Data.Count > column)
        {
            // Unlike SetCellData, the old element is not disposed here, so the caller still owns
            // it.
            Records[row].Data[column].Element = element;

            return true;
        }

        return false;
    }

    /// <summary>
    /// Gets the value of the table cell that's considered the smallest component
    /// of a table if your interpretation is to think of a table as all tables
    /// are composed of combinations of components. These components are made up
    /// of exactly three parts: The table, the table row, then the table cell
    /// (which is the smallest part that can contain no other structures of
    /// a table in it). This function retrieves the component seated at a
    /// certain intersection of a particular row and
    /// column.
    /// </summary>
    public OzGPC? GetCellElement(int row, int column)
    {
        if (Records.Count > row)
        {
            if (Records[row].Data.Count > column)
            {
                return Records[row].Data[column].Element;
            }
        }
        return null;
    }

    /// <summary>
    /// Gets the row at the given index, or null if there is no such row.
    /// </summary>
    public OzGPC_TableRow? GetRow(int index)
    {
        if (index >= 0 && Records.Count > index)
        {
            return Records[index];
        }

        return null;
    }

    /// <summary>
    /// Gets the number of rows in the control.
    /// </summary>
    public int GetRowsCount()
    {
        return Records.Count;
    }

    /// <summary>
    /// Gets the number of columns within the indicated row.
    /// </summary>
    public int GetColumnsCount(int row)
    {
        if (Records.Count > row)
        {
            return Records[row].Data.Count;
        }
        return 0;
    }

    /// <summary>
    /// Inserts a table row in the table at the place specified by the index
    /// whose value is also defined by the user.
    /// </summary>
    public bool AddRow(int index, OzGPC_TableRow tableRow)
    {
        // An index equal to Count appends at the end. A negative index passes this check and makes
        // Insert throw.
        if (Records.Count >= index)
        {
            Records.Insert(index, tableRow);

            return true;
        }

        return false;
    }

    /// <summary>
    /// Clears the table.
    /// </summary>
    public virtual void Clear()
    {
        RecordsDispose();
    }

    /// <summary>
    /// Removes a certain row from the table.
    /// </summary>
    public bool Remove(OzGPC_TableRow row)
    {
        return Records.Remove(row);
    }

    /// <summary>
    /// Removes a row at the specified index.The index is passed in the form
    /// of a parameter.
    /// </summary>
    public bool RemoveRowAt(int index)
    {
        if (Records.Count > index)
        {
            Records.RemoveAt(index);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Removes table rows according to the specified
    /// index and count. Index is the starting from where
    /// the rows are removed.
    /// </summary>
    public void RemoveRange(int index, int count)
    {
        // Every pass removes at the same start index because the rows after it shift down. For
        // example, index 1 with count 2 removes the rows that were at positions 1 and 2. Once
        // there are no rows left at that index, the remaining passes do nothing.
        for (int currentIndex = index; currentIndex < index + count; currentIndex++)
        {
            RemoveRowAt(index);
        }
    }

    /// <summary>
    /// Returns which row a table data is in.
    /// </summary>
    public int GetRowNumber(OzGPC_TableData tableData)
    {
        // When the cell is not in the table, GetRowAndCol returns null, so this call fails instead
        // of returning a row number.
        return (int?)GetRowAndCol(tableData).First ?? throw new NullReferenceException();
    }

    /// <summary>
    /// Returns which column a table data is in.
    /// </summary>
    public int GetColumnNumber(OzGPC_TableData tableData)
    {
        return (int?)GetRowAndCol(tableData).Second ?? throw new NullReferenceException();
    }

    /// <summary>
    /// Returns which row and column a table data is in.
    /// </summary>
    private OzPair GetRowAndCol(OzGPC_TableData tableData)
    {
        for (int i = 0; i < Records.Count; i++)
        {
            for (int j = 0; j < Records[i].Data.Count; j++)
            {
                // Cells are matched by ID, not by reference, and the first match found in
                // row-major order wins.
                if (tableData.ID.Equals(Records[i].Data[j].ID))
                    return new OzPair(i, j);
            }
        }
        return null;
    }

    private void RecordsDispose()
    {
        // After Dispose the model can be gone, so Clear must not touch Records in that case.
        if (Model == null)
        {
            return;
        }

        if (Records != null)
        {
            lock (Records)
            {
                foreach (var i in Records)
                {
                    if (i != null)
                    {
                        i.Dispose();
                    }
                }
                Records.Clear();
            }
        }
    }

    /// <inheritdoc/>
    public override void Dispose()
    {
        if (IsDisposed)
            return;

        lock (SYNC)
        {
            if (IsDisposed)
                return;

            // Rows are disposed before Records is set to null because RecordsDispose reaches them
            // through Records.
            RecordsDispose();
            Records = null;

            if (Caption != null)
            {
                Caption.Dispose();
                Caption = null;
            }

            if (Model != null)
            {
                Model.Dispose();
            }

            base.Dispose();
        }
    }

    /// <summary>
    /// Adds a list of pageComponents in the same row in the table.
    /// </summary>
    public void AddItems(OzGPC?[] itms)
    {
        // Each element is added to the current last row, so the whole array ends up in a single
        // row.
        foreach (OzGPC item in itms)
        {
            AddItem(item);
        }
    }

    /// <summary>
    /// Adds a list of items as a row in the table.
    /// </summary>
    public void AddItems(params string?[] itms)
    {
        foreach (string? item in itms)
        {
            AddItem(new OzGPC_Label(item));
        }
    }

    /// <summary>
    /// Adds a list of items and adds an extra row after that list of items.
    /// </summary>
    public void AddItemsRow(params string?[] itms)
    {
        // The items go into the current last row, and the new empty row makes sure the next
        // additions start a row of their own.
        AddItems(itms);

        AddRow();
    }

    /// <summary>
    /// Adds a page component in the columns so that they stay together in a row.If a lack of existence
    /// is detected in the table the table is first filled so that the page component is properly
    /// created.
    /// </summary>
    public OzGPC_TableData AddItem(OzGPC pageComponent, string? width = "auto", string? height = "auto")
    {
        OzGPC_TableData td = new(pageComponent);
        // The size is set on the element, not on the cell. "auto" means leave the size alone,
        // while null still counts as a change and is written to the style.
        if (width != "auto")
        {
            pageComponent.CSS.Box.Width = width;
        }
        if (height != "auto")
        {
            pageComponent.CSS.Box.Height = height;
        }
        if (width != "auto" || height != "auto")
        {
            pageComponent.CSSUpdate();
        }
        // When the table has no rows yet, one is created so the cell always has a row to go into.
        if (Records.Count == 0)
        {
            AddRow();
        }
        Records.Last().AddTableData(td);
        return td;
    }

    /// <summary>
    /// AddItem_Label(), AddItem_Title(), AddItem_TitledGPC(), AddItem_LabeledGPC(),
    /// AddItem_LabeledGPC(), AddItem_LabeledButton(), AddItem_HR(), AddItem_HR(int colspan),
    /// AddItem_Submit(string value), and AddItem_Submit(string value, string name) functions
    /// are methods added to add various kinds of objects as rows in the tables. This function
    /// covers the label case.
    ///
    /// Add label to an Ozeki table in a row.Since rows only have one value, adding a page component
    /// to a row will prompt addition of other page components to the row so that the page component
    /// created in the row of the table stays alone.If some page component already exists in that row
    /// then this page component will be added to that row.
    /// </summary>
    public OzGPC_Label AddItem_Label(
            string? text,
            string? width = "auto",
            string? height = "auto",
            OzGPC_Label.ContentMode contentMode = OzGPC_Label.ContentMode.Normal)
    {
        OzGPC_Label label = new(text, contentMode);

        AddItem(label, width, height);

        return label;
    }

    /// <summary>
    /// AddItem_Label(), AddItem_Title(), AddItem_TitledGPC(), AddItem_LabeledGPC(),
    /// AddItem_LabeledGPC(), AddItem_LabeledButton(), AddItem_HR(), AddItem_HR(int colspan),
    /// AddItem_Submit(string value), and AddItem_Submit(string value, string name) functions
    /// are methods added to add various kinds of objects as rows in the tables. This function
    /// covers the section title case.
    ///
    /// Add label & title text to an Ozeki table in a row. Since rows only have one value, adding a page component
    /// to a row will prompt addition of other page components to the row so that the page component
    /// created in the row of the table stays alone. If some page component already exists in that row
    /// then this page component will be added to that row.
    /// </summary>
    public OzGPC_SectionTitle AddItem_Title(string? text, string? width = "auto", string? height = "auto")
    {
        OzGPC_SectionTitle title = new(text);

        AddItem(title, width, height);

        return title;
    }

    /// <summary>
    /// AddItem_Label(), AddItem_Title(), AddItem_TitledGPC(), AddItem_LabeledGPC(),
    /// AddItem_LabeledGPC(), AddItem_LabeledButton(), AddItem_HR(), AddItem_HR(int colspan),
    /// AddItem_Submit(string value), and AddItem_Submit(string value, string name) functions
    /// are methods added to add various kinds of objects as rows in the tables. This function
    /// covers adding a page component with its title in the same row.
    ///
    /// Add label and page component with its label to an Ozeki table in the same row. The title will
    /// be added first, then the page component.
    /// </summary>
    public void AddItem_TitledGPC(string text, OzGPC gpc, string? width = "auto", string? height = "auto")
    {
        OzGPC_SectionTitle label = new(text);
        // The title is added without the size arguments, so only the component gets the given
        // width and height.
        AddItem(label);
        AddItem(gpc, width, height);
    }

    /// <summary>
    /// AddItem_Label(), AddItem_Title(), AddItem_TitledGPC(), AddItem_LabeledGPC(),
    /// AddItem_LabeledGPC(), AddItem_LabeledButton(), AddItem_HR(), AddItem_HR(int colspan),
    /// AddItem_Submit(string value), and AddItem_Submit(string value, string name) functions
    /// are methods added to add various kinds of objects as rows in the tables. This function
    /// covers adding a page component with its label in the same row.
    ///
    /// Add text to an Ozeki table and then add page component to it, so that the page component can acquire
    /// input who's problem statement has already been defined. In other words its a label with an entry field,
    /// like for example a textbox.
    /// </summary>
    public OzGPC AddItem_LabeledGPC(OzGPC_Label label, OzGPC gpc, string? width = "auto", string? height = "auto")
    {
        AddItem(label);
        AddItem(gpc, width, height);
        return gpc;
    }

    /// <summary>
    /// AddItem_Label(), AddItem_Title(), AddItem_TitledGPC(), AddItem_LabeledGPC(),
    /// AddItem_LabeledGPC(), AddItem_LabeledButton(), AddItem_HR(), AddItem_HR(int colspan),
    /// AddItem_Submit(string value), and AddItem_Submit(string value, string name) functions
    /// are methods added to add various kinds of objects as rows in the tables. This function
    /// covers adding a page component with its label in the same row.
    ///
    /// Add text to an Ozeki table and then add page component to it, so that the page component can acquire
    /// input who's problem statement has already been defined. In other words its a label with an entry field,
    /// like for example a textbox.
    /// </summary>
    public OzGPC AddItem_LabeledGPC(string label, OzGPC gpc, string? width = "auto", string? height = "auto")
    {
        return AddItem_LabeledGPC(new OzGPC_Label(label), gpc, width, height);
    }

    /// <summary>
    /// AddItem_Label(), AddItem_Title(), AddItem_TitledGPC(), AddItem_LabeledGPC(),
    /// AddItem_LabeledGPC(), AddItem_LabeledButton(), AddItem_HR(), AddItem_HR(int colspan),
    /// AddItem_Submit(string value), and AddItem_Submit(string value, string name) functions
    /// are methods added to add various kinds of objects as rows in the tables. This function
    /// covers adding a button in the same row.
    ///
    /// Add button to an Ozeki table in a row.Since rows only have one value, adding a page component
    /// to a row will prompt addition of other page components to the row so that the page component
    /// created in the row of the table stays alone.If some page component already exists in that row
    /// then this page component will be added to that row.
    /// </summary>
    public OzGPC_Button AddItem_Button(string text, string? width = "auto", string? height = "auto")
    {
        OzGPC_Button button = new(text);

        AddItem(button, width, height);

        return button;
    }

    /// <summary>
    /// AddItem_Label(), AddItem_Title(), AddItem_TitledGPC(), AddItem_LabeledGPC(),
    /// AddItem_LabeledGPC(), AddItem_LabeledButton(), AddItem_HR(), AddItem_HR(int colspan),
    /// AddItem_Submit(string value), and AddItem_Submit(string value, string name) functions
    /// are methods added to add various kinds of objects as rows in the tables. This function
    /// covers adding a label and a button in the same row.
    ///
    /// Add label and button to an Ozeki table in the same row, passing in parameters the text and
    /// label values.
    /// </summary>
    public OzGPC_Button AddItem_LabeledButton(string label, string text)
    {
        OzGPC_Button button = new(text);

        AddItem_LabeledGPC(label, button);

        return button;
    }

    /// <summary>
    /// AddItem_Label(), AddItem_Title(), AddItem_TitledGPC(), AddItem_LabeledGPC(),
    /// AddItem_LabeledGPC(), AddItem_LabeledButton(), AddItem_HR(), AddItem_HR(int colspan),
    /// AddItem_Submit(string value), and AddItem_Submit(string value, string name) functions
    /// are methods added to add various kinds of objects as rows in the tables. This function
    /// covers adding two labels in the same row.
    ///
    /// Add label and label to an Ozeki table in the same row, passing in parameters the text and
    /// label values.
    /// </summary>
    public void AddItem_LabeledLabel(string label, string text)
    {
        OzGPC_Label first = new(label);
        OzGPC_Label second = new(text);

        AddItem(first);
        AddItem(second);
    }


    /// <summary>
    /// AddItem_Label(), AddItem_Title(), AddItem_TitledGPC(), AddItem_LabeledGPC(),
    /// AddItem_LabeledGPC(), AddItem_LabeledButton(), AddItem_HR(), AddItem_HR(int colspan),
    /// AddItem_Submit(string value), and AddItem_Submit(string value, string name) functions
    /// are methods added to add various kinds of objects as rows in the tables. This function
    /// covers adding a horizontal line.
    ///
    /// Add Horizontal line to an Ozeki table as a cell of the current row.
    /// </summary>
    public OzGPC_HR AddItem_HR()
    {
        OzGPC_HR hr = new("100%", "1px");

        AddItem(hr);

        return hr;
    }

    /// <summary>
    /// AddItem_Label(), AddItem_Title(), AddItem_TitledGPC(), AddItem_LabeledGPC(),
    /// AddItem_LabeledGPC(), AddItem_LabeledButton(), AddItem_HR(), AddItem_HR(int colspan),
    /// AddItem_Submit(string value), and AddItem_Submit(string value, string name) functions
    /// are methods added to add various kinds of objects as rows in the tables. This function
    /// covers adding a horizontal line that spans a given number of columns.
    ///
    /// Add Horizontal line to an Ozeki table and specify its colspan value.
    /// </summary>
    public OzGPC_HR AddItem_HR(int colspan)
    {
        OzGPC_HR hr = new("100%", "1px");

        // The colspan is set on the cell that AddItem returns, not on the horizontal rule element.
        AddItem(hr).Colspan = colspan;

        return hr;
    }

    /// <summary>
    /// AddItem_Label(), AddItem_Title(), AddItem_TitledGPC(), AddItem_LabeledGPC(),
    /// AddItem_LabeledGPC(), AddItem_LabeledButton(), AddItem_HR(), AddItem_HR(int colspan),
    /// AddItem_Submit(string value), and AddItem_Submit(string value, string name) functions
    /// are methods added to add various kinds of objects as rows in the tables. This function
    /// covers adding a submit button in the same row.
    ///
    /// Add input button to an Ozeki table in the same row.The value of the input specified by the
    /// user is passed as a parameter.
    /// </summary>
    public OzGPC_Submit? AddItem_Submit(string value)
    {
        var submitButton = new OzGPC_Submit(value);

        AddItem(submitButton);

        return submitButton;
    }

    /// <summary>
    /// AddItem_Label(), AddItem_Title(), AddItem_TitledGPC(), AddItem_LabeledGPC(),
    /// AddItem_LabeledGPC(), AddItem_LabeledButton(), AddItem_HR(), AddItem_HR(int colspan),
    /// AddItem_Submit(string value), and AddItem_Submit(string value, string name) functions
    /// are methods added to add various kinds of objects as rows in the tables. This function
    /// covers adding a named submit button in the same row.
    ///
    /// Add input button to an Ozeki table in the same row which has its own name. Both the value and name
    /// of the input specified by the user are passed as a parameter.
    /// </summary>
    public OzGPC_Submit AddItem_Submit(string value, string name)
    {
        var submitButton = new OzGPC_Submit(value, name);

        AddItem(submitButton);

        return submitButton;
    }

    /// <summary>
    /// Adds an empty row with the value whose height also needs to be initialized in the table.
    /// </summary>
    public void AddEmptyRow(string height = "20px")
    {
        var td = AddItem(new OzGPC_Null());
        // The height is set on the cell rather than on the empty element, so the row keeps that
        // height even though it has no content.
        td.CSS.Box.Height = height;
        td.CSSUpdate();
        // The new row makes sure later items start below this spacer row.
        AddRow();
    }
}

/// <summary>
/// The table model.
/// </summary>
public class OzGPC_Table_Model : OzGPC_Model
{

    /// <summary>
    /// Gets or sets the table rows.
    /// </summary>
    public List<OzGPC_TableRow>? Records { get; set; }

    /// <summary>
    /// Gets or sets the table caption.
    /// </summary>
    public OzGPC_Caption? Caption { get; set; }

    /// <summary>
    /// Row and column distance for styling issues.
    /// </summary>
    public string? BorderSpacing { get; set; } = null;

    /// <inheritdoc/>
    public override bool IndexChildren(Func<OzGPC, bool> function)
    {
        // The search stops at the first branch that returns true, so the caption is only searched
        // when no row matched.
        return base.IndexChildren(Records, function) || base.IndexChildren(Caption, function);
    }

    /// <inheritdoc/>
    public override string GetHTML(OzHttpRequestParams? req = null)
    {
        StringBuilder b = new();
        if (!string.IsNullOrEmpty(Prefix))
        {
            b.Append(Prefix);
        }
        b.Append("<table id=\"").Append(ID).Append("\"");
        Append(b, Class);
        Append(b, CSS);
        Append(b, Enabled);
        Append(b, Visibility);
        Append(b, JS);
        Append(b, CustomData);
        // The caption is written inside tbody, ahead of the rows.
        b.Append("><tbody>");
        Append(b, Caption, req);
        Append(b, Records.ToList(), req);
        // The scoped style block is written inside the table body, and only after the table's id
        // has been assigned.
        Append(b, BorderSpacing);
        b.Append("</tbody></table>");
        if (!string.IsNullOrEmpty(Postfix))
        {
            b.Append(Postfix);
        }
        return b.ToString();
    }

}
