/*
 * Builds the robot controller's main editor page, which joins a C# source editor, a compile and
 * run output pane, a connections explorer and a status bar. It also joins an open or save dialog
 * and a message box that open on demand. Compile, Run, Stop and Load go to the shared
 * SolvaVexExecutor_Robot instance, and the page subscribes to its events to fill the output pane,
 * then unsubscribes on Dispose. On its first render the page stores itself in the session under
 * Compiler plus the request's File parameter, which is how the toolbar reaches it. Open, save and
 * new requests flow through ShowDialog, the dialog events and the message box reply, which save,
 * navigate to another file or return home.
 */
using Ozeki.FileManager;
using System;
using System.Collections.Generic;
using System.IO;

namespace Ozeki
{
    public class Page_Home_RobotController : OzGPC_List_FullWidth
    {
        /// <summary>
        /// Set when the page starts with no file path; an untouched new page is closed when another
        /// file is opened, and saving it clears the editor.
        /// </summary>
        private bool _isNewFile = false;
        /// <summary>
        /// Set by editor changes or NotepadInput actions and cleared by saving; it decides whether
        /// New asks to save first and whether Open closes this page.
        /// </summary>
        private bool _isModify = false;
        /// <summary>
        /// False until the first IndexB; every later render reloads the file from disk.
        /// </summary>
        private bool _firstOpen = false;
        private string _filePath;

        private OzGPC_SourceEditor _sourceEditor;
        private OzGPC_CompileResult _compileResult;
        private OzGPC_OpenSaveDialog _openSaveDialog;
        private OzGPC_Container _openSaveContainer;
        private OzGPC_Container _messageBoxContainer;
        private OzGPC_RobotController_MessageBox _messageBox;

        /// <summary>
        /// Prefix of the session key under which this page is stored; the toolbar builds the same
        /// key to find it.
        /// </summary>
        public const string Compiler = "EditorPage";
        private bool sessionConfigured;

        public void Compile()
        {
            string source = _sourceEditor.GetSource();
            // The current file path is passed along with the source, and is null for a new file.
            SolvaVexExecutor_Robot.Instance.Compile(source, _filePath);
        }

        public void Load()
        {
            // Gets the example source from the executor and shows it; the constructor calls this
            // only for a new file.
            string source = SolvaVexExecutor_Robot.Instance.Load();
            _sourceEditor.SetSource(source);
        }

        public void Run()
        {
            string source = _sourceEditor.GetSource();
            SolvaVexExecutor_Robot.Instance.Run(source, _filePath);
        }

        public void Stop()
        {
            SolvaVexExecutor_Robot.Instance.Stop();
        }

        private void subscribe()
        {
            SolvaVexExecutor_Robot.Instance.OnCompileStarted += CodeExecutor_OnCompileStarted;
            SolvaVexExecutor_Robot.Instance.OnDisplayErrors += CodeExecutor_OnDisplayError;
            SolvaVexExecutor_Robot.Instance.OnDisplayEvents += CodeExecutor_OnDisplayEvents;
            SolvaVexExecutor_Robot.Instance.OnDisplayAppMessages += CodeExecutor_OnDisplayAppMessages;
            // The executor is a shared instance, so these handlers must be removed in Dispose or
            // it would keep raising them into a disposed page.
            SolvaVexExecutor_Robot.Instance.OnDisplayResults += CodeExecutor_OnDisplayResults;
        }

        private void unsubscribe()
        {
            SolvaVexExecutor_Robot.Instance.OnCompileStarted -= CodeExecutor_OnCompileStarted;
            SolvaVexExecutor_Robot.Instance.OnDisplayErrors -= CodeExecutor_OnDisplayError;
            SolvaVexExecutor_Robot.Instance.OnDisplayEvents -= CodeExecutor_OnDisplayEvents;
            SolvaVexExecutor_Robot.Instance.OnDisplayAppMessages -= CodeExecutor_OnDisplayAppMessages;
            SolvaVexExecutor_Robot.Instance.OnDisplayResults -= CodeExecutor_OnDisplayResults;
        }

        private void CodeExecutor_OnCompileStarted(object sender, EventArgs e)
        {
            // A new compile wipes earlier errors before the executor reports new ones.
            _compileResult.ClearErrors();
        }

        private void CodeExecutor_OnDisplayError(object sender, OzEventArgs<List<string>> e)
        {
            _compileResult.AppendErrors(e.Item);
        }

        private void CodeExecutor_OnDisplayEvents(object sender, OzEventArgs<List<string>> e)
        {
            _compileResult.AppendEvents(e.Item);
        }

