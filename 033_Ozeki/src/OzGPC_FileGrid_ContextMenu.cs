/*
 * Context menu for the empty area of the file grid. It offers Refresh, Paste, New folder,
 * Properties and, outside open/save dialogs, Upload. Each server-side click handler forwards to
 * the owning grid. New folder opens a child dialog, and its OK button sends the typed name to the
 * grid. Dispose unhooks every handler it attached before disposing the items.
 */
using System.Collections.Generic;

namespace Ozeki{

    public class OzGPC_FileGrid_ContextMenu : OzGPC_FileManagerContextMenu{

        /// <summary>
        /// Receives every menu action. Each handler returns early when this is null.
        /// </summary>
        private OzGPC_FileGrid _grid;

        private OzGPC_ContextMenuItem _itemNewFolder;
        private OzGPC_ContextMenuItem _itemPaste;
        private OzGPC_ContextMenuItem _itemRefresh;
        private OzGPC_ContextMenuItem _itemUpload;
        private OzGPC_ContextMenuItem _itemProperties;
        private OzGPC_DialogWindow _newFolderDialog;
        private OzGPC_TextBox _newFolderText;

        protected override List<OzHtmlHead> HeadElements() {
            var docItem = base.HeadElements();
            docItem.Add(new OzHtmlHead_Script("FileManagerContextMenu.js"));
            return docItem;
        }

        /// <summary>
        /// The grid must be assigned before InitMenuItems, because that method reads _grid.Home. A
        /// null grid would throw there.
        /// </summary>
        public OzGPC_FileGrid_ContextMenu(OzGPC_FileGrid grid, OzGPC source) : base(source, "OzFileGridContextMenu") {
            _grid = grid;
            InitMenuItems();
        }

        private void InitMenuItems() {
            InitNewFolderDialog();

            _itemRefresh = AddMenuItem("Refresh", string.Empty);
            _itemRefresh.JS.OnClick += Refresh_OnClick;

            _itemPaste = AddMenuItem("Paste", "file_paste_icon.svg");
            _itemPaste.JS.OnClick += Paste_OnClick;

            _itemNewFolder = AddMenuItem("New folder", "folder_icon_closed.svg");
            _itemNewFolder.JS.OnClick += NewFolder_OnClick;

            // The type check on the grid's home means Upload is left out when the grid sits inside
            // an open/save dialog. In that case _itemUpload stays null.
            if (!(_grid.Home is OzGPC_FileManager_OpenSave)) {
                _itemUpload = AddMenuItem("Upload", "file_upload_icon.svg");
                // Upload has no server handler. Clicking it runs the client function
                // FileManagerUploadClick with the uploader ID 'FileManagerUploader', and
                // SendDefault is set as well.
                _itemUpload.JS.Script.OnClick.Function.Custom = "FileManagerUploadClick('FileManagerUploader');";
                _itemUpload.JS.Script.OnClick.Function.SendDefault = true;
            }

            _itemProperties = AddMenuItem("Properties", string.Empty);
            _itemProperties.JS.OnClick += Properties_OnClick;
        }

        /// <summary>
        /// Builds a horizontal label-and-textbox row inside a dialog. The dialog reuses the
        /// FileRenameDialog class and the InitFileRenameBox client script from the rename dialog of
        /// the row menu.
        /// </summary>
        private void InitNewFolderDialog() {
            var newFolderContent = new OzGPC_List {
                Orientation = OzListItemType.Horizontal,
                ItemDistance = "10px",
            };
            newFolderContent.CSS.Box.AlignItems = BoxAlignItems.Center;
            newFolderContent.CSSUpdate();
            var newFolderLabel = new OzGPC_Label("New folder:", "16px");
            _newFolderText = new OzGPC_TextBox();
            // This default is restored after every OK, so each opening starts from "New folder".
            _newFolderText.Value = "New folder";
            _newFolderText.AutoFocus = true;
            newFolderContent.AddItems(newFolderLabel, _newFolderText);

            _newFolderDialog = new OzGPC_DialogWindow();
            _newFolderDialog.AddClass("FileRenameDialog");
            _newFolderDialog.Content = newFolderContent;
            _newFolderDialog.Title = new OzGPC_Label("New folder");
            // Cancel gets only a left margin here. No server handler is attached to it.
            var newFolderCancel = _newFolderDialog.AddButton(new OzGPC_Button("Cancel"));
            newFolderCancel.CSS.Box.MarginLeft = "5px";
            newFolderCancel.CSSUpdate();
            _newFolderDialog.OkBtn.JS.OnClick += NewFolderOk_OnClick;
            // The onload script receives the textbox and OK button IDs, which links the two on the
            // client side.
            _newFolderText.OnLoad = "InitFileRenameBox('" + _newFolderText.ID + "', '" + _newFolderDialog.OkBtn.ID + "');";
            Add(_newFolderDialog);
        }

