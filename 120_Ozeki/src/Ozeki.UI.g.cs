using Ozeki.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
namespace Ozeki
{

    public class OzGPC_GridTableColumnHeader : OzGPC_TableColumnHeader
    {

        const string OrderIcon = "OrderIcon";
        public const string GridTableArrowIcon = "GridTableHeaderIcons.svg";

        private void SetOrderIconClass(bool refresh)
        {
            if (_orderIcon.Class == OrderIcon)
                return;

            _orderIcon.Class = OrderIcon;
            if (refresh)
                _orderIcon.RefreshClass();
        }
                
        public OzOrderDirection OrderMode { get; private set; }

        public void SetOrderMode(OzOrderDirection value, bool refresh)
        {
            OrderMode = value;
            switch (OrderMode)
            {
                case OzOrderDirection.Descending:
                    if (_orderIcon.CSS.Background.Background != "url('GridTableHeader/Icons/GridTableHeaderIcons.svg') 0px -16px")
                    {
                        _orderIcon.CSS.Background.Background = "url('GridTableHeader/Icons/GridTableHeaderIcons.svg') 0px -16px";
                        _orderIcon.CSSUpdate();
                    }
                    SetOrderIconClass(refresh);
                    break;
                case OzOrderDirection.Ascending:
                    if (_orderIcon.CSS.Background.Background != "url('GridTableHeader/Icons/GridTableHeaderIcons.svg') 0px -32px")
                    {
                        _orderIcon.CSS.Background.Background = "url('GridTableHeader/Icons/GridTableHeaderIcons.svg') 0px -32px";
                        _orderIcon.CSSUpdate();
                    }
                    SetOrderIconClass(refresh);
                    break;
                case OzOrderDirection.None:
                    if (_orderIcon.CSS.Background.Background != "url('GridTableHeader/Icons/GridTableHeaderIcons.svg') 0px 0px")
                    {
                        _orderIcon.CSS.Background.Background = "url('GridTableHeader/Icons/GridTableHeaderIcons.svg') 0px 0px";
                        _orderIcon.CSSUpdate();
                    }
                    if(_orderIcon.Class != "OrderIconHide")
                    {
                        _orderIcon.Class = "OrderIconHide";
                        if (refresh)
                            _orderIcon.RefreshClass();
                    }
                    break;
            }
        }

        public override void Dispose()
        {
            if (IsDisposed)
                return;
            lock (SYNC)
            {
                if (IsDisposed)
                    return;
         
                if (_orderIcon != null)
                {
                    _orderIcon.Dispose();
                    _orderIcon = null;
                }
                base.Dispose();
            }
        }

        OzGPC_Container _orderIcon;
        private OzGPC_Image _tooltip;
        public OzGPC_GridTableColumnHeader(string name, string popup = "") : base(name)
        {

            
            
            Class = "TableHeader";

            _orderIcon = new OzGPC_Container();
            _orderIcon.Class = "OrderIconHide";

            // add question icon for help when popup is not empty string
            if (!string.IsNullOrEmpty(popup))
            {
                _tooltip = new OzGPC_Image("question.svg");
                _tooltip.AddClass("GridHeaderPopup");
                OzGPCEx_ToolTip.AddToolTip(_tooltip, popup);
            }

            OrderEnabled = true;
            OrderMode = OzOrderDirection.None;
        }

        public bool OrderEnabled { get; set; }

        public void Default()
        {
            _orderIcon.CSS.Background.Background = "url('GridTableHeader/Icons/GridTableHeaderIcons.svg') 0px 0px";
            _orderIcon.CSSUpdate();
            _orderIcon.Class = "OrderIconHide";
        }



        public override void SetHead(OzGPC header)
        {
            OzGPC_List list = new OzGPC_List() { Orientation = OzListItemType.Horizontal, ItemDistance = "5px" };
            list.CSS.Box.AlignItems = BoxAlignItems.Center;
            list.CSSUpdate();
            list.Add(header);
            if (_tooltip != null)
            {
                list.Add(_tooltip);
            }
            list.Add(_orderIcon);
            base.SetHead(list);
        }

