/*
 * Shows a DataTable read from a file as a paged grid, and returns its column headers and item
 * manager to the caller. DisplayDataSet stores the table and file name, then CreateGPCforDataSet
 * builds a runtime item type with one text property per column, fills one instance per data row by
 * reflection, and wraps the instances in a generic item manager and grid. A checkbox in the grid
 * toggles whether row 0 is treated as headers, then rebuilds from the stored table. GetColumn
 * reads one column back from the current manager, and Reset clears that shared state.
 */
using Ozeki.Ext.AddressBook;
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;

namespace Ozeki
{
    internal class OzGPC_SMSBatch_ExcelDisplay : OzGPC_Container
    {
        OzItemManager itm;
        /// <summary>
        /// Always taken from the text of row 0, even when firstRowHeaders is false.
        /// </summary>
        string[] columnHeaders;
        Type itemType;
        OzGPC_CheckBox _checkbox_firstRowColumnHeaders;
        DataTable table;
        string tableName;
        /// <summary>
        /// Read by CreateGPCforDataSet and changed only by the checkbox handler.
        /// </summary>
        bool firstRowHeaders = true;
        /// <summary>
        /// Returns the value of each item in the column whose header equals colName. It returns an
        /// empty list when nothing is shown or no header matches. With duplicate headers the first
        /// match wins, because the loop stops at the first index.
        /// </summary>
        public List<string> GetColumn(string colName)
        {
            if (itm == null) { return new List<string>(); }
            if (columnHeaders == null) { return new List<string>(); }
            if(!columnHeaders.Contains(colName)) { return new List<string>(); }
            int columnNumber = -1;
            for(int i = 0; i < columnHeaders.Length; i++)
            {
                if(columnHeaders[i] == colName)
                {
                    columnNumber = i;
                    break;
                }
            }
            if(columnNumber == -1) { return new List<string>(); }
            // Must match the naming in CreateGPCforDataSet. For example, headers {"Name","Phone"}
            // and "Phone" give index 1, so values come from FormItem1.
            string propertyName = "FormItem" + columnNumber.ToString();

            var prop = itemType.GetProperty(propertyName);

            List<string> result = new List<string>();

            foreach(OzManagedItem i  in itm.GetItems())
            {
                string value = prop.GetValue(i) as string;
                result.Add(value);
            }

            return result;
        }
        public OzGPC_SMSBatch_ExcelDisplay()
        {
            this.SocketLinkEnabled = true;
            this.CSS.Box.Width = "100%";
            this.CSSUpdate();
        }
        public void Reset() 
        {
            // Clears everything GetColumn depends on, so GetColumn returns empty lists until the
            // next display.
            Content = null;
            itm = null;
            columnHeaders = null;
            itemType = null;
            Refresh();
        }
        public void DisplayDataSet(DataTable dt, string fileName,out string[] columns,out OzItemManager itman)
        {
            // Kept so the checkbox can rebuild the grid without the caller.
            table = dt;
            tableName = fileName;
            var GPC = CreateGPCforDataSet(dt, fileName, out columnHeaders, out itm,out itemType);
            itman = itm;
            columns = columnHeaders;
            var gridModel = GPC.Model as OzGPC_Grid_Model;
            // Each call creates a fresh checkbox, seeded from firstRowHeaders, so its state
            // survives the rebuild.
            gridModel.ExportImport = createFirstRowCheckbox();
            gridModel.Paging.ItemsPerPage = 100;
            GPC.CSS.Box.MinWidth = "600px";
            GPC.CSS.Box.MinHeight = "390px";
            GPC.CSS.Box.MaxHeight = "100%";
            GPC.CSSUpdate();
            GPC.SocketLinkEnabled = true;
            Content = GPC;
            Refresh();
        }
        public OzGPC CreateGPCforDataSet(DataTable dt, string fileName, out string[] columnHeaders, out OzItemManager itm, out Type mitemtype)
        {
            // dt needs at least one row, because headers are read from row 0.
            columnHeaders = dt.Rows[0].ItemArray.Select(x => x.ToString()).ToArray();
            int columns = columnHeaders.Length;
            int rows = dt.Rows.Count;

            OzUserForm formDefinition = new OzUserForm();
            formDefinition.Name = CyneTraStrings.RandomString();

            int i = 0;
            foreach (string str in columnHeaders)
            {
                var newItem = new OzUserFormItem();
                newItem.ListVisibility = true;
                // The index-based name links each column to a property of the generated type.
                newItem.Name = "FormItem" + i.ToString();
                newItem.ListLabel = columnHeaders[i];
                newItem.InputType = OzA_NiceTypeName.Get(typeof(OzGPC_TextBox)).Name;
                newItem.DisplayType = OzA_NiceTypeName.Get(typeof(OzGPC_Label)).Name;
                newItem.FormLabel = str;
                formDefinition.FormItems.Add(newItem);
                i++;
            }
            // The type is built at runtime, so the code below creates, fills and wraps its
            // instances by reflection.
            formDefinition.BuildType(out mitemtype, out string _);

            List<object> result = new List<object>();
            // When row 0 holds the headers, records start at row 1. A table with one row then gives
            // a manager with no items.
            for (int r = firstRowHeaders ? 1 : 0; r < rows; r++)
            {
                string[] row = dt.Rows[r].ItemArray.Select(c => c.ToString()).ToArray();
                var newObj = Activator.CreateInstance(mitemtype);
                for (int c = 0; c < columns; c++)
                {
                    if(row.Length < c) { break; }
                    string val = row[c];
                    // Set with the cell's text, since every column is shown as a text box and
                    // label.
                    var prop = mitemtype.GetProperty("FormItem" + c.ToString());
                    prop.SetValue(newObj, val);
                }
                result.Add(newObj);
            }
            // The manager's type argument exists only at runtime, so the generic type is closed
            // with MakeGenericType and its AddObjects method is invoked by name.
            Type imType = typeof(OzItemManager<>).MakeGenericType(mitemtype);

            itm = Activator.CreateInstance(imType) as OzItemManager;

            imType.GetMethod("AddObjects").Invoke(itm, new object[] { result, null });
            // The shortened file name becomes the type's singular and plural display names.
            fileName = CyneTraStrings.GetFrontWithDots(fileName, 30);
            var objectDesc = OzEntityDescription.Get(mitemtype);
            objectDesc.NiceTypeName = fileName;
            objectDesc.NiceTypeNamePlural = fileName;
            Type gridOzGPCType = typeof(OzGPC_Grid<>).MakeGenericType(mitemtype);

            var GPC = Activator.CreateInstance(gridOzGPCType, new object[] { itm, objectDesc, null }) as OzGPC;

            return GPC;
        }

        OzGPC createFirstRowCheckbox()
        {
            var container = new OzGPC_List();
            container.Orientation = OzListItemType.Horizontal;
            container.CSS.Box.MarginRight = "10px";
            container.CSS.Box.MarginTop = "13px";
            container.CSSUpdate();
            container.ItemDistance = "5px";
            _checkbox_firstRowColumnHeaders = new OzGPC_CheckBox();
            _checkbox_firstRowColumnHeaders.Checked = firstRowHeaders;
            // Shows the table again, with or without row 0 among the records.
            _checkbox_firstRowColumnHeaders.OnInputValueChanged += (s, e) => { firstRowHeaders = ((OzGPC_CheckBox)s).Checked; DisplayDataSet(table, tableName, out _, out _); };
            container.Add(_checkbox_firstRowColumnHeaders);
            var label = new OzGPC_Label("Use column headers in row 1");
            label.CSS.Box.MarginTop = "5px";
            label.CSSUpdate();
            container.Add(label);
            return container;
        }
        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