        private void CodeExecutor_OnDisplayAppMessages(object sender, OzEventArgs<List<string>> e)
        {
            _compileResult.AppendAppMessages(e.Item);
        }

        private void CodeExecutor_OnDisplayResults(object sender, OzEventArgs<List<string>> e)
        {
            _compileResult.AppendResults(e.Item);
        }

        public Page_Home_RobotController(string filePath = null)
            : base("0")
        {
            _filePath = filePath;

            // The editor must exist before the file or examples are loaded; TryOpenFile does
            // nothing while _sourceEditor is null.
            addSpiltContainer();
            addStatusBar();

            // An empty or null path opens a new document with the examples, e.g. the session
            // container's default parameter of a single null.
            if (String.IsNullOrEmpty(filePath))
            {
                _isNewFile = true;
                Load(); // Load examples
            }
            else
            {
                TryOpenFile(filePath);
            }

            subscribe();
            addDialog();
        }

        private void addSpiltContainer()
        {
            _sourceEditor = new OzGPC_SourceEditor(true);
            // Any edit in the code editor marks the document as modified.
            _sourceEditor.CodeEditor.OnCodeChange += CodeEditor_OnCodeChange;
            _compileResult = new OzGPC_CompileResult("");
            OzGPC_SolutionExplorer SolutionExplorer = new OzGPC_SolutionExplorer();
            SolutionExplorer.CSS.Background.Background = "white";
            SolutionExplorer.CSSUpdate();

            // The inner split puts the editor over the output pane at 70% and 30%, neither
            // shrinking below 50.
            OzGPC_SplitContainer sourceOutputSplit = new OzGPC_SplitContainer(1, OzOrientation.Horizontal);
            sourceOutputSplit.SetSeparatorColor(1, "#cad5fe");
            sourceOutputSplit.SetContent(1, _sourceEditor);
            sourceOutputSplit.SetContent(2, _compileResult);
            sourceOutputSplit.SetMinRange(1, 50);
            sourceOutputSplit.SetMinRange(2, 50);
            sourceOutputSplit.SetRange(1, "70%");
            sourceOutputSplit.SetRange(2, "30%");

            // The outer split puts the editor and output column beside the explorer, which takes
            // 250px and at least 270, leaving the rest to the editor.
            OzGPC_SplitContainer explorerEditorResultSplit = new OzGPC_SplitContainer(1, OzOrientation.Vertical);
            explorerEditorResultSplit.SetSeparatorColor(1, "#cad5fe");
            explorerEditorResultSplit.SetContent(1, sourceOutputSplit);
            explorerEditorResultSplit.SetContent(2, SolutionExplorer);
            explorerEditorResultSplit.SetMinRange(1, 50);
            explorerEditorResultSplit.SetMinRange(2, 270);
            explorerEditorResultSplit.SetRange(1, "calc(100% - 250px);");
            explorerEditorResultSplit.SetRange(2, "250px;");

            Add(explorerEditorResultSplit, "100%", "100%");
        }

        private void CodeEditor_OnCodeChange(object sender, EventArgs e)
        {
            _isModify = true;
        }

        private void addStatusBar()
        {
            OzGPC_CompileStatus compileStatus = new OzGPC_CompileStatus();
            // The status bar's left part gets the fixed element ID CodeEditorCursorPos, so markup
            // or script that looks it up by this ID depends on it.
            compileStatus.Left.ID = "CodeEditorCursorPos";
            compileStatus.Left.CSS.Box.MarginLeft = "3px";
            compileStatus.Left.CSSUpdate();
            compileStatus.AddClass("robotControllerStatus");
            compileStatus.RightText = "Ozeki Robot Controller";
            Add(compileStatus, "100%", "auto"); //statusbar height:auto
        }

        private void addDialog()
        {
            // The message box container starts empty; ShowMessageBox fills it each time a box is
            // needed.
            _messageBoxContainer = new OzGPC_Container();
            _openSaveDialog = new OzGPC_OpenSaveDialog();
            _openSaveContainer = new OzGPC_Container(_openSaveDialog);
            _openSaveDialog.OpenSave.OnFileOpenRequested += Open_OnFileOpenRequested;
            _openSaveDialog.OpenSave.OnFileSaveRequested += Save_OnFileSaveRequested;
            // Both containers are added to the page so the dialog and message box render inside it
            // when shown.
            AddItems(_openSaveContainer, _messageBoxContainer);
        }