        public override void OnClientActionReceived(OzHttpRequestParams request)
        {

            if (OrderEnabled)
            {
                request.RequestParamList.Add("name", Name);
                int val = (int)OrderMode;
                val++;
                if (val > 2)
                    val = 0;
                SetOrderMode((OzOrderDirection)val, false);
            }



        }

    }

    public class OzGPC_GridCheckBox : OzGPC_CheckBox
    {

        OzGPC_GridTableRow _row;
        public OzGPC_GridCheckBox(OzGPC_GridTableRow row)
        {
            _row = row;
            Class += " FirstTD";
            CustomData = "onclick='event.stopPropagation();'";
        }
        protected override void CallOnChecked(OzHttpRequestParams request)
        {
            _row.CallOnCheckedChanged(true);
        }

        protected override void CallOnUnChecked(OzHttpRequestParams request)
        {
            _row.CallOnCheckedChanged(false);
        }
    }

    [OzA_Model(typeof(OzGPC_GridTableRow_Model), "GridTableRow")]
    public class OzGPC_GridTableRow : OzGPC_TableRow
    {
        public OzGPC_GridTableRow_Model Model
        {
            get { return base.Model as OzGPC_GridTableRow_Model; }
        }
        protected OzGPC_CheckBox RowCheck;

        public event EventHandler<OzEventArgs<bool>> OnCheckedChanged;

        public bool? IsPreview { get; set; }

        public bool? SelectAble { get; set; }

        public virtual void CheckRow(bool eventRaise = false)
        {
            if (RowCheck == null)
                return;
            RowCheck.Check(eventRaise);
            RowCheck.Refresh();
        }

        public virtual void UnCheckRow(bool eventRaise = false)
        {
            if (RowCheck == null)
                return;
            RowCheck.UnCheck(eventRaise);
            RowCheck.Refresh();
        }

        public OzGridRecord Record { get; private set; }


        public OzGPC_GridTableData CheckTd { get; private set; }

        private OzManagedItem managed;
        private void EventUnsubscribe()
        {
            if (managed == null)
                return;
            managed.OnPropertyChanged -= Managed_OnPropertyChanged;
        }

        public void SubscribePropertyChange(OzManagedItem temp)
        {
            if (temp == null)
                return;
            managed = temp;
            managed.OnPropertyChanged += Managed_OnPropertyChanged;
        }

        private void Update(OzManagedItem thisItem, string other)
        {   
            Manager.SwapItems(thisItem.ID, other);
            Manager.MasterUpdate(thisItem);
        }

        public OzGPC_GridTableRow Previous {  get; set; }
        public OzGPC_GridTableRow Next { get; set; }
        public OzItemManager Manager { get; set; }

        private void SetCellBackgroundIfSearchMatch(string search, OzGridCell rec, OzGPC_GridTableData cell)
        { 
            if(string.IsNullOrEmpty(search))
                return;

            if (rec.Info == null)
                return;

            if (rec.ListAttribute.SearchIgnore)
                return;

            if (cell.Element == null)
                return;

            if(!cell.Element.ToString().ToLower().Contains(search))
                return;

            cell.CSS.Background.Color = OzColor.FromArgb(194, 205, 233);
            cell.CSSUpdate();
        }

        private void Managed_OnPropertyChanged(object sender, OzPropertyChangedArgs e)
        {
            if (SYNC == null)
            {
                EventUnsubscribe();
                return;
            }
            lock (SYNC)
            {
                if (IsDisposed)
                {
                    EventUnsubscribe();
                    return;
                }

                string prop = e.Property;
                OzGPC_GridTableData cellOfProp = null;
                if (Model.Data == null)
                    return;

                foreach (OzGPC_GridTableData data in Model.Data)
                {
                    if (data.Cell != null && data.Cell.ListAttribute != null && data.Cell.ListAttribute.Name == prop)
                    { 
                        cellOfProp = data;
                        break;
                    }
                }

                SwapTD(cellOfProp, sender as OzManagedItem);
            }
        }

