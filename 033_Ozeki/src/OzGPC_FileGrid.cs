/*
 * Shows the children of one OzFM directory as a grid of file rows and turns user actions on those
 * rows into file operations. The constructor stores Home and the source, then calls Init. Init
 * hides the paging and title chrome, adds the select all, none and invert buttons and the context
 * menus, and marks the table as a drop target. Most actions work on the checked rows in
 * SelectedRows. When no row is checked they fall back to LastContextRecord, which a row sets
 * through SetContextRecord. Items that implement IOzFM or IOzFMDir carry out deletes and new
 * folders themselves; other items go through OzAppFileManager.Instance, and any error text is sent
 * to AlertAllBrowsers.
 */
using Ozeki.Base;
using Ozeki.Common;
using Ozeki.Gui;
using Ozeki.Ext;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    /// <summary>
    /// Grid built over the OzFM passed to the constructor; CreateRow makes each row an
    /// OzGPC_FileGridRow that points back to this grid.
    /// </summary>
    public class OzGPC_FileGrid : OzGPC_Grid<OzFM> , IOzFileContextMenuHandler
    {
        /// <summary>
        /// The table container gets this class, and the same class is passed to the client
        /// InitFileDragAndDrop script in InitDragAndDrop.
        /// </summary>
        public const string GridTableDroppableClass = "OzFileGridTableDroppable";

        /// <summary>
        /// The selection buttons are created in InitSelection, shown or hidden by ToggleSelection
        /// according to IsMultiSelect, and unhooked and disposed in SelectionDispose.
        /// </summary>
        OzGPC_FileManagerSelectAll _selectAll;
        OzGPC_FileManagerSelectNone _selectNone;
        OzGPC_FileManagerSelectInvert _selectInvert;
        /// <summary>
        /// Rows add DraggableRowClass when their item is not an IOzFMDir, and DroppableRowClass
        /// when their item's Type is Directory.
        /// </summary>
        public const string DraggableRowClass = "OzFileRowDraggable";
        public const string DroppableRowClass = "OzFileRowDroppable";

        /// <summary>
        /// Home is the target for navigation, clipboard and properties calls; every method that
        /// needs it returns without effect when it is null.
        /// </summary>
        public Page_FileManager_Home Home;
        /// <summary>
        /// The constructor sets _fm. InitContextMenu reads its Type, and Dispose and FM_OnUpdated
        /// unsubscribe from its OnUpdated event.
        /// </summary>
        private OzFM _fm;

        /// <summary>
        /// Holds the row most recently chosen through a context menu. GetSelectedFile and the
        /// single-item fallbacks read it, and a grid-level ContextMenuSelect action clears it.
        /// </summary>
        public OzGridRecord LastContextRecord { get; private set; }
        /// <summary>
        /// A row calls this from its ContextMenuSelect action. If some rows are checked and this
        /// row's item is not among them, every check is cleared, so the action hits only the
        /// clicked row. Example: A and B are checked and the user right-clicks C; both checks are
        /// cleared, and DeleteSelectedFiles then finds SelectedRows empty and deletes C through
        /// LastContextRecord. A record whose object is not an OzFM is still stored but leaves the
        /// checks as they are.
        /// </summary>
        public void SetContextRecord(OzGridRecord record)
        {
            LastContextRecord = record;
            OzFM fm = LastContextRecord.Object as OzFM;
            if (fm == null) return;

            if (SelectedRows.Count > 0 && (!SelectedRows.Contains(fm))) SelectNone();
        }
        private OzGPC_FileGridTable _gridTable;

        /// <summary>
        /// Gets the selected FM file 
        /// </summary>
        /// <returns>Fm file</returns>
        public OzFM GetSelectedFile()
        {
            // Returns null when there is no context record and also when the record's object is
            // not an OzFM.
            if (LastContextRecord == null) return null;
            return LastContextRecord.Object as OzFM;
        }

        private void InitContextMenu()
        {
            // The grid-wide menu on the table container is added only when there is a source and
            // it is not a recents directory; the row menu below is always added.
            if(_fm != null && _fm.Type != OzFM_ItemType.RecentsDirectory)
            {
                //Main menu
                AddClass("OzFileGridContextMenu");
                OzGPC_FileGrid_ContextMenu gridContextMenu = new OzGPC_FileGrid_ContextMenu(this, Model.TableContainer);
                ActionsButtons.Add(gridContextMenu);
            }

            //Row menu
            OzGPC_FileRow_ContextMenu rowContextMenu = new OzGPC_FileRow_ContextMenu(this, Model.Table, "OzFileRowContextMenu");
            ActionsButtons.Add(rowContextMenu);
        }

        /// <summary>
        /// Only the "ContextMenuSelect" value of the "ca" parameter has an effect here: it forgets
        /// the context record and unchecks every row. Requests without "ca" and any other value are
        /// ignored.
        /// </summary>
        public override void OnClientActionReceived(OzHttpRequestParams request)
        {
            string param;
            if (!request.RequestParamList.TryGetValue("ca", out param))
            {
                return;
            }

            if (param == "ContextMenuSelect")
            {
                LastContextRecord = null;
                SelectNone();
            }
        }
        /// <summary>
        /// Each button's click handler is detached before the button is disposed, and the field is
        /// then set to null, so a second call does nothing.
        /// </summary>
        private void SelectionDispose()
        {
            if(_selectAll != null)
            {
                if (_selectAll.JS != null) _selectAll.JS.OnClick -= SelectAll_OnClick;
                _selectAll.Dispose();
                _selectAll = null;
            }
            if (_selectNone != null)
            {
                if (_selectNone.JS != null) _selectNone.JS.OnClick -= SelectNone_OnClick;
                _selectNone.Dispose();
                _selectNone = null;
            }
            if (_selectInvert != null)
            {
                if (_selectInvert.JS != null) _selectInvert.JS.OnClick -= SelectInvert_OnClick;
                _selectInvert.Dispose();
                _selectInvert = null;
            }
        }
        /// <summary>
        /// IsDisposed is tested twice. The first test avoids taking the lock when the grid is
        /// already disposed; the second, under SYNC, stops two concurrent calls from both
        /// disposing. Unsubscribing from _fm stops a later forced update from reaching a disposed
        /// grid.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed) return;
            lock (SYNC)
            {
                if (IsDisposed) return;
                if (_fm != null) _fm.OnUpdated -= FM_OnUpdated;
                SelectionDispose();
                base.Dispose();
            }
        }

        /// <summary>
        /// Runs only when ItemManager is an OzFM and Home is set. The onload script receives the
        /// grid ID, the Home ID, an empty third argument and the droppable class.
        /// </summary>
        private void InitDragAndDrop()
        {
            OzFM fm = ItemManager as OzFM;
            if (fm == null || Home == null) return;

            //Form/model: table container droppable
            Model.TableContainer.AddClass(GridTableDroppableClass);

            // The drop path is sent to the client in a data-path attribute, after being passed
            // through EncodeToBase64String.
            string directory = CyneTraStrings.EncodeToBase64String(fm.DragAndDropPath);
            Model.TableContainer.CustomData = $"data-path='{directory}'";
            Model.TableContainer.OnLoad = $"InitFileDragAndDrop('{this.ID}', '{Home.ID}', '', '{GridTableDroppableClass}');";
        }


        /// <summary>
        /// Create a new directory
        /// </summary>
        /// <param name="newFolder">Directory</param>
        public void CreateNewDirectory(string newFolder = null)
        {
            // The new folder is created under the grid's own source, not under the context item. A
            // null, empty or whitespace-only name becomes "New folder". A source that implements
            // IOzFMDir creates the folder itself. Otherwise OzAppFileManager creates it at the
            // source's absolute path. A failure with an empty error message shows no alert.
            OzFM fm = ItemManager as OzFM;
            if (fm == null) return;

            newFolder = string.IsNullOrWhiteSpace(newFolder) ? "New folder" : newFolder;
            IOzFMDir fmDir = fm as IOzFMDir;
            if (fmDir != null)
            {
                fmDir.CreateDir(newFolder);
                return;
            }

            if (!OzAppFileManager.Instance.CreateNewDirectory(fm.AbsolutePath, newFolder, out string error))
            {
                if (!string.IsNullOrEmpty(error)) AlertAllBrowsers(error);
            }
        }

        /// <summary>
        /// Rename a file.
        /// </summary>
        /// <param name="newName">Name</param>
        public void RenameFile(string newName)
        {
            // Acts only on the context record and never on the checked rows; with no context item
            // it does nothing.
            OzFM fm = GetSelectedFile();
            if (fm == null) return;

            if (!OzAppFileManager.Instance.RenameFile(fm.AbsolutePath, newName, out string error))
            {
                if (!string.IsNullOrEmpty(error)) AlertAllBrowsers(error);
            }
        }

        /// <summary>
        /// Delete an FM file.
        /// </summary>
        /// <param name="fm">File to delete</param>
        private void DeleteFile(OzFM fm)
        {
            // Recent-file entries are only removed from their parent collection, and their path is
            // never passed to OzAppFileManager. A null ParentDir leaves the entry where it is.
            if (fm == null) return;

            //Special fm collection, just remove the file
            if (fm.Type == OzFM_ItemType.RecentFile)
            {
                if (fm.ParentDir != null) fm.ParentDir.Remove(fm);
                return;
            }
            if (!OzAppFileManager.Instance.DeleteFile(fm.AbsolutePath, out string error))
            {
                if (!string.IsNullOrEmpty(error)) AlertAllBrowsers(error);
            }
        }
        /// <summary>
        /// Delete selected FM files.
        /// </summary>
        public void DeleteSelectedFiles()
        {
            // When no row is checked, the context item is used instead. If that item is also null,
            // it falls through to DeleteFile, which returns at once.
            List<OzFM> selected = SelectedRows;
            if (selected == null || selected.Count == 0)
            {
                OzFM fm = GetSelectedFile();
                IOzFM fmLego = fm as IOzFM;
                if (fmLego != null)
                {
                    fmLego.Delete();
                }
                else
                {
                    DeleteFile(fm);
                }
                return;
            }
            // Each checked item is handled on its own. An IOzFM item deletes itself; any other
            // item goes through DeleteFile, and a reported failure there is alerted before the
            // loop moves on.
            foreach (OzFM fm in selected)
            {
                IOzFM fmLego = fm as IOzFM;
                if (fmLego != null)
                {
                    fmLego.Delete();
                }
                else
                {
                    DeleteFile(fm);
                }
            }
        }
        /// <summary>
        /// Copy/Cut FM file to clipboard.
        /// </summary>
        /// <param name="action">Copy or cut</param>
        public void CopyToClipboard(OzFM_FileAction action)
        {
            // Uses the same fallback as deletion: the checked rows if there are any, otherwise a
            // one-item list holding the context item.
            if (Home == null) return;
            List<OzFM> selected = SelectedRows;
            if (selected == null || selected.Count == 0)
            {
                OzFM fm = GetSelectedFile();
                if (fm != null) CopyFilesToClipboard(new List<OzFM> { fm }, action);
                return;
            }
            CopyFilesToClipboard(SelectedRows, action);
        }
        private void CopyFilesToClipboard(List<OzFM> files, OzFM_FileAction action)
        {
            if (files == null || Home == null || files.Count == 0) return;

            Home.CopyToClipboard(files, action);
            // Only a cut changes the row marks; a copy leaves them as they are.
            if (action == OzFM_FileAction.Cut)
            {
                MarkCutRows(files);
            }
        }

        /// <summary>
        /// After this runs, a row carries FileRowCut exactly when its record object is in files;
        /// every other file row loses the mark. Example: cut A and B, then cut C, and only C stays
        /// marked.
        /// </summary>
        private void MarkCutRows(List<OzFM> files)
        {
            if (files == null) return;

            List<OzGPC_GridTableRow> records = GetRecords();

            foreach (OzGPC_GridTableRow gridRow in records)
            {
                OzGPC_FileGridRow fm = gridRow as OzGPC_FileGridRow;
                if (fm == null) continue;

                if (files.Contains(fm.Record.Object))
                {
                    //Cut file
                    fm.AddCutRow();
                }
                else
                {
                    //Copy is selected
                    fm.RemoveCutRow();
                }
            }
        }


        public void PasteToFolder()
        {
           
        }

        /// <summary>
        /// Past copied FM file from clipboard.
        /// </summary>
        public void PasteFilesFromClipboard()
        {
            // Pastes into the grid's own source directory through Home. If ItemManager is not an
            // OzFM, Home receives null.
            if (Home == null) return;

            OzFM fm = ItemManager as OzFM;

            Home.PasteFromClipboard(fm);

        }




        /// <summary>
        /// Called when a row is double-clicked. Devices and directories navigate through Home. A
        /// file with an unsupported extension is downloaded. A supported file with a URL makes the
        /// browser navigate to that URL. Otherwise a runnable file is run and an alert is shown.
        /// Other item types, and supported files with no URL that cannot run, do nothing.
        /// </summary>
        public virtual void OpenFile(OzFM fm, OzHttpRequestParams request)
        {
            if (fm == null) return;
            switch (fm.Type)
            {
                case OzFM_ItemType.Device:
                case OzFM_ItemType.Directory:
                    {
                        if (Home == null) break;
                        Home.NavigateToDirectory(fm, request);
                        break;
                    }
                case OzFM_ItemType.File:
                    {
                        OzFM_File file = fm as OzFM_File;
                        // An item whose Type is File but which is not an OzFM_File is ignored.
                        if (file == null) break;

                        if (!OzFileExtension_Manager.SupportedExtension(file))
                        {
                            //Not supported file open as download
                            DownloadFile(fm, request);
                            break;
                        }

                        string url = OzFileExtension_Manager.Url(file);
                        if (!string.IsNullOrEmpty(url))
                        {
                            request.Response.NavigateTo(url);
                            break;
                        }

                        if (file.Runnable())
                        {
                            file.Run();
                            request.Response.Alert("Executing program...");
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Download FM file.
        /// </summary>
        /// <param name="fm">File to download</param>
        /// <param name="request">Http request</param>
        public void DownloadFile(OzFM fm, OzHttpRequestParams request)
        {
            // Only OzFM_File items are downloaded. IOzFMFile items deliver their bytes through the
            // LegoFileData event: FileUpload is called, the request is stored on the item, and
            // LegoFile_LegoFileData finishes the download. Removing the handler before adding it
            // keeps repeated downloads from subscribing twice.
            if (fm == null || !(fm is OzFM_File)) return;

            IOzFMFile fmLego = fm as IOzFMFile;
            if (fmLego != null)
            {
                fmLego.FileUpload();
                fmLego.Request = request;
                fmLego.LegoFileData -= LegoFile_LegoFileData;
                fmLego.LegoFileData += LegoFile_LegoFileData;
            }
            else
            {
                // Other files are registered with the static download filter under
                // "/filemanagerdownload/" plus CyneTraStrings.md5 of the absolute path. The
                // current response then runs DownloadFileManagerFile with that URL.
                string url = "/filemanagerdownload/" + CyneTraStrings.md5(fm.AbsolutePath);
                OzHttpRequestFilterStatic_FileDownload.Instance.RegisterContent(url, fm);
                request.Response.ExecuteInCurrentResponse($"DownloadFileManagerFile('{url}')");
            }
        }

        /// <summary>
        /// Detaches itself first, so it runs once per DownloadFile call. Null bytes end the handler
        /// without starting a download. Otherwise the bytes are stored in FileData and the URL is
        /// registered the same way as in DownloadFile. The download runs in the response of the
        /// request saved by DownloadFile, and Request is then cleared.
        /// </summary>
        private void LegoFile_LegoFileData(object sender, OzFileSystemFileDataArgs e)
        {
            IOzFMFile file = sender as IOzFMFile;
            if (file == null) return;
            file.LegoFileData -= LegoFile_LegoFileData;

            if (e.Bytes == null) return;

            file.FileData = e.Bytes;

            OzFM fm = file as OzFM;
            if (fm == null) return;

            string url = "/filemanagerdownload/" + CyneTraStrings.md5(fm.AbsolutePath);
            OzHttpRequestFilterStatic_FileDownload.Instance.RegisterContent(url, fm);
            file.Request.Response.ExecuteInCurrentResponse($"DownloadFileManagerFile('{url}')");

            file.Request = null;
        }


        public void ShowGridDirProperties()
        {
            // Shows the properties of the directory this grid displays, while ShowProperties below
            // shows those of the context item, which may be null.
            if (Home == null) return;

            OzFM fm = ItemManager as OzFM;
            Home.ShowProperties(fm);
        }

        
        public void ShowProperties()
        {
            if (Home == null) return;

            OzFM fm = GetSelectedFile();
            Home.ShowProperties(fm);
        }

        /// <summary>
        /// In multi-select mode the Display property is removed, so the buttons fall back to their
        /// default display; otherwise they are set to none. CSSUpdate then sends the change in both
        /// cases. The three buttons are used without null checks, so InitSelection must run first;
        /// the IsMultiSelect setter also calls this method.
        /// </summary>
        private void ToggleSelection()
        {
            if (IsMultiSelect)
            {

                _selectAll.CSS.Box.RemoveCSS(BoxPropertiesEnum.Display);
                _selectInvert.CSS.Box.RemoveCSS(BoxPropertiesEnum.Display);
                _selectNone.CSS.Box.RemoveCSS(BoxPropertiesEnum.Display);
            }
            else
            {
                _selectAll.CSS.Box.Display = BoxDisplay.None;
                _selectInvert.CSS.Box.Display = BoxDisplay.None;
                _selectNone.CSS.Box.Display = BoxDisplay.None;
            }
            _selectAll.CSSUpdate();
            _selectInvert.CSSUpdate();
            _selectNone.CSSUpdate();
        }




        /// <summary>
        /// Puts the three buttons in a horizontal action bar, wires their clicks, and then applies
        /// the current multi-select state. Init calls it after ActionsButtons.RemoveAll, so these
        /// buttons come before the context menus.
        /// </summary>
        private void InitSelection()
        {
            _selectAll = new OzGPC_FileManagerSelectAll();
            ActionsButtons.Add(_selectAll);
            _selectNone = new OzGPC_FileManagerSelectNone();
            ActionsButtons.Add(_selectNone);
            _selectInvert = new OzGPC_FileManagerSelectInvert();
            ActionsButtons.Add(_selectInvert);
            ActionsButtons.ActionList.Orientation = OzListItemType.Horizontal;
            ActionsButtons.ActionList.CSSUpdate();

            _selectAll.JS.OnClick += SelectAll_OnClick;
            _selectNone.JS.OnClick += SelectNone_OnClick;
            _selectInvert.JS.OnClick += SelectInvert_OnClick;

            ToggleSelection();
        }

        private void SelectInvert_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            SelectInvert();
        }

        /// <summary>
        /// Flips the check state of each file row. Rows that are not OzGPC_FileGridRow are skipped.
        /// </summary>
        public void SelectInvert()
        {
            List<OzGPC_GridTableRow> records = GetRecords();
            foreach(OzGPC_GridTableRow gridRow in records)
            {
                OzGPC_FileGridRow row = gridRow as OzGPC_FileGridRow;
                if (row == null) continue;
                if (row.IsChecked()) row.UnCheckRow(true);
                else row.CheckRow(true);
            }
        }
        private void SelectNone_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            SelectNone();
        }

        /// <summary>
        /// Unchecks every file row. SetContextRecord and the grid's ContextMenuSelect action also
        /// call it.
        /// </summary>
        public void SelectNone()
        {
            List<OzGPC_GridTableRow> records = GetRecords();
            foreach (OzGPC_GridTableRow gridRow in records)
            {
                OzGPC_FileGridRow row = gridRow as OzGPC_FileGridRow;
                if (row == null) continue;
                row.UnCheckRow(true);
            }
        }

        /// <summary>
        /// Hides file rows whose Extension does not match by adding FileManagerGridRecordNone, and
        /// shows the others. A null or empty filter shows every file. The match is exact,
        /// case-sensitive string equality, so a file whose Extension is "TXT" stays hidden for the
        /// filter "txt". Rows whose object is not an OzFM_File, such as directories, are never
        /// changed.
        /// </summary>
        public void ExtensionFilter(string extension)
        {
            List<OzGPC_GridTableRow> records = GetRecords();
            foreach (OzGPC_GridTableRow gridRow in records)
            {
                OzGPC_FileGridRow row = gridRow as OzGPC_FileGridRow;
                if (row == null || row.Record == null) continue;
                OzFM_File file = row.Record.Object as OzFM_File;
                if (file == null) continue;

                if (string.IsNullOrEmpty(extension) ||  file.Extension == extension)
                {
                    row.RemoveClass("FileManagerGridRecordNone");
                }
                else
                {
                    row.AddClass("FileManagerGridRecordNone");
                }
                row.RefreshClass();
            }
        }

        private void SelectAll_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            SelectAll();
        }

        /// <summary>
        /// Select all FM file rows.
        /// </summary>
        public void SelectAll()
        {
            // Checks every file row; other row types are skipped.
            List<OzGPC_GridTableRow> records = GetRecords();
            foreach (OzGPC_GridTableRow gridRow in records)
            {
                OzGPC_FileGridRow row = gridRow as OzGPC_FileGridRow;
                if (row == null) continue;
                row.CheckRow(true);
            }
        }
        private List<OzGPC_GridTableRow> GetRecords()
        {
            // Returns an empty list when there is no model or table, so the loops in the selection
            // methods need no null check.
            if (Model == null || Model.Table == null) return new List<OzGPC_GridTableRow>();
            return Model.Table.RecordsCopy;
        }
        /// <summary>
        /// Stored in Display.MultiSelect. Setting it also shows or hides the selection buttons.
        /// </summary>
        public bool IsMultiSelect
        {
            get
            {
                return Display.MultiSelect;
            }
            set
            {
                Display.MultiSelect = value;
                ToggleSelection();
            }
        }

        protected override List<OzHtmlHead> HeadElements()
        {
            List<OzHtmlHead> elements = base.HeadElements();
            elements.Add(new OzHtmlHead_CSS("FileManagerGrid.css"));
            return elements;
        }

        /// <summary>
        /// Home and _fm are assigned before Init, because InitContextMenu reads _fm and
        /// InitDragAndDrop reads Home. source must not be null, since _fm.OnUpdated is used without
        /// a check.
        /// </summary>
        public OzGPC_FileGrid(Page_FileManager_Home home, OzFM source) : base(source, null, null)
        {
            Home = home;
            _fm = source;
            Init();
            _fm.OnUpdated += FM_OnUpdated;
         }

        private void FM_OnUpdated(object sender, OzArgsItemUpdate e)
        {
            // Only Forced updates are handled. The handler unsubscribes before checking Home, so
            // it reacts once, and then asks Home to show the file manager root.
            if (e.UpdateEventType != OzUpdateEventType.Forced) return;
            _fm.OnUpdated -= FM_OnUpdated;
            if (Home == null) return;
            Home.ShowFileManagerRoot(null, true);
        }

        private void Init()
        {
            AddClass("FileManagerGrid");   
            //Style
            Display.ItemsPerPage = int.MaxValue;
            Display.ViewStyle = OzFormViewMode.None;
            FilterManager.IndexVisible = OzVisibility.Hidden;
            Display.Title.Visibility = OzVisibility.Hidden;
            Display.RemoveVisible = OzVisibility.Hidden;
            ActionsButtons.RemoveAll();
            
            //File select
            InitSelection();

            //File grid context menu
            InitContextMenu();

            // _gridTable is set only by CreateGridTable; this check skips SetOnload when that
            // method has not run.
            if (_gridTable != null)
            {
                _gridTable.SetOnload(Home);
            }

            InitDragAndDrop();
        }

        protected override OzGPC_GridTable CreateGridTable()
        {
            // Keeps a reference to the table so Init can pass Home to SetOnload.
            _gridTable = new OzGPC_FileGridTable();
            return _gridTable;
        }

        protected override OzGPC_GridTableRow CreateRow(OzGridRecord row, List<int> hiddenList, int index)
        {
            // Each row gets this grid and the current Filter.SearchText.
            return new OzGPC_FileGridRow(this, row, hiddenList, Filter.SearchText, index);
        }

        protected override void FormatSelectedRow(OzGPC_GridTableRow row)
        {
        
        }

        protected override void UnformatSelectedRow()
        {
            
        }

        /// <summary>
        /// Refresh FM file grid.
        /// </summary>
        public void RefreshFileGrid()
        {
            RefreshTable();
        }

        protected override OzGPC CreateRefreshIcon()
        {
            // Replaces the refresh icon with a plain container carrying the FileGridRefreshIcon
            // class.
            OzGPC iconDiv = new OzGPC_Container();
            iconDiv.AddClass("FileGridRefreshIcon");
            return iconDiv;
        }
    }
}
