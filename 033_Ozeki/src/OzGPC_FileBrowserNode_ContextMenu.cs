/*
 * Adds Paste and New folder entries to the file row context menu, plus a dialog for naming a new
 * folder. The base constructor runs first, and InitNewFolderDialog runs after it. Paste forwards
 * straight to Handler.PasteToFolder. New folder only opens the dialog; its OK button passes the
 * typed name to Handler.CreateNewDirectory and resets the box. Dispose unhooks each handler before
 * disposing its control.
 */
namespace Ozeki
{
    public class OzGPC_FileBrowserNode_ContextMenu : OzGPC_FileRow_ContextMenu
    {
        private OzGPC_ContextMenuItem _itemNewFolder;
        private OzGPC_ContextMenuItem _itemPaste;

        private OzGPC_DialogWindow _newFolderDialog;
        private OzGPC_TextBox _newFolderText;

        public OzGPC_FileBrowserNode_ContextMenu(IOzFileContextMenuHandler handler, OzGPC source, string className)
            : base(handler, source, className)
        {
            InitNewFolderDialog();
        }

        /// <summary>
        /// Base items come first; both new items carry the base class's hide classes for files and
        /// recent files, so they are tagged to be hidden in those contexts.
        /// </summary>
        protected override void InitMenuItems()
        {
            base.InitMenuItems();

            _itemPaste = AddMenuItem("Paste", "file_paste_icon.svg");
            _itemPaste.AddClass(HideIfFileClass);
            _itemPaste.AddClass(HideIfRecentFileClass);
            _itemPaste.JS.OnClick += Paste_OnClick;

            _itemNewFolder = AddMenuItem("New folder", "folder_icon_closed.svg");
            _itemNewFolder.AddClass(HideIfFileClass);
            _itemNewFolder.AddClass(HideIfRecentFileClass);
            _itemNewFolder.JS.OnClick += NewFolder_OnClick;
        }

        private void Paste_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            if (Handler == null)
                return;

            Handler.PasteToFolder();
        }

        /// <summary>
        /// Only shows the dialog; the folder is created later, in NewFolderOk_OnClick.
        /// </summary>
        private void NewFolder_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            if (_newFolderDialog == null)
                return;

            _newFolderDialog.Show();
        }

        /// <summary>
        /// Lays out a label and an auto-focused text box with the default name "New folder" in one
        /// vertically centred row, and wraps it in a dialog that reuses the rename dialog's class.
        /// </summary>
        private void InitNewFolderDialog()
        {
            // text box
            OzGPC_List newFolderList = new OzGPC_List()
            {
                Orientation = OzListItemType.Horizontal,
                ItemDistance = "10px",
            };
            newFolderList.CSS.Box.AlignItems = BoxAlignItems.Center;

            newFolderList.CSSUpdate();

            OzGPC_Label newFolderText = new OzGPC_Label("New folder:")
            {
                FontSize = 16,
            };

            _newFolderText = new OzGPC_TextBox()
            {
                Value = "New folder",
                AutoFocus = true,
            };

            // Add items
            newFolderList.AddItems(newFolderText, _newFolderText);

            _newFolderDialog = new OzGPC_DialogWindow();
            _newFolderDialog.AddClass("FileRenameDialog");


            _newFolderDialog.Content = newFolderList;
            _newFolderDialog.Title = new OzGPC_Label("New folder");

            // The Cancel button gets only a 5px left margin; no server handler is attached to it
            // here.
            var cancelBtn = _newFolderDialog.AddButton(new OzGPC_Button("Cancel"));
            cancelBtn.CSS.Box.MarginLeft = "5px";
            cancelBtn.CSSUpdate();

            _newFolderDialog.OkBtn.JS.OnClick += NewFolderOk_OnClick;

            // The load script is built from the IDs of the text box and the OK button, so it can
            // only be set once the dialog, and with it OkBtn, exists.
            _newFolderText.OnLoad = "InitFileRenameBox('" + _newFolderText.ID + "', '" + _newFolderDialog.OkBtn.ID + "');";

            // add
            Add(_newFolderDialog);
        }

        /// <summary>
        /// The text is passed on unchecked, so an empty or unchanged name reaches Handler as typed;
        /// afterwards the box is reset and refreshed so the next opening shows "New folder" again.
        /// </summary>
        private void NewFolderOk_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            if (Handler == null || _newFolderText == null)
                return;

            Handler.CreateNewDirectory(_newFolderText.Value);
            _newFolderText.Value = "New folder";
            _newFolderText.Refresh();
        }


        #region Dispose

        /// <summary>
        /// The text box is disposed before the dialog that contains it, after the OK handler is
        /// unhooked, and base.Dispose runs last inside the lock.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed) return;
            lock (SYNC)
            {
                if (IsDisposed) return;


                if (_itemPaste != null)
                {
                    if (_itemPaste.JS != null)
                        _itemPaste.JS.OnClick -= Paste_OnClick;
                    _itemPaste.Dispose();
                    _itemPaste = null;
                }

                if (_itemNewFolder != null)
                {
                    if (_itemNewFolder.JS != null)
                        _itemNewFolder.JS.OnClick -= NewFolder_OnClick;
                    _itemNewFolder.Dispose();
                    _itemNewFolder = null;
                }

                if (_newFolderText != null)
                {
                    _newFolderText.Dispose();
                    _newFolderText = null;
                }

                if (_newFolderDialog != null)
                {
                    if (_newFolderDialog.OkBtn != null && _newFolderDialog.OkBtn.JS != null)
                        _newFolderDialog.OkBtn.JS.OnClick -= NewFolderOk_OnClick;
                    _newFolderDialog.Dispose();
                    _newFolderDialog = null;
                }
                base.Dispose();
            }
        }
        #endregion
    }
}