        private void SwapTD(OzGPC_GridTableData td, OzManagedItem sender)
        {
            if (td == null || td.IsDisposed || Record == null || td.Cell.Info == null)
                return;

            OzGPC data = null;
            object element = td.Cell.Info.GetValue(sender, null);
            Record.Object = sender;
            if (element != null)
            {
                if (td.Cell.Type == null)
                {
                    if (td.Cell.Value is OzGPC ogpc)
                    {
                        data = ogpc;
                    }
                    else
                    {
                        data = OzGPC.Create(typeof(OzGPC_HtmlRaw), element, td.Cell.ListAttribute.InitParameters);
                    }
                }
                else
                {
                    data = OzGPC.Create(td.Cell.Type, element, td.Cell.ListAttribute.InitParameters);

                }
            }

            OzGPC.DisposeAndNull(td.Element);
            td.Element = data;

            td.Refresh();

        }

        public override OzEventPropagation CallOnClick(OzAjaxUpdateArgs e)
        {
            if (SelectAble.GetValueOrDefault())
                return OzEventPropagation.Continue;

            return OzEventPropagation.Kill;
        }

        public virtual void CallOnCheckedChanged(bool flag)
        {
            OnCheckedChanged?.Raise<OzEventArgs<bool>>(this, new OzEventArgs<bool>(flag));
        }



        public override void Dispose()
        {
            if (IsDisposed)
                return;
            lock (SYNC)
            {
                if (IsDisposed)
                    return;


                EventUnsubscribe();

                if (CheckTd != null)
                {
                    CheckTd.Dispose();
                    CheckTd = null;
                }

                if (UpAndDown != null)
                {
                    UpAndDown.OnChange -= UpAndDown_OnChange;
                    UpAndDown.Dispose();
                    UpAndDown = null;
                }

                if (RowCheck != null)
                {
                    RowCheck.Dispose();
                    RowCheck = null;
                }

                if (Model != null)
                    Model.Dispose();
                OzGPC.DisposeAndNull(Record);

                base.Dispose();
            }
        }

        public OzGPC_UpAndDown UpAndDown { get; set; }
         public void AddUpDownArrowToModel()
        {

            if (UpAndDown != null)
            {
                UpAndDown.OnChange -= UpAndDown_OnChange;
                if (Model.Data != null)
                    lock (Model.Data) { Model.Data.RemoveAll(d => d.Element == UpAndDown); }
                UpAndDown.Dispose();
                UpAndDown = null;
            }
            UpAndDown = new OzGPC_UpAndDown() { };
            UpAndDown.OnChange += UpAndDown_OnChange;
            OzGPC_GridTableData edit = new OzGPC_GridTableData("Order", UpAndDown);
           
            Model.Add(edit);
        }

        private void MoveUp()
        {
            if (Record == null || Record.Object == null)
                return;
            OzManagedItem thisItem = Record.Object;
            if (Previous == null)
                return;
            OzManagedItem other = Previous.Record.Object;
            if (Manager == null || other == null||thisItem == null)
                return;
            Update(thisItem, other.ID);
        }
        private void MoveDown()
        {
            if (Record == null || Record.Object == null)
                return;
            OzManagedItem thisItem = Record.Object;
            if (Next == null)
                return;
            OzManagedItem other = Next.Record.Object;
            if (Manager == null || other == null || thisItem == null)
                return;
            Update(thisItem, other.ID);
        }

        private void UpAndDown_OnChange(object sender, OzArrowArgs e)
        {
            switch (e.Direction)
            {
                case OzArrowArgs.UpAndDown.Up:
                    MoveUp();
                    break;
                case OzArrowArgs.UpAndDown.Down:
                    MoveDown();
                    break;
            }
        }

        public OzGPC_GridTableRow()
        {
            Record = new OzGridRecord();
            Class = "GridTRHover";
        }