        private void initSession()
        {
            sessionConfigured = false;
        }

        private void configureSession(OzHttpRequestParams requestParams)
        {
            // Registration is checked again inside the lock so two requests at once add the
            // session entry only once.
            if (sessionConfigured) return;
            lock (this)
            {
                if (sessionConfigured) return;
                sessionConfigured = true;
                string filePath;
                requestParams.RequestParamList.TryGetValue("File", out filePath);
                // Add session with file name as key, to enable opening multiple files
                requestParams.Session.AddOrUpdateSessionData(Compiler + filePath, this);
            }
        }

        public override void OnClientActionReceived(OzHttpRequestParams request)
        {
            string dialogType;
            // A dialog action is handled alone; the NotepadInput check below applies only to
            // requests without one.
            if (request.RequestParamList.TryGetValue("dialog", out dialogType))
            {
                ShowDialog(dialogType, request);
                return;
            }
            string inputValue;
            if (request.RequestParamList.TryGetValue("NotepadInput", out inputValue))
            {
                _isModify = true;
            }
        }

        public override void IndexB(OzHttpRequestParams requestParams)
        {
            // The app's StartFirst runs on every render before the page loads or registers itself.
            OzAppRobotDeveloper.Instance.StartFirst();
            if (_firstOpen)
            {
                // Every render after the first reads the file again, replacing the editor's text
                // with what is on disk; with no path nothing is read.
                TryOpenFile(_filePath);
            }
            else
            {
                _firstOpen = true;
            }
            // Registers the page in the session before the base render, so toolbar clicks from the
            // rendered page can find it.
            configureSession(requestParams);
            base.IndexB(requestParams);
        }

        private void ShowDialog(string dialogType, OzHttpRequestParams request, bool isNavigation = true)
        {
            switch (dialogType)
            {
                case "Open":
                    {
                        ShowOpen(request);
                        break;
                    }
                // Save as always opens the dialog, suggesting the current file name, or null for a
                // new file.
                case "Save as":
                    {
                        string source = _sourceEditor.GetSource();
                        ShowSave(Path.GetFileName(_filePath), source, request, isNavigation);
                        break;
                    }
                case "Save":
                    {
                        string source = _sourceEditor.GetSource();
                        // A new document has no path, so Save falls back to the save dialog with
                        // an empty name; otherwise it writes in place and shows an alert.
                        if (String.IsNullOrEmpty(_filePath))
                            ShowSave(String.Empty, source, request, isNavigation);
                        else
                            SaveStageToFile(_filePath, source, request);
                        break;
                    }
                case "New":
                    {
                        // Passes the current path and text so SetNewFile can decide whether there
                        // is anything to save.
                        SetNewFile(_filePath, _sourceEditor.GetSource(), request);
                        break;
                    }
            }
        }

        /// <summary>
        /// Closes current instance and shows the selected file.
        /// </summary>
        private void CloseAndFileNavigation(string filePath, OzHttpRequestParams request, bool close)
        {
            OzAppRobotDeveloper app = OzAppRobotDeveloper.Instance;
            // Opening the file already shown in this request does nothing, so the page neither
            // reloads nor closes itself.
            if (GetFilePath(request) == filePath) return;
            string newURL = OzFM_File.FormatFileURL(app.HomeURLWithFilePath, filePath);
            //Navigate to selected file
            request.Response.NavigateTo(newURL);
            //Close the current instance
            if (!close) return;
            string matchedURL = app.GetMatchedURL(request);
            string sessionID = request.Session.ID;
            OzApplicationInstance_Manager.Instance.DeleteTask(app, sessionID, matchedURL);
        }

        private void ShowOpen(OzHttpRequestParams request)
        {
            if (_openSaveDialog == null) return;
            _openSaveDialog.ChangeType(OzOpenSaveDialogType.Open);
            _openSaveDialog.Show(request);
        }

        private void Open_OnFileOpenRequested(object sender, OzOpenSaveEventArgs e)
        {
            _openSaveDialog.Hide(e.Request);
            // Only a new page with no changes is closed; e.g. a fresh page with untouched examples
            // gives true, while an edited page or one showing a saved file stays open.
            bool close = _isNewFile && !_isModify;
            CloseAndFileNavigation(e.AbsolutePath, e.Request, close);
        }

