/*
 * Places a file browser tree and its right-click menu in one scrollable list and acts as the
 * menu's handler. Every menu operation works on the browser's LastContextItem, which a node sets
 * when its title receives ContextMenuSelect, so that action has to arrive before the menu command.
 * Most operations accept only directories, files and recent files. They either call the item
 * itself when it implements IOzFMDir or IOzFM, hand the work to the home page, or go through
 * OzAppFileManager and alert all browsers when an error message comes back. The component also
 * tracks the node shown as cut.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    public class OzGPC_FileBrowserWithContextMenu : OzGPC_List, IOzFileContextMenuHandler
    {
        protected Page_FileManager_Home Home;
        private OzGPC_FileBrowser _fileBrowser;

        /// <summary>
        /// Node currently marked with the cut style; each new cut replaces it, so this class marks
        /// at most one node at a time.
        /// </summary>
        private OzGPC_FileBrowserNode _lastCutNode;

        public OzGPC_FileBrowserWithContextMenu(Page_FileManager_Home home, OzFM root)
        {
            ItemDistance = "0";

            Init(home, root);
        }

        private void Init(Page_FileManager_Home home, OzFM root)
        {
            CSS.Box.MarginRight = "5px";
            CSS.Box.OverflowX = BoxOverflow.Scroll;
            CSSUpdate();

            Home = home;
            // CreateFileBrowser is virtual, so a subclass can supply its own browser type.
            _fileBrowser = CreateFileBrowser(home, root);
            Add(_fileBrowser);

            InitContextMenu();
        }

        protected virtual OzGPC_FileBrowser CreateFileBrowser(Page_FileManager_Home home, OzFM root)
        {
            return new OzGPC_FileBrowser(home, root);
        }

        private void InitContextMenu()
        {
            // The menu is bound to the class name OzFileNodeContextMenu, which nodes add to their
            // titles for drives, directories and recent files.
            var contextMenu = new OzGPC_FileBrowserNode_ContextMenu(this, this, "OzFileNodeContextMenu");
            Add(contextMenu);
        }

        private OzGPC_FileBrowserNode FindNodeByFM(OzFM fm)
        {
            if (_fileBrowser == null) return null;

            // Linear scan of all nodes in the tree; it returns null when no node holds the item.
            return _fileBrowser.AllNode.FirstOrDefault(x =>
            {
                var node = x as OzGPC_FileBrowserNode;
                return (node != null && node.FM == fm);
            }) as OzGPC_FileBrowserNode;
        }

        public void CopyToClipboard(OzFM_FileAction action)
        {
            if (Home == null) return;

            var file = GetSelectedFile();
            if (file == null) return;
            if (file.Type != OzFM_ItemType.Directory
                && file.Type != OzFM_ItemType.File
                && file.Type != OzFM_ItemType.RecentFile) return;

            // The home page holds the clipboard; this method only supplies the single selected
            // item and the action.
            Home.CopyToClipboard(new List<OzFM>() { file }, action);

            if (action == OzFM_FileAction.Cut)
            {
                // Cutting a new item first clears the mark from the previous cut node.
                if (_lastCutNode != null)
                {
                    _lastCutNode.RemoveCutNode();
                }

                var node = FindNodeByFM(file);
                node.AddCutNode();

                _lastCutNode = node;
            }
        }

        public void CreateNewDirectory(string newFolder = null)
        {
            var file = GetSelectedFile();
            if (file == null || file.Type != OzFM_ItemType.Directory) return;

            // Empty or whitespace-only names fall back to the default, so "  " creates "New
            // folder".
            newFolder = string.IsNullOrWhiteSpace(newFolder) ? "New folder" : newFolder;

            // Directories implementing IOzFMDir create the folder themselves; other directories go
            // through OzAppFileManager using their absolute path.
            var target = file as IOzFMDir;
            if (target != null)
            {
                target.CreateDir(newFolder);
                return;
            }

            string errorMessage;
            if (!OzAppFileManager.Instance.CreateNewDirectory(file.AbsolutePath, newFolder, out errorMessage))
            {
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    AlertAllBrowsers(errorMessage);
                }
            }
        }

        public void DeleteSelectedFiles()
        {
            var file = GetSelectedFile();
            if (file == null) return;
            if (file.Type != OzFM_ItemType.Directory
                && file.Type != OzFM_ItemType.File
                && file.Type != OzFM_ItemType.RecentFile) return;

            // Items implementing IOzFM delete themselves. A recent file is only removed from its
            // parent list, and the file itself is not touched. Everything else is deleted through
            // OzAppFileManager by absolute path.
            var target = file as IOzFM;
            if (target != null)
            {
                target.Delete();
                return;
            }

            if (file.Type == OzFM_ItemType.RecentFile)
            {
                if (file.ParentDir != null)
                {
                    file.ParentDir.Remove(file);
                }
                return;
            }

            string errorMessage;
            if (!OzAppFileManager.Instance.DeleteFile(file.AbsolutePath, out errorMessage))
            {
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    AlertAllBrowsers(errorMessage);
                }
            }
        }

        public void DownloadFile(OzFM fm, OzHttpRequestParams request)
        {
            if (fm == null || !(fm is OzFM_File)) return;

            // The URL comes from CyneTraStrings.md5 of the absolute path, so a given path always
            // maps to the same URL. Registering it lets the download filter serve this item, and
            // the client script then fetches it.
            var url = "/filemanagerdownload/" + CyneTraStrings.md5(fm.AbsolutePath);
            OzHttpRequestFilterStatic_FileDownload.Instance.RegisterContent(url, fm);

            request.Response.ExecuteInCurrentResponse("DownloadFileManagerFile('" + url + "')");
        }

        public OzFM GetSelectedFile()
        {
            if (_fileBrowser == null) return null;

            return _fileBrowser.LastContextItem;
        }

        public virtual void OpenFile(OzFM fm, OzHttpRequestParams request)
        {
            // Only drives and directories are opened, by navigating the home page; other types do
            // nothing unless a subclass overrides this method.
            if (fm == null || Home == null) return;

            var type = fm.Type;

            switch (type)
            {
                case OzFM_ItemType.Drive:
                case OzFM_ItemType.Directory:
                    Home.NavigateToDirectory(fm, request);
                    break;
            }
        }

        public void RenameFile(string value)
        {
            var file = GetSelectedFile();
            if (file == null) return;
            if (file.Type != OzFM_ItemType.Directory
                && file.Type != OzFM_ItemType.File
                && file.Type != OzFM_ItemType.RecentFile) return;

            string errorMessage;
            // Renaming always goes through OzAppFileManager, even for items implementing IOzFM,
            // and errors are shown only when a message came back.
            if (!OzAppFileManager.Instance.RenameFile(file.AbsolutePath, value, out errorMessage))
            {
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    AlertAllBrowsers(errorMessage);
                }
            }
        }

        public void PasteToFolder()
        {
            var file = GetSelectedFile();

            if (Home == null) return;

            // The selection is passed on even when it is null; ShowProperties does the same.
            Home.PasteFromClipboard(file);
        }

        public void ShowProperties()
        {
            var file = GetSelectedFile();

            if (Home == null) return;

            Home.ShowProperties(file);
        }

        /// <summary>
        /// Opens the node of a path.
        /// </summary>
        public void OpenNode(string path)
        {
            _fileBrowser.OpenNode(path);
        }

        /// <summary>
        /// Closes the node of a path.
        /// </summary>
        public void CloseNode(string path)
        {
            _fileBrowser.CloseNode(path);
        }

        public override void Dispose()
        {
            if (IsDisposed) return;

            lock (SYNC)
            {
                if (IsDisposed) return;

                // The browser is disposed and cleared before the base dispose runs.
                if (_fileBrowser != null)
                {
                    _fileBrowser.Dispose();
                    _fileBrowser = null;
                }

                base.Dispose();
            }
        }
    }
}