        private void Refresh_OnClick(object sender, OzAjaxUpdateArgs e) {
            if (_grid == null) { return; }
            _grid.RefreshFileGrid();
        }

        /// <summary>
        /// The textbox value goes to the grid exactly as typed, with no check here for empty or
        /// duplicate names. The textbox is then reset and refreshed, so a stale name does not show
        /// the next time.
        /// </summary>
        private void NewFolderOk_OnClick(object sender, OzAjaxUpdateArgs e) {
            if (_grid == null || _newFolderText == null) { return; }
            _grid.CreateNewDirectory(_newFolderText.Value);
            _newFolderText.Value = "New folder";
            _newFolderText.Refresh();
        }

        private void NewFolder_OnClick(object sender, OzAjaxUpdateArgs e) {
            if (_newFolderDialog == null) { return; }
            // Only shows the dialog. The folder is created later, in NewFolderOk_OnClick.
            _newFolderDialog.Show(null);
        }

        private void Paste_OnClick(object sender, OzAjaxUpdateArgs e) {
            if (_grid == null) { return; }
            _grid.PasteFilesFromClipboard();
        }

        private void Properties_OnClick(object sender, OzAjaxUpdateArgs e) {
            if (_grid == null) { return; }
            _grid.ShowGridDirProperties();
        }

        /// <summary>
        /// Double-checked disposal: the first test skips the lock when already disposed, and the
        /// second catches a dispose that finished while this call waited. For each item the handler
        /// is unhooked, the item disposed and the field nulled. base.Dispose runs last, still
        /// inside the lock.
        /// </summary>
        public override void Dispose() {
            if (IsDisposed) { return; }
            lock (SYNC) {
                if (IsDisposed) { return; }

                if (_itemNewFolder != null) {
                    if (_itemNewFolder.JS != null) {
                        _itemNewFolder.JS.OnClick -= NewFolder_OnClick;
                    }
                    _itemNewFolder.Dispose();
                    _itemNewFolder = null;
                }
                if (_itemPaste != null) {
                    if (_itemPaste.JS != null) {
                        _itemPaste.JS.OnClick -= Paste_OnClick;
                    }
                    _itemPaste.Dispose();
                    _itemPaste = null;
                }
                if (_itemRefresh != null) {
                    if (_itemRefresh.JS != null) {
                        _itemRefresh.JS.OnClick -= Refresh_OnClick;
                    }
                    _itemRefresh.Dispose();
                    _itemRefresh = null;
                }
                if (_itemProperties != null) {
                    if (_itemProperties.JS != null) {
                        _itemProperties.JS.OnClick -= Properties_OnClick;
                    }
                    _itemProperties.Dispose();
                    _itemProperties = null;
                }
                // The textbox is disposed on its own, before the dialog that contains it.
                if (_newFolderText != null) {
                    _newFolderText.Dispose();
                    _newFolderText = null;
                }
                if (_newFolderDialog != null) {
                    if (_newFolderDialog.OkBtn != null && _newFolderDialog.OkBtn.JS != null) {
                        _newFolderDialog.OkBtn.JS.OnClick -= NewFolderOk_OnClick;
                    }
                    _newFolderDialog.Dispose();
                    _newFolderDialog = null;
                }
                base.Dispose();
            }
        }
    }
}