        public OzGPC_GridTableRow(OzGridRecord record, ICollection<int> hiddenList, string search, int index = 0)
        {
            Record = record;
            Class = "GridTRHover";

            if (Record.Object != null)
                SubscribePropertyChange(Record.Object);

            if (Record.Count() == 0)
                return;

            setRowCheck(Record);

            List<OzGPC_GridTableData> tds = new List<OzGPC_GridTableData>();
            addCheckboxAndNoCol(tds, Record, hiddenList, index);
            addDataCols(tds, Record, hiddenList, search);
            Model.Data = tds;
            SelectAble = Record.Selectable;
        }

        private void addCheckboxAndNoCol(List<OzGPC_GridTableData> tds, OzGridRecord Record,
                                         ICollection<int> hiddenList, int index)
        {
            
            if (!Record.IsTemp)
            {
                if (!hiddenList.Contains(0))
                {
                    CheckTd = new OzGPC_GridTableData("Select", RowCheck) { Class = "FirstColumn" };
                    tds.Add(CheckTd);
                }

                if (!hiddenList.Contains(1))
                {
                    OzGPC_GridTableData rowNumTd = new OzGPC_GridTableData("Index", new OzGPC_HtmlRaw((index + 1)+ "."));
                    tds.Add(rowNumTd);
                    rowNumTd.Class = "MobileTD";
                }
                JS.Script.InitScript(OzScriptType.OnClick);

            }
            else
            {
                if (!hiddenList.Contains(0))
                    AddEmptyTd(tds);
                if (!hiddenList.Contains(1))
                    AddEmptyTd(tds);
            }
                
        }


        private void setRowCheck(OzGridRecord Record)
        {
            RowCheck = new OzGPC_GridCheckBox(this);
            
            if (Record.IsSelected.GetValueOrDefault())
                RowCheck.Check(true);
            else
                RowCheck.UnCheck(true);
        }

        private void addDataCols(List<OzGPC_GridTableData> tds, OzGridRecord record, ICollection<int> hiddenList, string search)
        {
            List<OzGridCell> cells = record.GetCells();
            if (cells == null)
                return;
            OzGPC_GridTableData rowTd = null;
            for (int i = cells.Count, j = 0; j < i; j++)
            {
                if (!hiddenList.Contains(j + 2))
                {
                    OzGridCell rec = cells[j];
                    rowTd = createCell(rec);
                    SetCellBackgroundIfSearchMatch(search, rec, rowTd);
                    tds.Add(rowTd);
                }
                   
            }

        }


        private void AddEmptyTd(List<OzGPC_GridTableData> tds)
        {
            OzGPC_GridTableData rowTd = new OzGPC_GridTableData(string.Empty, null); // add one more column to the row for select box.
            tds.Add(rowTd);
        }

        protected virtual OzGPC_GridTableData createCell(OzGridCell rec)
        {
            OzGPC_GridTableData rowTd = new OzGPC_GridTableData(rec);
            if (!string.IsNullOrEmpty(rec.Width))
            {
                                  rowTd.CSS.IsImportant =null;
                rowTd.CSS.Box.Width = rec.Width;
                rowTd.CSSUpdate();
            }
            return rowTd;
        }
    }
    public class OzGPC_GridTableRow_Model : OzGPC_TableRow_Model
    {
        public List<OzGPC_GridTableData> Data { get; set; }

        public override string GetHTML(OzHttpRequestParams req = null)
        {

            StringBuilder strbuild = new StringBuilder(); ;
            strbuild.Append("<tr id=\"").Append(this.ID).Append("\"");
            OzGPC_Model.Append(strbuild, this.Class);
            OzGPC_Model.Append(strbuild, this.CSS);
            OzGPC_Model.Append(strbuild, this.Enabled);
            OzGPC_Model.Append(strbuild, this.Visibility);
            OzGPC_Model.Append(strbuild, JS);
            OzGPC_Model.Append(strbuild, CustomData);

            if (!String.IsNullOrEmpty(TitleAttribute))
            {
                OzGPC_Model.Append(strbuild, "title='" + TitleAttribute + "'");
            }

            strbuild.Append(">");
            if (Data != null)
            {
                OzGPC_Model.Append(strbuild, this.Data.ToList(), req);
            }

            strbuild.Append("</tr>");
            return strbuild.ToString();
        }

