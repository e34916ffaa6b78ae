/*
 * Draws one file-grid row for one OzGridRecord and mirrors its state in CSS classes. The
 * constructor hides temp records. For other records it applies the initial check state, wires
 * double-click opening, and adds drag-and-drop and context-menu classes based on the item's type.
 * FileRowSelected follows the checkbox, FileRowCut marks cut items, and FileContextMenuSelect
 * marks the grid's current context record. Double-clicks and ContextMenuSelect actions are passed
 * back to the owning OzGPC_FileGrid.
 */
using Ozeki.Base;
using Ozeki.Common;
using Ozeki.Gui;
using System;
using System.Collections.Generic;
using System.IO;


namespace Ozeki
{
    public class OzGPC_FileGridRow : OzGPC_GridTableRow
    {
        private OzGPC_FileGrid _grid;
        protected override List<OzHtmlHead> HeadElements()
        {
            List<OzHtmlHead> elements = base.HeadElements();
            elements.Add(new OzHtmlHead_Script("FileManagerGrid.js"));
            return elements;
        }

        /// <summary>
        /// Class is cleared first. Temp records are hidden and the constructor returns early, so
        /// _grid stays null: such rows never open files on double-click and never get the
        /// context-menu mark.
        /// </summary>
        public OzGPC_FileGridRow(OzGPC_FileGrid grid, OzGridRecord record, ICollection<int> hiddenList, string search, int index) : base(record, hiddenList, search,index)
        {
            Class = null;
            if (record.IsTemp)
            {
                CSS.Box.Display = BoxDisplay.None;
                CSSUpdate();
                return;
            }

            _grid = grid;

            // A record that is already selected starts checked and marked, with refresh set to
            // false in both calls.
            if (record.IsSelected == true)
            {
                CheckRow(false);
                SelectFileRow(false);
            }
            JS.Script.InitScript(OzScriptType.OnDoubleClick);
            JS.OnDoubleClick += JS_OnDoubleClick;


            //File drag and drop

            InitDragAndDrop();

            //Context menu
            InitContextMenu();
            OzFM fm = record.Object as OzFM;
            if (fm == null) return;
            // Recent files show their full path as the row's title attribute.
            if (fm.Type == OzFM_ItemType.RecentFile)
            {
                TitleAttribute = fm.AbsolutePath;
            }
        }

        /// <summary>
        /// The type classes let the client-side menu pick entries for drives, folders, files and
        /// recent files. File rows also carry a data-extension attribute, which is the HTML-encoded
        /// result of Path.GetExtension, such as ".txt". IOzFM items get OzContextLego, and those
        /// that are also IOzFMDir get OzContextLegoDir.
        /// </summary>
        private void InitContextMenu()
        {
            AddClass("OzFileRowContextMenu");

            //Remove context row
            CheckSelectedContextMenu();

            OzFM fm = Record.Object as OzFM;
            if (fm == null) return;
            switch (fm.Type)
            {
                case OzFM_ItemType.Drive:
                    AddClass("OzContextDrive");
                    break;
                case OzFM_ItemType.Directory:
                    AddClass("OzContextFolder");
                    break;

                case OzFM_ItemType.File:
                    AddClass("OzContextFile");
                    string extension = System.IO.Path.GetExtension(fm.AbsolutePath);
                    CustomData += $" data-extension='{System.Net.WebUtility.HtmlEncode(extension)}'";
                    break;
                case OzFM_ItemType.RecentFile:
                    AddClass("OzContextFile");
                    AddClass("OzContextRecentFile");
                    break;
            }

            IOzFM legoFm = fm as IOzFM;
            if (legoFm != null)
            {
                AddClass("OzContextLego");
                if (legoFm is IOzFMDir) AddClass("OzContextLegoDir");
            }
        }

        /// <summary>
        /// Any item that is not an IOzFMDir can be dragged, and only items whose Type is Directory
        /// accept drops. So a Directory-type item that is not an IOzFMDir is both draggable and
        /// droppable. Every OzFM row carries the encoded data-path.
        /// </summary>
        private void InitDragAndDrop()
        {
            OzFM fm = Record.Object as OzFM;
            if (fm == null) return;

            // Drag and drop
            if (!(fm is IOzFMDir))
            {
                AddClass(OzGPC_FileGrid.DraggableRowClass);
            }
            string path = CyneTraStrings.EncodeToBase64String(fm.DragAndDropPath);
            CustomData += $" data-path='{path}'";

            //Drop
            if (fm.Type == OzFM_ItemType.Directory)
            {
                AddClass(OzGPC_FileGrid.DroppableRowClass);
            }
        }