        private void ShowSave(string fileName, string fileContent, OzHttpRequestParams request, bool isNavigation)
        {
            if (_openSaveDialog == null) return;
            _openSaveDialog.ChangeType(OzOpenSaveDialogType.Save);
            _openSaveDialog.OpenSave.IsNavigation = isNavigation;
            _openSaveDialog.FileName = fileName;
            _openSaveDialog.FileContent = fileContent;
            _openSaveDialog.Show(request);
        }

        private void Save_OnFileSaveRequested(object sender, OzOpenSaveEventArgs e)
        {
            OzGPC_FileManager_OpenSave openSave = sender as OzGPC_FileManager_OpenSave;
            if (openSave == null) return;

            string absolutePath = e.AbsolutePath; //Full path
            string fileName = Path.GetFileName(absolutePath);
            // Only the name part is checked; an invalid name opens an info box named InvalidFile,
            // which the reply handler does not act on.
            if (!OzValidator_FileName.IsValidFileName(fileName))
            {
                ShowMessageBox(OzValidator_FileName.LongDescriptionMessage, OzMessageBoxType.Ok, string.Empty, string.Empty, e.Request, "InvalidFile");
                return;
            }

            // An existing file is not overwritten here; the path and text go into a Yes or No box
            // named Save, and the write happens only if the reply is Ok.
            if (File.Exists(absolutePath))
            {
                string title = fileName + " already exists." + "<br>" + "Do you want to replace it?";
                ShowMessageBox(title, OzMessageBoxType.YesNo, absolutePath, _openSaveDialog.FileContent, e.Request, "Save");
                return;
            }

            // The write skips the alert because the dialog is hidden and the page may navigate
            // away at once.
            SaveStageToFile(absolutePath, _openSaveDialog.FileContent, e.Request, false);
            if (_openSaveDialog != null)
            {
                _openSaveDialog.Hide(e.Request);
            }

            string encodedFilePath;
            if (e.Request.RequestParamList.TryGetValue("File", out encodedFilePath))
            {
                // The raw File value is decoded the same way as in GetFilePath; if it already
                // names the saved path, the page stays where it is.
                if (CyneTraStrings.DecodeFromBase64String(encodedFilePath.TrimStart("File__".ToCharArray())) == absolutePath)
                {
                    return;
                }
            }
            // A save started from the New prompt sets IsNavigation to false, so it writes the file
            // without leaving or closing the page.
            if (!openSave.IsNavigation) return;
            CloseAndFileNavigation(absolutePath, e.Request, true);
        }

        private void SaveStageToFile(string filePath, string content, OzHttpRequestParams request, bool showAlert = true)
        {
            // The modified flag is cleared before writing, so the page counts as saved from then
            // on.
            _isModify = false;
            if (_isNewFile && _sourceEditor != null)
            {
                // The editor is cleared after a new file's save; the written text comes from the
                // content argument, so the file is unaffected.
                _sourceEditor.SetSource(null);
            }
            ZenbeNex.WriteFile(filePath, content);
            string fileName = Path.GetFileName(filePath);
            if (showAlert)
            {
                request.Response.Alert(fileName + "<br>" + "Successfully saved!");
            }
        }

        private void DisposeOpenSave()
        {
            if (_openSaveDialog == null) return;
            if (_openSaveDialog.OpenSave != null)
            {
                // Dialog handlers are removed before the dialog is disposed so later events cannot
                // call into this page.
                _openSaveDialog.OpenSave.OnFileOpenRequested -= Open_OnFileOpenRequested;
                _openSaveDialog.OpenSave.OnFileSaveRequested -= Save_OnFileSaveRequested;
            }
            _openSaveDialog.Dispose();
            _openSaveDialog = null;
        }

        private void DisposeMessageBoxContainer()
        {
            if (_messageBoxContainer == null) return;
            _messageBoxContainer.Dispose();
            _messageBoxContainer = null;
        }

        private void DisposeOpenSaveContainer()
        {
            if (_openSaveContainer == null) return;
            _openSaveContainer.Dispose();
            _openSaveContainer = null;
        }

        private void DisposeMessageBox()
        {
            if (_messageBox == null) return;
            _messageBox.Dispose();
            _messageBox = null;
        }

        public override void Dispose()
        {
            if (IsDisposed) return;
            lock (SYNC)
            {
                if (IsDisposed) return;

                // Unsubscribing comes first, so executor output cannot reach controls that are
                // being disposed.
                unsubscribe();
                DisposeOpenSave();
                DisposeMessageBox();

                // The dialog and message box are disposed before the containers that hold them.
                DisposeOpenSaveContainer();
                DisposeMessageBoxContainer();

                base.Dispose();
            }
        }