        public override bool IndexChildren(Func<OzGPC, bool> function)
        {
            return base.IndexChildren(Data, function);
        }

        public void Add(OzGPC_GridTableData d)
        {
            if (Data == null)
                Data = new List<OzGPC_GridTableData>();
            lock (Data)
            {
                Data.Add(d);
            }
        }

        public void Clear()
        {
            if (Data == null)
                return;
            foreach (OzGPC_GridTableData data in Data)
            {
                data.Dispose();
            }
            Data.Clear();
        }

        public override void Dispose()
        {
            Clear();
            Data = null;
            base.Dispose();
        }

        public int Count()
        {
            if (Data == null)
                return 0;
            lock (Data)
            {
                return Data.Count;
            }
        }

        public OzGPC_GridTableData Get(int index)
        {
            if (Data == null)
                return null;
            lock (Data)
            {
                if (index >= Data.Count)
                    return null;
                return Data[index];
            }
        }

        public OzGPC_GridTableRow_Model()
        {

        }
    }
    

    [OzA_Model(typeof(OzGPC_GridTable_Model), "GridTable")]

    public class OzGPC_GridTable : OzGPC
    {
        public bool MultiSelect; 
        private OzGPC_GridTableRow _selected;
        


        public OzGPC_GridTable_Model Model
        {
            get { return base.Model as OzGPC_GridTable_Model; }
        }

        public List<OzGPC_GridTableRow> RecordsCopy
        {
            get
            {
                return Model.GetRecordsCopy(); 
            }
        }
        
        public bool IsResponsive
        {
            get
            {
                return HasClass("GridTableContent");
            }
            set
            {
                if (value)
                {
                    AddClass("GridTableContent");
                }
                else
                {
                    RemoveClass("GridTableContent");
                }
            }
        }

        public OzGPC_GridTableHeaderRow Header { get { return Model.Header; } private set { Model.Header = value; } }
        
        public void SetHeader(List<OzGPC_GridTableColumnHeader> headers, List<int> hiddenColumns, OzItemFilter filter = null)
        {
            if (headers == null)
                return;
            HeaderInit();
            Model.Header.SetHeader(headers, hiddenColumns, filter);
        }

        private void HeaderInit()
        {
            disposeHeader();
            Model.Header = new OzGPC_GridTableHeaderRow();
            Model.Header.OnSelected += HeaderOnAllRowSelected;
            Model.Header.OnHeaderClick += Header_OnHeaderClick;
        }

        public void AddCustomComboOption(OzGPC_Option option)
        {
            Model.Header.AddCheckComboOption(option);
        }


        public event EventHandler<OzCheckChangedArgs> OnMultipleSelected;
        public event EventHandler<OzAjaxUpdateArgs> OnHeaderClick;
        public event EventHandler<TableSelectionChangedArgs> OnSelectionChanged;

        private void CallOnMultipleSelected(OzCheckChangedArgs e)
        {
            OnMultipleSelected?.Raise<OzCheckChangedArgs>(this, e);
        }
        private void Header_OnHeaderClick(object sender, OzAjaxUpdateArgs e)
        {
            OnHeaderClick?.Raise(sender, e);
        }
        public void AddRow(OzGPC_GridTableRow row)
        {
            wireUpTableRowEvents(row);
            Model.AddRow(row);
        }
        public void InsertRow(int index, OzGPC_GridTableRow row)
        {
            wireUpTableRowEvents(row);
            Model.InsertRow(index, row);
        }

        public void ReplaceRecords(List<OzGPC_GridTableRow> records)
        {
            lock(records)
            {
                foreach(OzGPC_GridTableRow record in Model.GetRecordsCopy())
                {
                    wireDownTableRowEvents(record);
                    record.Dispose();
                }
                Model.RemoveRows();
                var tmp = records.Where(r => !r.Record.IsTemp).ToList();
                foreach (OzGPC_GridTableRow record in tmp)
                {
                    wireUpTableRowEvents(record);
                }
                
                Model.AddRows(tmp);

            }

            
        }

