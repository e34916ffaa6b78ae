/*
 * Turns the file manager home page into an open/save dialog with two footer rows: a file-name box
 * with a submit button, and a file-type combo box with a cancel button. Picking a grid row, typing
 * in the box and choosing a file type all keep _selectedItem and the box text consistent. Submit
 * arrives either as a button click or as the "OnFileSubmit" client action from the box's key-up
 * script. SubmitOpenSave picks the open or save path by Type. Either path navigates into a
 * selected folder or raises OnFileOpenRequested or OnFileSaveRequested with a full path. All
 * shared state is read under the base SYNC lock. The extension manager subscription made in the
 * constructor is removed in Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Ozeki.Meta;
using Ozeki.Base;
using Ozeki.UI;
using Ozeki.GraphicalPageContent;
using Ozeki.Html5;
using Ozeki.UI.SiteMap;

using Ozeki.Ext.FileManager;

namespace Ozeki
{
    /// <summary>
    /// OzGPC_FileManager_OpenSave
    /// </summary>
    public class OzGPC_FileManager_OpenSave : Page_FileManager_Home
    {
        /// <summary>
        /// Type dialog window
        /// </summary>
        public OzOpenSaveDialogType Type;

        /// <summary>
        /// IsNavigation
        /// </summary>
        public bool IsNavigation = false;

        /// <summary>
        /// Submit
        /// </summary>
        public OzGPC_Button Submit;

        /// <summary>
        /// Cancel
        /// </summary>
        public OzGPC_Button Cancel;

        /// <summary>
        /// Choosed item
        /// </summary>
        private OzFM _selectedItem = null;

        /// <summary>
        /// Textbox of filename
        /// </summary>
        private OzGPC_TextBox _fileTb = null;

        /// <summary>
        /// Label of file type 
        /// </summary>
        private OzGPC_Label _fileExtLbl = null;

        /// <summary>
        /// Filegrid
        /// </summary>
        private OzGPC_FileGrid _fileGrid = null;

        /// <summary>
        /// Dropdown menu of file types
        /// </summary>
        private OzGPC_ComboBox_FileExtension _fileExtensionCb = null;

        /// <summary>
        /// LabelText of Open file dialog type
        /// </summary>
        private const string _fileExtOpen = "Files of type:";

        /// <summary>
        /// LabelText of Save file dialog type
        /// </summary>
        private const string _fileExtSave = "Save as type:";

        /// <summary>
        /// Dispose method
        /// </summary>
        public override void Dispose()
        {
            // The check is done once without the lock for speed and again inside it, so two
            // concurrent disposals do not both release the controls.
            if (IsDisposed)
                return;

            lock (SYNC)
            {
                if (IsDisposed)
                    return;

                // The extension manager is a shared singleton, so it would keep a reference to
                // this page through the handler if it were not detached.
                OzFileExtension_Manager.Instance.OnItemCountChanged -= FileExtension_OnItemCountChanged;

                // Handlers are detached before each control is disposed, so a late key-up or click
                // cannot reach a disposed dialog. Each field is then set to null, and the null
                // checks in other methods make them do nothing.
                if (_fileTb != null)
                {
                    if (_fileTb.JS != null)
                        _fileTb.JS.OnKeyUp -= FileTb_OnKeyUp;

                    _fileTb.Dispose();
                    _fileTb = null;
                }

                if (Submit != null)
                {
                    if (Submit.JS != null)
                        Submit.JS.OnClick -= Submit_OnClick;

                    Submit.Dispose();
                    Submit = null;
                }

                if (Cancel != null)
                {
                    Cancel.Dispose();
                    Cancel = null;
                }

                if (_fileExtLbl != null)
                {
                    _fileExtLbl.Dispose();
                    _fileExtLbl = null;
                }

                if (_fileExtensionCb != null)
                {
                    _fileExtensionCb.OnInputValueChanged -= FileExtensionCb_OnInputValueChanged;
                    _fileExtensionCb.Dispose();
                    _fileExtensionCb = null;
                }

                // The base class is disposed last, while SYNC is still held, after this class has
                // released its own controls.
                base.Dispose();
            }
        }

        /// <summary>
        /// OnFileOpenRequested
        /// </summary>
        public event EventHandler<OzOpenSaveEventArgs> OnFileOpenRequested;

        /// <summary>
        /// CallOnFileOpenRequested
        /// </summary>
        /// <param name="filePath">file path</param>
        /// <param name="r">information about request</param>
        public void CallOnFileOpenRequested(string filePath, OzHttpRequestParams r)
        {
           // The path is passed as given. Checking that the file exists is left to whoever handles
           // OnFileOpenRequested.
           OnFileOpenRequested.Raise(this, new OzOpenSaveEventArgs(filePath, r));
        }

        /// <summary>
        /// OnFileSaveRequested
        /// </summary>
        public event EventHandler<OzOpenSaveEventArgs> OnFileSaveRequested;

        /// <summary>
        /// CallOnFileSaveRequested
        /// </summary>
        /// <param name="filePath">file path</param>
        /// <param name="r">information about request</param>
        public void CallOnFileSaveRequested(string filePath, OzHttpRequestParams r)
        {
            // The target may not exist yet, so a handler must create or overwrite the file itself.
            OnFileSaveRequested.Raise(this, new OzOpenSaveEventArgs(filePath, r));
        }

        /// <summary>
        /// now enabled only for open file on client side
        /// </summary>
        /// <param name="r">information about request</param>
        private void CaseOfOpen(OzHttpRequestParams r)
        {
            lock (SYNC)
            {
                // A selection from the grid takes priority over typed text.
                if (_selectedItem != null)
                {
                    if (_selectedItem.Type == OzFM_ItemType.Directory)
                    {
                        // Opening a folder navigates into it and clears the selection, so the next
                        // submit uses the typed name or a new pick.
                        ShowFolder(_selectedItem, r);
                        _selectedItem = null;
                    }
                    else if (_selectedItem is OzFM_File)
                    {
                        // A selected file is opened by its absolute path, whatever folder is
                        // listed. A selected item that is neither a folder nor an OzFM_File does
                        // nothing.
                        CallOnFileOpenRequested(_selectedItem.AbsolutePath, r);
                    }
                }
                else if (!String.IsNullOrWhiteSpace(_fileTb.Value))
                {
                   string fileName = _fileTb.Value;

                   // In a normal folder, for example ListPath "C:\docs" with the name "a.txt", the
                   // path is "C:\docs\a.txt".
                   string path = Path.Combine(ListPath, fileName);

                   // In recents mode ListPath holds a marker string, not a folder, so the combined
                   // path is only a fallback and the real path comes from the user's recents list.
                   if (ListPath == "FILEMANAGER_RECENTS") // recents mode
                   {
                      // get the absolute path of the selected file
                      var recents = OzAppFileManager.Instance.FindOrCreateRecents(r.Session.UserID);

                      // Recents are null when the app is not started. The open request then goes
                      // out with the marker-based path.
                      if (recents == null)
                      {
                         CallOnFileOpenRequested(path, r);
                         return;
                      }

                      // Only the first recent whose Name matches exactly is used. If there is no
                      // match, the marker-based path is kept.
                      var file = recents.FirstOrDefault(x => x.Name == fileName);

                      if (file != null)
                      {
                         path = file.AbsolutePath;
                      }
                   }

                   CallOnFileOpenRequested(path, r);
                }
            }
        }

        /// <summary>
        /// save file on client side
        /// </summary>
        /// <param name="r">information about request</param>
        private void CaseOfSave(OzHttpRequestParams r)
        {
            lock (SYNC)
            {
                // Only a selected folder is handled here. A selected file has already copied its
                // name into the text box, so it is saved through the typed-name branch.
                if (_selectedItem != null &&_selectedItem.Type == OzFM_ItemType.Directory)
                {
                    ShowFolder(_selectedItem, r);
                    _selectedItem = null;
                }
                else if (!string.IsNullOrWhiteSpace(_fileTb.Value))
                {
                    // A save needs the listed path to be a real, existing folder, so recents mode
                    // and removed folders quietly do nothing.
                    if (String.IsNullOrEmpty(ListPath) || !Directory.Exists(ListPath))
                    {
                        return;
                    }

                    string s = _fileTb.Value;
                    // A name without an extension gets the extension chosen in the combo box, with
                    // trailing dots trimmed first. For example, "report." with key ".txt" becomes
                    // "report.txt". The key is compared with Path.GetExtension results elsewhere,
                    // so it is treated as a dotted extension.
                    if (string.IsNullOrEmpty(Path.GetExtension(s)))
                    {
                        s = s.TrimEnd('.') + _fileExtensionCb.Value.Key;
                    }
                    string s2f = Path.Combine(ListPath, s);
                    CallOnFileSaveRequested(s2f, r);
                }
            }
        }

        /// <summary>
        /// Override HeadElements
        /// </summary>
        protected override List<OzHtmlHead> HeadElements()
        {
            // The dialog's own stylesheet and script are added after the base page's head
            // elements.
            var headElements = base.HeadElements();
            headElements.Add(new OzHtmlHead_CSS("FileManagerOpenSave.css"));
            headElements.Add(new OzHtmlHead_Script("FileManagerOpenSave.js"));
            return headElements;
        }

        #region Constructors: default + (custom parameters) with initialization

        /// <summary>
        /// default constructor
        /// </summary>
        public OzGPC_FileManager_OpenSave()
            : this(OzOpenSaveDialogType.Open)
        {
        }

        /// <summary>
        /// constructor with initial parameters
        /// </summary>
        /// <param name="type">Dialog type</param>
        /// <param name="fileName">initital value of filename</param>
        /// <param name="folderPath">initial path of folder</param>
        public OzGPC_FileManager_OpenSave(OzOpenSaveDialogType type, string fileName = "", string folderPath = "") : base(folderPath)
        {
            // Type must be set before the footers are built, because the submit label and the
            // default file name both depend on it.
            Type = type;
            InitFirstFooter(fileName);
            InitSecondFooter();
            // This subscription keeps the file-type list in step with the extension manager until
            // Dispose removes it.
            OzFileExtension_Manager.Instance.OnItemCountChanged += FileExtension_OnItemCountChanged;
        }

        /// <summary>
        /// first footer panel
        /// </summary>
        private void InitFirstFooter(string fileName)
        {
            // The first footer row holds the file-name label, the text box and the submit button.
            var footerList = new OzGPC_List
            {
                Orientation = OzListItemType.Horizontal,
                ItemDistance = "10px"
            };

            footerList.AddClass("FileOpenSaveFooter");

            var flbl = new OzGPC_Container( new OzGPC_Label("File name:"));
            flbl.CSS.Box.Width = "95px";
            flbl.CSSUpdate();

            _fileTb = new OzGPC_TextBox();

            // Only save dialogs pre-fill the name, using the given name or a timestamped default.
            // Open dialogs start empty.
            if (Type == OzOpenSaveDialogType.Save)
            {
                string fNameOrDefault = string.IsNullOrEmpty(fileName) ? GetDefaultFileName() : fileName;

                _fileTb.Value = fNameOrDefault;
            }

            _fileTb.AutoFocus = true;
            _fileTb.JS.Script.InitScript(OzScriptType.OnKeyUp);
            // The custom script receives this page's ID. SendDefault also sends the key-up to the
            // server, where FileTb_OnKeyUp clears the grid selection.
            _fileTb.JS.Script.OnKeyUp.Function.Custom = "CheckOnTextBoxSubmit(event, '" + this.ID + "');";
            _fileTb.JS.Script.OnKeyUp.Function.SendDefault = true;

            _fileTb.JS.OnKeyUp += FileTb_OnKeyUp;

            // The button's label is the display name of the dialog type, so it follows Open or
            // Save.
            Submit = new OzGPC_Button(OzA_NiceTypeName.Get(Type));
            Submit.Class = "FileManagerButton";
            Submit.JS.OnClick += Submit_OnClick;

            // Cancel is created here but placed in the second footer row. This class gives it no
            // click handler.
            Cancel = new OzGPC_Button("Cancel");
            Cancel.Class = "FileManagerButton";

            footerList.AddItems(flbl, _fileTb, Submit);

            Add(footerList);
        }

        /// <summary>
        /// second footer panel with file types
        /// </summary>
        private void InitSecondFooter()
        {
            var footerList = new OzGPC_List()
            {
                Orientation = OzListItemType.Horizontal,
                ItemDistance = "10px"
            };

            footerList.AddClass("FileOpenSaveFooter");

            // The label always starts with the open-mode text. SetFileExtLabel switches it to the
            // save text when needed.
            _fileExtLbl = new OzGPC_Label(_fileExtOpen);

            var flbl2 = new OzGPC_Container(_fileExtLbl);
            flbl2.CSS.Box.Width = "95px";
            flbl2.CSSUpdate();

            // Each option pairs an extension's Name as key with its Description as value, in the
            // order the manager's query returns them.
            var items = OzFileExtension_Manager.Instance.Select().Query()
                            .Select(x => new KeyValuePair<string, string>(x.Name, x.Description))
                            .ToList();

            _fileExtensionCb = new OzGPC_ComboBox_FileExtension("fileExtension", items);

            _fileExtensionCb.OnInputValueChanged += FileExtensionCb_OnInputValueChanged;

            var select2 = new OzGPC_Container(_fileExtensionCb);
            select2.AddClass("select-fileextension");

            footerList.AddItems(flbl2, select2, Cancel);

            Add(footerList);
        }  
        
        /// <summary>
        /// Changed selected filetype of dialog
        /// </summary>
        /// <param name="e">options of item</param>
        private void FileExtensionCb_OnInputValueChanged(object sender, OzAjaxUpdateArgs_WithItemT<KeyValuePair<string, string>> e)
        {
            // An empty key, such as an "all types" choice, leaves the name and the grid untouched.
            if (!string.IsNullOrEmpty(e.Item.Key) && _fileTb != null)
            {
                string fext = _fileTb.Value;
                // The typed name's extension is swapped only when it differs from the chosen one.
                // For example, "notes.txt" with ".csv" becomes "notes.csv".
                // Path.GetFileNameWithoutExtension also drops any folder part that was typed.
                if (Path.GetExtension(fext) != e.Item.Key)
                {
                    string fext2 = Path.GetFileNameWithoutExtension(fext) + e.Item.Key;
                    _fileTb.Value = fext2;
                    _fileTb.Refresh();
                    // The selection is cleared and the grid is filtered, so a file of the old type
                    // cannot stay selected under the new filter.
                    _selectedItem = null;
                    if (_fileGrid != null)
                    {
                        _fileGrid.SelectNone();
                        _fileGrid.ExtensionFilter(e.Item.Key);
                    }
                }
            }
        }

        /// <summary>
        /// Called when the number of file extensions changed
        /// </summary>
        /// <param name="sender">sender of event</param>
        /// <param name="e">empty arguments</param>
        private void FileExtension_OnItemCountChanged(object sender, EventArgs e)
        {
            // After Dispose the combo box is null, so a late event from the shared manager is
            // ignored.
            if (_fileExtensionCb == null)
                return;

            var items = OzFileExtension_Manager.Instance.Select().Query()
                    .Select(x => new KeyValuePair<string, string>(x.Name, x.Description))
                    .ToList();

            // The options are rebuilt from a new query rather than patched, so additions and
            // removals are both picked up.
            _fileExtensionCb.Clear();
            _fileExtensionCb.AddOptions(items);
            _fileExtensionCb.Refresh();
        }


        #endregion

        #region fn-ality support files (rename, new dir, etc.)


        /// <summary>
        /// support renaming
        /// </summary>
        /// <param name="filename">new filename of dialog</param>
        public void SetFileName(string filename)
        {
            // After Dispose this does nothing.
            if (_fileTb == null)
            {
                return;
            }

            _fileTb.Value = filename;
            _fileTb.Refresh();
        }

        /// <summary>
        /// Filetype changed
        /// </summary>
        public void SetFileExtLabel()
        {
            if (_fileExtLbl == null)
            {
                return;
            }

            // Only Open and Save have label texts. Any other type keeps the current text, but the
            // label is still refreshed.
            switch (Type)
            {
               case OzOpenSaveDialogType.Open:
                  _fileExtLbl.Text = _fileExtOpen;
                  break;
               case OzOpenSaveDialogType.Save:
                  _fileExtLbl.Text = _fileExtSave;
                  break;
               default:
                  break;
            }
            _fileExtLbl.Refresh();
        }

        /// <summary>
        /// Set option of combobox
        /// </summary>
        public void SetOption()
        {
            if (_fileExtensionCb == null || _fileTb == null)
            {
                return;
            }

            // The combo box is synced to the extension typed in the name box, and nothing is
            // selected when the name has no extension.
            string input = _fileTb.Value;
            string fileExt = Path.GetExtension(input);

            if (String.IsNullOrEmpty(fileExt))
            {
                _fileExtensionCb.SetOption(null);
                return;
            }

            // The match is an exact, case-sensitive string comparison, so ".TXT" does not match
            // ".txt" and clears the selection.
            var option = _fileExtensionCb.Options.Find(x => x.Value == fileExt);
            if (option == null)
            {
                _fileExtensionCb.SetOption(null);
                return;
            }

            _fileExtensionCb.SetOption(option.Object);

        }
        #endregion

        #region OzGPC_FileManager_OpenSave private methods

        private static string GetDefaultFileName()
        {
            // The timestamp keeps default names unique between saves made at different times.
            var s = OzDateTime.NowStringAsFileName;
            return "My_Project_" + s;
        }

        /// <summary>
        /// Clears the selection when the filename is typed
        /// </summary>
        private void FileTb_OnKeyUp(object sender, OzAjaxUpdateArgs e)
        {
            // Typing a name overrides any grid pick, so CaseOfOpen and CaseOfSave use the typed
            // text instead.
            _selectedItem = null;
            if (_fileGrid == null)
            {
                return;
            }

            _fileGrid.SelectNone();
        }


        /// <summary>
        /// Crate the Filebrowser tree structure
        /// </summary>
        /// <returns>gpc for browser</returns>
        protected override OzGPC CreateFileBrowser()
        {
             // The browser tree is rooted at the app's shared device tree, not at a copy owned by
             // this dialog.
             return new OzGPC_FileBrowser_OpenSave(this, OzAppFileManager.Instance.FileManagerRoot);
        }
        
        /// <summary>
        /// Crate the Filegrid for current dir
        /// </summary>
        /// <param name="folder">current dir</param>
        /// <returns>Filegrid for table</returns>
        protected override OzGPC CreateFileGrid(OzFM folder)
        {
            // The grid is kept in _fileGrid so selection, filtering and SelectNone calls can reach
            // it from other handlers.
            _fileGrid = new OzGPC_FileGrid_OpenSave(this, folder);
            _fileGrid.OnItemSelected += _fileGrid_OnItemSelected;
            return _fileGrid;
        }

        protected override void DisposeFileGrid(OzGPC_FileGrid fileGrid)
        {
            if (fileGrid == null)
                return;

            // The selection handler is detached before the base class disposes the grid.
            fileGrid.OnItemSelected -= _fileGrid_OnItemSelected;
            base.DisposeFileGrid(fileGrid);
        }

        /// <summary>
        /// OnItemSelected
        /// </summary>
        /// <param name="sender">item grid</param>
        /// <param name="e">event arguments</param>
        private void _fileGrid_OnItemSelected(object sender, OzAjaxUpdateArgs_ItemSelected e)
        {
            _selectedItem = (OzFM)e.SelectedItem;
            // A selection event with no selected rows is a deselect, so the stored item is
            // cleared.
            if (_fileGrid.SelectedRows.Count == 0)
            {
                _selectedItem = null;
            }

            if (_fileTb == null || _selectedItem == null)
            {
                return;
            }

            // Only files copy their name into the text box. Picking a folder keeps the typed name,
            // and submit then navigates into that folder.
            if (_selectedItem is OzFM_File)
            {
                _fileTb.Value = _selectedItem.Name;
                _fileTb.Refresh();
            }
        }

        /// <summary>
        /// Click to ok button
        /// </summary>
        /// <param name="e">event args</param>
        private void Submit_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            // A click and the key-up client action both go through SubmitOpenSave, so they behave
            // the same way.
            SubmitOpenSave(e.Request);
        }

        /// <summary>
        /// Submit button handler (for open and save)
        /// </summary>
        /// <param name="r">information about request</param>
        private void SubmitOpenSave(OzHttpRequestParams r)
        {
            // Any other dialog type has no case here, so submitting it does nothing.
            switch (Type)
            {
                case OzOpenSaveDialogType.Open:
                    CaseOfOpen(r);
                    break;
                case OzOpenSaveDialogType.Save:
                    CaseOfSave(r);
                    break;
            }
        }

        #endregion

        #region Client action handlers

        /// <summary>
        /// OnClientActionReceived
        /// </summary>
        /// <param name="request">client request</param>
        public override void OnClientActionReceived(OzHttpRequestParams request)
        {
            string ca;
            // Only the "OnFileSubmit" action is handled here. Every other client action, and a
            // request with no "ca" value, goes to the base page.
            if (request.RequestParamList.TryGetValue("ca", out ca) && ca == "OnFileSubmit")
            {
                SubmitOpenSave(request);
            }
            else
            {
                base.OnClientActionReceived(request);
            }

        }  
        #endregion
    }
}