        private void JS_OnDoubleClick(object sender, OzAjaxUpdateArgs e)
        {
            if (_grid == null) return;
            OzFM fm = Record.Object as OzFM;
            _grid.OpenFile(fm, e.Request);

        }

        /// <summary>
        /// A click toggles the checkbox before the base handler runs.
        /// </summary>
        public override OzEventPropagation CallOnClick(OzAjaxUpdateArgs e)
        {
            if (IsChecked())
            {
                UnCheckRow(true);
            }
            else
            {
                CheckRow(true);
            }
            return base.CallOnClick(e);
        }

        /// <summary>
        /// After the base handles the change, the FileRowSelected class is set again from the
        /// actual checkbox state, with a refresh.
        /// </summary>
        public override void CallOnCheckedChanged(bool flag)
        {
            base.CallOnCheckedChanged(flag);
            SetFileRowSelectedClass(true);
        }
        /// <summary>
        /// Record IDs are compared, so only the row matching the grid's LastContextRecord keeps
        /// FileContextMenuSelect. The selection and cut methods call this each time they change
        /// classes.
        /// </summary>
        private void CheckSelectedContextMenu()
        {
            if(_grid == null || _grid.LastContextRecord == null)
            {
                RemoveClass("FileContextMenuSelect");
                return;
            }
            if(_grid.LastContextRecord.ID == Record.ID)
            {
                AddClass("FileContextMenuSelect");
                return;
            }
            RemoveClass("FileContextMenuSelect");
        }
        public void SelectFileRow(bool isRefresh = false)
        {
            AddClass("FileRowSelected");
            CheckSelectedContextMenu();
            if (isRefresh) RefreshClass();
        }

        public void UnSelectFileRow(bool isRefresh = false)
        {
            RemoveClass("FileRowSelected");
            CheckSelectedContextMenu();
            if (isRefresh) RefreshClass();
        }

        public void SetFileRowSelectedClass(bool isRefresh = false)
        {
            if (IsChecked())
            {
                SelectFileRow(isRefresh);
                return;
            }
            UnSelectFileRow(isRefresh);

        }

        public bool IsChecked()
        {
            if (RowCheck == null) return false;
            return RowCheck.Checked;
        }

        public void AddCutRow()
        {
            // The HasClass guards here and in RemoveCutRow skip the class refresh when nothing
            // changes.
            if (HasClass("FileRowCut")) return;
            AddClass("FileRowCut");
            CheckSelectedContextMenu();
            RefreshClass();
        }

        public void RemoveCutRow()
        {
            if (!HasClass("FileRowCut"))
            {
                return;
            }
            RemoveClass("FileRowCut");
            CheckSelectedContextMenu();
            RefreshClass();
        }

        public override void OnClientActionReceived(OzHttpRequestParams request)
        {
            string param;
            if (!request.RequestParamList.TryGetValue("ca", out param))
            {
                return;
            }

            // Makes this row the grid's context record, which may clear the checks on other rows.
            if (param == "ContextMenuSelect")
            {
                _grid.SetContextRecord(Record);
            }
        }

        protected override OzGPC_GridTableData createCell(OzGridCell rec)
        {
            OzGPC_FileGridTableData tableData = new OzGPC_FileGridTableData(rec);
            if (!string.IsNullOrEmpty(rec.Width))
            {
                // IsImportant is cleared before a cell width from the record is applied.
                tableData.CSS.IsImportant = null;
                tableData.CSS.Box.Width = rec.Width;
                tableData.CSSUpdate();
            }
            return tableData;
        }

        public override void Dispose()
        {
            if (IsDisposed) return;
            lock (SYNC)
            {
                if (IsDisposed) return;

                // The double-click handler is detached under the same double-checked disposal
                // pattern the grid uses.
                if (JS != null) JS.OnDoubleClick -= JS_OnDoubleClick;

                base.Dispose();
            }
        }
    }
}