        public void RemoveRow(OzGPC_GridTableRow row)
        {
            wireDownTableRowEvents(row);
            Model.RemoveRow(row);
        }

        public void RemoveRows(bool isDispose = false)
        {
            foreach(OzGPC_GridTableRow record in Model.GetRecordsCopy())
            {
                if(record != null)
                    wireDownTableRowEvents(record);
            }
            Model.RemoveRows(isDispose);
             
        }

        private void wireUpTableRowEvents(OzGPC_GridTableRow row)
        {
            row.JS.OnClick += record_OnSelectedRow;
            row.OnCheckedChanged += record_OnChecked;
        }

        private void wireDownTableRowEvents(OzGPC_GridTableRow row)
        {
            if (row == null)
                return;

            if (row.JS != null)
                row.JS.OnClick -= record_OnSelectedRow;
            
            row.OnCheckedChanged -= record_OnChecked;
            
        }

        private void record_OnChecked(object sender, OzEventArgs<bool> e)
        {
            RowSelect(sender); 
        }

        private void record_OnSelectedRow(object sender, OzAjaxUpdateArgs e)
        {
            RowSelect(sender);
        }

        public void RowSelect(object sender)
        {
                OzGPC_GridTableRow row = sender as OzGPC_GridTableRow;
                OnSelectionChanged?.Raise(this, EventCallSelectionChanged(row, _selected));
                _selected = row;  
        }

        private TableSelectionChangedArgs EventCallSelectionChanged(
            OzGPC_GridTableRow row, OzGPC_GridTableRow selected = null)
        {
            TableSelectionChangedArgs args;
            if (selected != null)
            {
                args = new TableSelectionChangedArgs(selected, row);
            }
            else
            {
                args = new TableSelectionChangedArgs(row);
            }

            args.CurrentRow = row; 


            return args;
        }

        private void HeaderOnAllRowSelected(object sender, OzCheckChangedArgs e)
        {
            if(MultiSelect == false) return;
            switch (e.Selection)
            {
                case OzGridSelection.All:
                    selectAll(e.IsChecked);
                    break;

                case OzGridSelection.Page:
                    selectPage(e.IsChecked);
                    break;
            }
                
            CallOnMultipleSelected(e);
        }

        private void selectAll(bool isChecked)
        {
            List<OzGPC_GridTableRow> records = Model.GetRecordsCopy();
            if (isChecked)
            {
                foreach (OzGPC_GridTableRow record in records)
                {

                    record.CheckRow(false);
                }
            }
            else
            {
                foreach (OzGPC_GridTableRow record in records)
                {
                    record.UnCheckRow(false);
                }
            }

        }

        private void selectPage(bool isChecked)
        {
            List<OzGPC_GridTableRow> records = Model.GetRecordsCopy();
            if (isChecked)
            {
                foreach (OzGPC_GridTableRow record in records)
                {
                    record.CheckRow(false);
                }
            }
            else
            {
                foreach (OzGPC_GridTableRow record in records)
                {
                    record.UnCheckRow(false);
                }
            }
        }

        private static bool IsAllChecked(List<OzGPC_GridTableRow> records)
        {
            if (records.Count == 0)
                return false;

            bool isAllChecked = false;
            if (records.Count((record) => record.Record.IsSelected.GetValueOrDefault()) == records.Count)
            {
                isAllChecked = true;
            }
            return isAllChecked;
        }

        public virtual void UnformatSelectedRow()
        {
            if (_selected == null || _selected.IsDisposed)
                return;

            _selected.CSS.Background.RemoveCSS(BackgroundPropertiesEnum.Color);
            _selected.RefreshStyle();
        }

        public virtual void FormatSelectedRow(OzGPC_GridTableRow row)
        {
            if (row.IsDisposed)
                return;

            row.CSS.Background.ColorStr = "rgba(234, 243,254,255)";
            row.RefreshStyle();
        }
    

        public void SetSelectedRow(OzGPC_GridTableRow row)
        {
            UnformatSelectedRow();
            _selected = row;
            FormatSelectedRow(_selected);
        }


