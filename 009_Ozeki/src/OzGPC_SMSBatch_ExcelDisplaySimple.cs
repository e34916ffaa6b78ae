/*
 * Shows a DataTable as a paged grid and lets other code pull one column's values back out of it.
 * DisplayDataSet builds the grid through CreateGPCforDataSet, then keeps the table, its name, the
 * header array and the row manager in fields. It also hands the headers and rows back to the
 * caller. The header checkbox changes firstRowHeaders and calls DisplayDataSet again with the
 * stored table, so the grid is rebuilt rather than edited. GetColumn reads the headers and rows
 * kept from the latest display.
 */
using Ozeki.Ext.Xlsx;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Ozeki
{
    internal class OzGPC_SMSBatch_ExcelDisplaySimple : OzGPC_Container
    {
        OzItemManager<OzGridRow> itm;
        string[] columnHeaders;
        DataTable table;
        string tableName;
        /// <summary>
        /// Controls whether row 0 is skipped when rows are built. Reset does not touch it, so the
        /// checkbox state carries over to the next display.
        /// </summary>
        bool firstRowHeaders = true;

        public OzGPC_SMSBatch_ExcelDisplaySimple()
        {
            this.SocketLinkEnabled = true;
            this.CSS.Box.Width = "100%";
            this.CSSUpdate();
        }

        /// <summary>
        /// Clears the shown grid and the header and row state, so GetColumn returns empty lists
        /// until the next display. The stored table, its name and firstRowHeaders stay as they are.
        /// </summary>
        public void Reset()
        {
            Content = null;
            itm = null;
            columnHeaders = null;
            Refresh();
        }

        /// <summary>
        /// The table and name are stored first because the checkbox handler redisplays from these
        /// fields. The out values are the same header array and row manager that GetColumn later
        /// reads.
        /// </summary>
        public void DisplayDataSet(DataTable dt, string fileName, out string[] columns, out OzItemManager<OzGridRow> itman)
        {
            table = dt;
            tableName = fileName;
            OzGPC content =  CreateGPCforDataSet(dt, fileName, out columnHeaders, out itm);
            itman = itm;
            columns = columnHeaders;
            var C = content.Model as OzGPC_Grid_Model;
            // Puts the header checkbox into the grid's export/import area. A new checkbox is made
            // on every display.
            C.ExportImport = createFirstRowCheckbox();
            C.Paging.ItemsPerPage = 100;
            content.CSS.Box.MinWidth = "600px";
            content.CSS.Box.MinHeight = "390px";
            content.CSS.Box.MaxHeight = "100%";
            content.CSSUpdate();
            content.SocketLinkEnabled = true;
            Content = content;
            Refresh();
        }

        /// <summary>
        /// Row 0 of the table always supplies the column names; it becomes a grid row too when the
        /// header checkbox is unchecked. An empty table throws when row 0 is read.
        /// </summary>
        public OzGPC CreateGPCforDataSet(DataTable dt, string fileName, out string[] columnHeaders, out OzItemManager<OzGridRow> rows)
        {
            columnHeaders = dt.Rows[0].ItemArray.Select(x => x.ToString()).ToArray();
            int numberOfCols = columnHeaders.Length;
            int numberofRows = dt.Rows.Count;
            var grid_design = new OzGridDesc();
            // Each build gets a random grid name, so a rebuild after the checkbox changes produces
            // a new grid description.
            grid_design.Name = CyneTraStrings.RandomString();
            // The file name, shortened with a limit of 30, serves as both the singular and plural
            // display name.
            fileName = CyneTraStrings.GetFrontWithDots(fileName, 30);
            grid_design.NiceTypeName = fileName;
            grid_design.NiceTypeNamePlural = fileName;
            int columnIndex = 0;
            foreach (var columnName in columnHeaders)
            {
                var ozaList = new OzA_List();
                // Columns are named by position (FormItem0, FormItem1, ...) and labelled with the
                // header text, so repeated header texts still give distinct column names.
                ozaList.Name = "FormItem"+columnIndex;
                ozaList.Label = columnHeaders[columnIndex];
                ozaList.Type = typeof(OzGPC_Label);
                grid_design.AddColDesc(ozaList);
                columnIndex++;
            }

            rows = new OzItemManager<OzGridRow>();
            // Starts at 1 when row 0 holds the headers.
            for (int i = firstRowHeaders ? 1 : 0; i < numberofRows; i++)
            {
                // Every cell is stored as its ToString text, and GetColumn relies on this when it
                // reads cells back as strings.
                var cells = dt.Rows[i].ItemArray.Select(c => c.ToString()).ToArray();
                var row = new OzGridRow();
                string error;
                for (int j = 0; j < numberOfCols; j++)
                {
                    if (cells.Length < j)
                    {
                        break;
                    }

                    var value = cells[j];
                    row.Data.Add(value);
                }

                rows.MasterAdd(row, OzUpdateEventType.Added, out error);
            }
            return new OzGPC_GridSimple(rows, grid_design);
        }

        private OzGPC createFirstRowCheckbox()
        {
            OzGPC_List l = new OzGPC_List();
            l.Orientation = OzListItemType.Horizontal;
            l.CSS.Box.MarginRight = "10px";
            l.CSS.Box.MarginTop = "13px";
            l.CSSUpdate();
            l.ItemDistance = "5px";
            _checkbox_firstRowColumnHeaders = new OzGPC_CheckBox();
            _checkbox_firstRowColumnHeaders.Checked = firstRowHeaders;
            // Shows the table again, with or without row 0 among the rows.
            _checkbox_firstRowColumnHeaders.OnInputValueChanged += (s, e) => { firstRowHeaders = ((OzGPC_CheckBox)s).Checked; DisplayDataSet(table, tableName, out _, out _); };
            l.Add(_checkbox_firstRowColumnHeaders);
            OzGPC_Label text = new OzGPC_Label("Use column headers in row 1");
            text.CSS.Box.MarginTop = "5px";
            text.CSSUpdate();
            l.Add(text);
            return l;
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        private OzGPC_CheckBox _checkbox_firstRowColumnHeaders;

        /// <summary>
        /// Returns the values of the first column whose header equals colName, one per grid row, in
        /// the order the row manager's query gives them. An unloaded grid or an unknown name gives
        /// an empty list. Example: with headers {"Phone","Name"}, colName "Name" picks index 1.
        /// With the header checkbox unchecked, the header row itself is included.
        /// </summary>
        public List<string> GetColumn(string colName)
        {
            if (itm == null)
            {
                return new List<string>();
            }
            if (columnHeaders == null)
            {
                return new List<string>();
            }
            if(!columnHeaders.Contains(colName))
            {
                return new List<string>();
            }
            int colNum = -1;
            for (int i=0; i<columnHeaders.Length; i++)
            {
                if(columnHeaders[i]==colName)
                {
                    colNum = i;
                    break;
                }
            }
            if(colNum==-1)
            {
                return new List<string>();
            }
            List<string> d = new List<string>();
            var rows = itm.Select().Query().ToList();
            foreach(OzGridRow row in rows)
            {
                // A cell that is not a string would come back as null here.
                string field = row.Data[colNum] as string;
                d.Add(field);
            }

            return d;
        }
    }
}
