/*
 * Hosts one Notepad window: a full-size editor, a shared open/save dialog, a container holding one
 * message box at a time, and a status bar. Menu clicks arrive as dialog client actions and pass
 * through ShowDialog into open, save, save-as or new-file handling. Dialog and message-box events
 * then write the file with ZenbeNex and navigate either to the file's URL or back home. Three
 * flags carry state across requests: whether the window started without a file, whether the first
 * render has happened, and whether the client has reported edits.
 */
namespace Ozeki
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// Represents a page notepad home.
    /// </summary>
    public class Page_Notepad_Home : OzGPC_List
    {
        #region Fields (8)

        /// <summary>
        /// True when the page was built without a path, or after the new-file prompt was shown. A
        /// save then empties the editor, and opening another file closes this instance if nothing
        /// was edited.
        /// </summary>
        private bool _isNewFile;
        /// <summary>
        /// False until the first IndexB, so that render reuses the content the constructor read and
        /// only later renders reload the file.
        /// </summary>
        private bool _isOpen;
        /// <summary>
        /// Set whenever the client sends NotepadInput; cleared on save or when the new-file prompt
        /// is shown.
        /// </summary>
        private bool _isModify;

        private OzGPC_NotepadEditor _editor;
        private OzGPC_Notepad_MessageBox _messageBox;
        private OzGPC_OpenSaveDialog _openSaveDialog;
        private OzGPC_Container _openSaveContainer;
        private OzGPC_Container _messageBoxContainer;

        #endregion Fields

        /// <summary>
        /// Get the HTML head elements. 
        /// It is used at every page GPC. 
        /// Notes: The head elements are download from the servers at the beginning of the establish of the web connection 
        /// before sending any markupstring (<c>Index()</c> function).
        /// </summary>
        /// <returns>The list of the HTML head elements.</returns>
        protected override List<OzHtmlHead> HeadElements()
        {
            List<OzHtmlHead> list = base.HeadElements();
            list.Add(new OzHtmlHead_Script("NotepadHomeScript.js"));
            return list;
        }
        #region Methods (16)

        // Public Methods (2)

        public override void OnClientActionReceived(OzHttpRequestParams request)
        {
            string dialogType;
            // A dialog request is handled on its own and stops here. Otherwise only the presence
            // of NotepadInput matters, and it marks the text as changed.
            if (request.RequestParamList.TryGetValue("dialog", out dialogType))
            {
                ShowDialog(dialogType, request);
                return;
            }

            string contentOfTheEditor;
            if (request.RequestParamList.TryGetValue("NotepadInput", out contentOfTheEditor))
            {
                _isModify = true;
            }
        }

        // Private Methods (13)

        private void ShowDialog(string dialogType, OzHttpRequestParams request, bool isNavigation = true)
        {
            // Null when there is no File parameter; Path.GetFileName then also returns null, so
            // the save-as dialog gets a null proposed name.
            string openedFilePath = GetFilePath(request);
            string openedFileName = Path.GetFileName(openedFilePath);
            switch (dialogType)
            {
                case OzGPC_AppMenuNotepad.OpenDialog:
                    ShowOpen(request);
                    break;
                // Save writes straight to the open file when there is one, and falls back to the
                // save-as dialog for a new, unsaved text.
                case OzGPC_AppMenuNotepad.SaveDialog:

                    string content = _editor.Value;
                    if (!string.IsNullOrEmpty(openedFilePath))
                    {
                        SaveStageToFile(openedFilePath, content, request);
                    }
                    else
                    {
                        ShowSave(openedFileName, content, request, isNavigation);
                    }
                    break;
                case OzGPC_AppMenuNotepad.SaveAsDialog:

                    content = _editor.Value;
                    ShowSave(openedFileName, content, request, isNavigation);
                    break;
                // New passes the current text so SetNewFile can offer to save it. Any dialog value
                // not matched here is ignored.
                case OzGPC_AppMenuNotepad.NewDialog:

                    content = _editor.Value;
                    SetNewFile(openedFilePath, content, request);
                    break;
            }
        }

        public override void IndexB(OzHttpRequestParams request)
        {
            // The file is reloaded before the base renders, so the refreshed editor content is
            // part of this render.
            TryOpenFile(request);
            base.IndexB(request);
        }

        private void CloseAndFileNavigation(string filePath, OzHttpRequestParams request, bool close)
        {
            // Navigating to the file already open is skipped. With close set, this window's
            // instance is found by session ID and matched URL and deleted before navigating to the
            // file's Notepad URL.
            if (GetFilePath(request) == filePath)
            {
                return;
            }
            if (close)
            {
                var matchedURL = OzAppNotepad.Instance.GetMatchedURL(request);
                var userID = request.Session.ID;
                OzApplicationInstance_Manager.Instance.DeleteTask(OzAppNotepad.Instance, userID, matchedURL);
            }
            var url = OzFM_File.FormatFileURL(OzAppNotepad.URL, filePath);
            request.Response.NavigateTo(url);
        }

        private static string GetFilePath(OzHttpRequestParams request)
        {
            string sourceFile;
            // Uses the same decoding as elsewhere: the File value loses its leading File__
            // characters and is Base64-decoded. Without the parameter the result is null.
            return request.RequestParamList.TryGetValue("File", out sourceFile) 
                ? sourceFile.TrimStart("File__".ToCharArray()).DecodeFromBase64String() 
                : null;
        }

        private void SetNewFile(string filePath, string fileContent, OzHttpRequestParams request)
        {
            // An empty window with no file needs no action.
            if (string.IsNullOrEmpty(filePath) && string.IsNullOrEmpty(fileContent))
            {
                return;
            }

            // Edited text triggers a YesNo prompt named "NewFile" that carries the path and the
            // text; the answer is handled in MessageBox_OnMessageArrived. Unedited text goes home
            // at once.
            if (_isModify)
            {
                _isModify = false;
                _isNewFile = true;
                string messageText = "Do you want to save changes to " + Path.GetFileName(filePath) + "?";
                ShowMessageBox(messageText, OzMessageBoxType.YesNo, request, "NewFile", filePath, fileContent);
                return;
            }

            NavigateToHome(request);
        }

        private void NavigateToHome(OzHttpRequestParams request)
        {
            // Both URLs have their no-cache random part removed so they compare equal when this
            // window is already home. In that case the editor is emptied in place instead of
            // navigating.
            var homeURL = CyneTraStrings.NoCacheRandomStringRemove(OzAppNotepad.Instance.HomeURL);
            var hrefURL = CyneTraStrings.NoCacheRandomStringRemove(OzAppNotepad.Instance.GetMatchedURL(request));
            if (hrefURL == homeURL)
            {
                if (_editor != null)
                {
                    _editor.Value = string.Empty;
                    _editor.Refresh();
                }
                return;
            }
            request.Response.NavigateTo(homeURL);
        }

        private void TryOpenFile(OzHttpRequestParams request)
        {
            // The first render only sets the flag, because the constructor already loaded the
            // file. Later renders that carry a File parameter reread it from disk and refresh the
            // editor.
            if (_isOpen)
            {
                string sourceFile;
                if (request.RequestParamList.TryGetValue("File", out sourceFile))
                {
                    var path = sourceFile.TrimStart("File__".ToCharArray()).DecodeFromBase64String();
                    ReopenFile(path, true);
                }
                return;
            }
            _isOpen = true;
        }

        #endregion Methods

        #region Constructors (1)

        /// <summary>
        /// Initialize a new instance of the <see cref="Page_Notepad_Home" /> class.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="userID">The user identifier.</param>
        public Page_Notepad_Home(string filePath, string userID)
        {
            Orientation = OzListItemType.Vertical;
            ItemDistance = "0";

            // The editor must exist before ReopenFile, which returns early while _editor is null.
            // File.Exists is false for a null or empty path, so a new window adds no recent-file
            // entry.
            InitCSS();
            AddTextArea();
            ReopenFile(filePath, false);
            AddFileToRecent(filePath, userID);
            AddDialogBox();
            AddStatusBar();
            _isNewFile = string.IsNullOrEmpty(filePath);
            OnLoad += " NotepadHomeOnload('" + ID + "');";
        }

        #endregion Constructors

        #region Methods (6)

        // Private Methods (6)

        private void InitCSS()
        {
            CSS.Box.Width = "100%";
            CSS.Box.Height = "100%";
            CSSUpdate();
        }

        private void AddTextArea()
        {
            OzGPC_List_FullWidth l = new OzGPC_List_FullWidth();
            _editor = new OzGPC_NotepadEditor(ID);
            l.Add(_editor, width: "100%", height: "100%");
            Add(l, width: "100%", height: "100%");
        }

        private void AddDialogBox()
        {
            _openSaveContainer = new OzGPC_Container();
            _messageBoxContainer = new OzGPC_Container();
            _openSaveDialog = new OzGPC_OpenSaveDialog();
            // One dialog serves both open and save, and its events come back to this page.
            // DisposeOpenSave detaches these handlers again.
            _openSaveDialog.OpenSave.OnFileOpenRequested += Open_OnFileOpenRequested;
            _openSaveDialog.OpenSave.OnFileSaveRequested += Save_OnFileSaveRequested;
            _openSaveContainer.Content = _openSaveDialog;
            AddItems(_openSaveContainer, _messageBoxContainer);
        }

        private void AddStatusBar()
        {
            Add(new OzGPC_StatusBarNotepad(ID));
        }

        private void ShowSave(string fileName, string fileContent, OzHttpRequestParams request, bool isNavigation)
        {
            if (_openSaveDialog == null)
            {
                return;
            }
            // The text is captured into the dialog now; Save_OnFileSaveRequested later writes this
            // copy, not the editor's current value.
            _openSaveDialog.ChangeType(OzOpenSaveDialogType.Save);
            // isNavigation is false when the call comes from the new-file prompt, so saving then
            // keeps the window where it is.
            _openSaveDialog.OpenSave.IsNavigation = isNavigation;
            _openSaveDialog.FileName = fileName;
            _openSaveDialog.FileContent = fileContent;
            _openSaveDialog.Show(request, null);
        }

        private void ShowOpen(OzHttpRequestParams request)
        {
            if (_openSaveDialog == null)
            {
                return;
            }
            _openSaveDialog.ChangeType(OzOpenSaveDialogType.Open);
            _openSaveDialog.Show(request, null);
        }

        private void DisposeOpenSave()
        {
            if (_openSaveDialog == null)
            {
                return;
            }
            if (_openSaveDialog.OpenSave != null)
            {
                _openSaveDialog.OpenSave.OnFileOpenRequested -= Open_OnFileOpenRequested;
                _openSaveDialog.OpenSave.OnFileSaveRequested -= Save_OnFileSaveRequested;
            }
            _openSaveDialog.Dispose();
            _openSaveDialog = null;
        }

        public override void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }
            // IsDisposed is checked again under the lock so concurrent callers dispose only once.
            // Children are disposed before their containers, and base.Dispose comes last.
            lock (SYNC)
            {
                if (IsDisposed)
                {
                    return;
                }
                DisposeOpenSave();
                DisposeMessageBox();
                DisposeTextArea();
                DisposeMessageBoxContainer();
                DisposeOpenSaveContainer();
                base.Dispose();
            }
        }

        private void DisposeTextArea()
        {
            if (_editor == null)
            {
                return;
            }
            _editor.Dispose();
            _editor = null;
        }

        private void DisposeMessageBoxContainer()
        {
            if (_messageBoxContainer == null)
            {
                return;
            }
            _messageBoxContainer.Dispose();
            _messageBoxContainer = null;
        }

        private void DisposeOpenSaveContainer()
        {
            if (_openSaveContainer == null)
            {
                return;
            }
            _openSaveContainer.Dispose();
            _openSaveContainer = null;
        }

        private void ShowMessageBox(
            string content,
            OzMessageBoxType type,
            OzHttpRequestParams request,
            string messageBoxName,
            string filePath = "",
            string fileContent = "")
        {
            // Only one message box exists at a time, so the previous one is disposed first. The
            // path, text and request travel on the box so the answer handler can finish the action
            // later.
            DisposeMessageBox();
            _messageBox = new OzGPC_Notepad_MessageBox(messageBoxName, content, type)
            {
                FilePath = filePath,
                FileContent = fileContent,
                Request = request
            };
            _messageBox.OnMessageArrived += MessageBox_OnMessageArrived;
            _messageBoxContainer.Content = _messageBox;
            _messageBoxContainer.Refresh();
            _messageBox.Show(request, null);
        }

        private void DisposeMessageBox()
        {
            if (_messageBox == null)
            {
                return;
            }
            _messageBox.Dispose();
            _messageBox = null;
        }

        private void MessageBox_OnMessageArrived(object sender, OzMessageBoxArgs e)
        {
            var messageBox = sender as OzGPC_Notepad_MessageBox;
            if (messageBox == null)
            {
                return;
            }
            // The handler is detached and the box closed before acting, so each answer runs once.
            // Boxes named "InvalidFile" match no case and are only closed.
            messageBox.OnMessageArrived -= MessageBox_OnMessageArrived;
            messageBox.Close(e.Request);
            switch (messageBox.MessageBoxName)
            {
                case "Save":
                    // Overwrite confirmation: only an Ok result writes the file. It is written
                    // without an alert, then the dialog is hidden and the window navigates to the
                    // saved file, closing its own instance.
                    if (e.Result != OzMessageBoxResult.Ok)
                    {
                        return;
                    }
                    {
                        string filePath = messageBox.FilePath;
                        string content = messageBox.FileContent;
                        SaveStageToFile(filePath, content, e.Request, false);
                        if (_openSaveDialog != null)
                        {
                            _openSaveDialog.Hide(e.Request);
                        }
                        CloseAndFileNavigation(filePath, e.Request, true);
                    }
                    break;
                case "NewFile":
                    // A non-Ok answer discards the edits and goes home. An Ok answer runs Save
                    // without navigation: with an open file, the file is written directly and the
                    // window goes home; without one, the save-as dialog is left open.
                    if (e.Result != OzMessageBoxResult.Ok)
                    {
                        NavigateToHome(e.Request);
                        return;
                    }
                    ShowDialog(OzGPC_AppMenuNotepad.SaveDialog, e.Request, false);
                    if (!string.IsNullOrEmpty(GetFilePath(e.Request)))
                    {
                        NavigateToHome(e.Request);
                    }
                    break;
            }
        }

        private void Open_OnFileOpenRequested(object sender, OzOpenSaveEventArgs e)
        {
            // Only an untouched new window is closed when another file is opened, so edited text
            // is kept.
            bool close = _isNewFile && !_isModify;
            _openSaveDialog.Hide(e.Request);
            CloseAndFileNavigation(e.AbsolutePath, e.Request, close);
        }

        private void ReopenFile(string filePath, bool isRefresh)
        {
            if (_editor == null)
            {
                return;
            }
            // The file is read as UTF-8. The constructor passes isRefresh false because the page
            // is not rendered yet; TryOpenFile passes true.
            _editor.Value = ZenbeNex.ReadToEnd(filePath, Encoding.UTF8);
            if (isRefresh)
            {
                _editor.Refresh();
            }
        }

        private void AddFileToRecent(string filePath, string userID)
        {
            if (!File.Exists(filePath))
            {
                return;
            }

            // The last access time is set to OzDateTime.Now before the recent-file entry is added
            // for this user.
            File.SetLastAccessTime(filePath, OzDateTime.Now);

            AddToRecents(filePath, userID);
        }

        private void AddToRecents(string filePath, string userID)
        {
            OzRecentFileEntry recentFileEntry = new OzRecentFileEntry()
            {
                AbsolutePath = filePath,
                UserID = userID
            };
            OzRecentFiles_Manager.Instance.Add(recentFileEntry);
        }

        private void SaveStageToFile(string filePath, string content, OzHttpRequestParams request, bool showAlert = true)
        {
            // Saving clears the edit flag, and a new window's editor is emptied because its text
            // now lives in the file. For example, saving to a path ending in a.txt with showAlert
            // shows "a.txt<br>Successfully saved!".
            _isModify = false;
            if (_isNewFile && _editor != null)
            {
                _editor.Value = null;
                _editor.Refresh();
            }
            ZenbeNex.WriteFile(filePath, content);
            string fileName = Path.GetFileName(filePath);
            if (showAlert)
            {
                request.Response.Alert(fileName + "<br>Successfully saved!");
            }
        }

        private void Save_OnFileSaveRequested(object sender, OzOpenSaveEventArgs e)
        {
            var openSave = sender as OzGPC_FileManager_OpenSave;
            if (openSave == null)
            {
                return;
            }
            string filePath = e.AbsolutePath;
            string fileName = Path.GetFileName(filePath);
            // An invalid name gets an Ok box and nothing is written. An existing file gets a YesNo
            // "Save" box that carries the path and the captured text; the write then happens only
            // in MessageBox_OnMessageArrived.
            if (!OzValidator_FileName.IsValidFileName(fileName))
            {
                ShowMessageBox(
                    OzValidator_FileName.LongDescriptionMessage,
                    OzMessageBoxType.Ok,
                    e.Request,
                    "InvalidFile");
                return;
            }
            if (File.Exists(filePath))
            {
                string message = fileName + " already exists.<br>Do you want to replace it?";
                ShowMessageBox(
                    message,
                    OzMessageBoxType.YesNo,
                    e.Request,
                    "Save",
                    filePath,
                    _openSaveDialog.FileContent);
                return;
            }
            SaveStageToFile(filePath, _openSaveDialog.FileContent, e.Request, false);
            if (_openSaveDialog != null)
            {
                _openSaveDialog.Hide(e.Request);
            }
            string sourcePath;
            // After a direct save, the window stays put if it already shows the saved file, or if
            // the dialog was opened without navigation. Otherwise it moves to the saved file and
            // closes its own instance.
            if (e.Request.RequestParamList.TryGetValue("File", out sourcePath)
                &&
                sourcePath.TrimStart("File__".ToCharArray()).DecodeFromBase64String() == filePath)
            {
                return;
            }
            if (!openSave.IsNavigation)
            {
                return;
            }

            CloseAndFileNavigation(filePath, e.Request, true);
        }

        #endregion Methods
    }
}