        public OzGPC_GridTable() : base()
        {
            MultiSelect = true;
        }

        public override void Dispose()
        {
            if (IsDisposed)
                return;
            lock (SYNC)
            {
                if (IsDisposed)
                    return;

                try
                {
                    disposeHeader();
                    RemoveRows(true);
                    disposeSelected();

                } catch { }
                
                
                base.Dispose();
            }
        }


        private void disposeHeader()
        {
            if (Model.Header == null)
                return;
            Model.Header.OnSelected -= HeaderOnAllRowSelected;
            Model.Header.OnHeaderClick -= Header_OnHeaderClick;


            Model.Header.Dispose();
            Model.Header = null;

        }

        public void DisposeRecords()
        {
            RemoveRows(true);
        }

        private void disposeSelected()
        {
            if (_selected == null)
                return;
            _selected.Dispose();
            _selected = null;

        }

        public void UnSubscribeItems()
        {
            foreach (OzGPC_GridTableRow record in Model.GetRecordsCopy())
            {
                if (record != null)
                    wireDownTableRowEvents(record);
            }
        }
    }

    public class OzGPC_GridTable_Model : OzGPC_Model
    {
        private readonly List<OzGPC_GridTableRow> _records;
        public OzGPC_GridTableHeaderRow Header { get; set; }

        public List<OzGPC_GridTableRow> Records { get; set; }

        private readonly object _sync = new object();

        public OzGPC_GridTable_Model() : base()
        {
            _records = new List<OzGPC_GridTableRow>();
        }

        public List<OzGPC_GridTableRow> GetRecordsCopy()
        {
            if (_records == null)
                return new List<OzGPC_GridTableRow>();
            lock (_sync)
            {
                if (_records == null)
                    return new List<OzGPC_GridTableRow>();
                List<OzGPC_GridTableRow> temp = new List<OzGPC_GridTableRow>(_records.Count);
                temp.AddRange(_records);
                return temp;
            }
        }

        public override bool IndexChildren(Func<OzGPC, bool> function)
        {
            if (base.IndexChildren((OzGPC)Header, function))
                return true;
            var records = GetRecordsCopy();
            return base.IndexChildren(records, function);
        }

        public override string GetHTML(OzHttpRequestParams req = null)
        {
            
            var records= GetRecordsCopy();
            StringBuilder builder = new StringBuilder();
            builder.Append("<table id=\"").Append(this.ID).Append("\"");
            OzGPC_Model.Append(builder, CSS);
            OzGPC_Model.Append(builder, this.Class);
            OzGPC_Model.Append(builder, this.Enabled);
            OzGPC_Model.Append(builder, this.Visibility);
            OzGPC_Model.Append(builder, this.CustomData);
            OzGPC_Model.Append(builder, this.JS);
            builder.Append(">");
            builder.Append("<thead>");
            OzGPC_Model.Append(builder, Header, req);

            builder.Append("</thead>");
            OzGPC_Model.Append(builder, records, req);
            builder.Append("</table>");

            
            return builder.ToString();
        }
        public void AddRow(OzGPC_GridTableRow row)
        {
            lock (_sync)
            {
                _records.Add(row);
            }
        }
         
        public void AddRows(IEnumerable<OzGPC_GridTableRow> rows)
        {
            lock (_sync)
            {
                _records.AddRange(rows);
            }
        }

        public void InsertRow(int index, OzGPC_GridTableRow row)
        {
            lock (_sync)
            {
                _records.Insert(index, row);
            }
        }

        public bool RemoveRow(OzGPC_GridTableRow row)
        {
            lock (_sync)
                return _records.Remove(row);
        }

        public void RemoveRows(bool isDispose = false)
        {
            if (_records == null)
                return;
            lock (_sync)
            {
                if (_records == null)
                    return;
                if (isDispose)
                {
                    foreach(var row in _records)
                    {
                        if (row != null)
                            row.Dispose();
                    }
                }
                _records.Clear();

            }


        }

    }
}