        private static string GetFilePath(OzHttpRequestParams request)
        {
            string encodedFilePath;
            if (request.RequestParamList.TryGetValue("File", out encodedFilePath))
            {
                // Returns the decoded path from the File parameter, or null when the request has
                // none.
                return CyneTraStrings.DecodeFromBase64String(encodedFilePath.TrimStart("File__".ToCharArray()));
            }
            return null;
        }

        private void ShowMessageBox(string content, OzMessageBoxType type, string filePath, string fileContent, OzHttpRequestParams request, string messageBoxName)
        {
            // Only one message box exists at a time; any earlier box is disposed before the new
            // one replaces it.
            DisposeMessageBox();
            _messageBox = new OzGPC_RobotController_MessageBox(content, type);
            // The path, text, request and name travel with the box so MessageBox_OnMessageArrived
            // knows what to do when the user answers.
            _messageBox.FilePath = filePath;
            _messageBox.FileContent = fileContent;
            _messageBox.Request = request;
            _messageBox.MessageBoxName = messageBoxName;
            _messageBox.OnMessageArrived += MessageBox_OnMessageArrived;
            // The container is refreshed with the new box before Show, so the box is in the page
            // when it opens.
            _messageBoxContainer.Content = _messageBox;
            _messageBoxContainer.Refresh();
            _messageBox.Show(request);
        }

        private void MessageBox_OnMessageArrived(object sender, OzMessageBoxArgs e)
        {
            OzGPC_RobotController_MessageBox messageBox = sender as OzGPC_RobotController_MessageBox;
            if (messageBox == null) return;
            // The handler is removed and the box closed before any branch runs, so each box is
            // answered only once.
            messageBox.OnMessageArrived -= MessageBox_OnMessageArrived;
            messageBox.Close(e.Request);
            switch (messageBox.MessageBoxName)
            {
                case "Save":
                    {
                        // Replacing an existing file needs an Ok reply; any other reply leaves the
                        // file and the open dialog as they are.
                        if (e.Result != OzMessageBoxResult.Ok) return;
                        string filePath = messageBox.FilePath;
                        string fileContent = messageBox.FileContent;
                        SaveStageToFile(filePath, fileContent, e.Request, false);
                        if (_openSaveDialog != null)
                        {
                            _openSaveDialog.Hide(e.Request);
                        }
                        CloseAndFileNavigation(filePath, e.Request, true);
                        break;
                    }
                case "NewFile":
                    {
                        if (e.Result == OzMessageBoxResult.Ok)
                        {
                            // Ok saves through the Save path without navigation; any other answer
                            // drops the changes and goes home.
                            ShowDialog("Save", e.Request, false);
                        }
                        else
                        {
                            NavigateToHome(e.Request);
                        }
                        break;
                    }
            }
        }

        private void SetNewFile(string filePath, string fileContent, OzHttpRequestParams request)
        {
            // A document with no path and no text has nothing to lose, so New does nothing.
            if (String.IsNullOrEmpty(filePath) && String.IsNullOrEmpty(fileContent)) return;
            if (_isModify)
            {
                // The flags change before the prompt, so once the box has been shown a second New
                // goes home without asking.
                _isModify = false;
                _isNewFile = true;
                // For a new document the path is null, so the question shows no file name.
                string title = "Do you want to save changes to " + Path.GetFileName(filePath) + "?";
                ShowMessageBox(title, OzMessageBoxType.YesNo, filePath, fileContent, request, "NewFile");
                return;
            }
            NavigateToHome(request);
        }

        private void NavigateToHome(OzHttpRequestParams request)
        {
            string defURL = CyneTraStrings.NoCacheRandomStringRemove(OzAppRobotDeveloper.Instance.HomeURL);
            string url = CyneTraStrings.NoCacheRandomStringRemove(OzAppRobotDeveloper.Instance.GetMatchedURL(request));
            // URLs are compared without their no-cache suffix; if the page already is home, the
            // editor is just cleared instead of navigating.
            if (url == defURL)
            {
                if (_sourceEditor != null)
                {
                    _sourceEditor.SetSource(null);
                }
                return;
            }
            request.Response.NavigateTo(defURL);
        }

        private void TryOpenFile(string filePath)
        {
            if (String.IsNullOrEmpty(filePath) || _sourceEditor == null) return;
            // Reads the whole file as UTF-8 and replaces the editor text with it.
            string source = ZenbeNex.ReadToEnd(filePath, System.Text.Encoding.UTF8);
            _sourceEditor.SetSource(source);
        }
    }
}
