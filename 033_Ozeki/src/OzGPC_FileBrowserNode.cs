/*
 * Shows one file manager item as a tree node. It renders the item's header and puts CSS classes on
 * its title that the client drag-and-drop and context menu scripts look for. It also builds child
 * nodes for the item's drives, directories and recent files. The node subscribes to its item's add
 * and delete events so the tree follows changes, and it unsubscribes in Dispose. Open state lives
 * in _isOpen, becomes an OnLoad script through SetOnload, and is kept across requests as a session
 * list of absolute paths. Client drop-down actions, path-driven OpenNode/CloseNode calls and the
 * session state all change the node through OpenCloseNode or CloseNode.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    public class OzGPC_FileBrowserNode : OzGPC_TreeNode
    {
        /// <summary>
        /// Session key under which a List&lt;string&gt; of the absolute paths of open nodes is
        /// stored.
        /// </summary>
        public const string SessionDataName_OpenedNodes = "ZenbeNexOpenedNodes";

        /// <summary>
        /// Whether the node is expanded; SetOnload turns it into a FileNodeOpen script or clears
        /// the script.
        /// </summary>
        private bool _isOpen;

        public OzFM FM;
        public string FileName;
        public OzGPC_FileBrowser FileBrowser;

        /// <summary>
        /// fm must not be null, because the constructor reads its type and subscribes to its
        /// events. Simple nodes get a drop-down toggle, while Endpoint nodes have their toggle
        /// image hidden in Init.
        /// </summary>
        public OzGPC_FileBrowserNode(OzGPC_FileBrowser fileBrowser, OzFM fm, bool isOpened = false, OzNodeType type = OzNodeType.Simple) : base(type, false)
        {
            this.FM = fm;
            FileBrowser = fileBrowser;
            _isOpen = isOpened;

            Init(type);
            InitDragAndDrop(fm);
            InitContextMenu(fm);

            FM.OnItemAdded += FM_OnItemAdded;
            FM.OnItemDeleted += FM_OnItemDeleted;

            if (fm.Type == OzFM_ItemType.RecentFile)
            {
                TitleAttribute = fm.AbsolutePath;
            }
        }

        /// <summary>
        /// Replaces the base title list with one that passes ContextMenuSelect actions from the
        /// client back to this node.
        /// </summary>
        protected override OzGPC_List CreateTitleAndNumber()
        {
            return new OzGPC_FileBrowserNode_Title(this);
        }

        private void InitDragAndDrop(OzFM fm)
        {
            // Directory items that implement IOzFMDir are never draggable; other directories and
            // files are. Drives and directories become drop targets, and recent files get their
            // own draggable class.
            if (!(fm is IOzFMDir))
            {
                if (fm.Type == OzFM_ItemType.Directory || fm is OzFM_File)
                {
                    TitleAndNumber.AddClass(OzGPC_FileBrowser.DraggableNodeClass);
                }
            }

            if (fm.Type == OzFM_ItemType.RecentFile)
            {
                TitleAndNumber.AddClass(OzGPC_FileBrowser.DraggableRecentFileClass);
            }

            if (fm.Type == OzFM_ItemType.Drive || fm.Type == OzFM_ItemType.Directory)
            {
                TitleAndNumber.AddClass(OzGPC_FileBrowser.DroppableNodeClass);
            }

            // The path is Base64 encoded through CyneTraStrings before it goes into the
            // single-quoted data-path attribute, and Base64 output contains no quote characters.
            var encodedPath = CyneTraStrings.EncodeToBase64String(fm.DragAndDropPath);
            TitleAndNumber.CustomData += " data-path='" + encodedPath + "'";
        }

        private void InitContextMenu(OzFM fm)
        {
            // OzFileNodeContextMenu is the class the file browser's context menu is bound to, and
            // the Context* class tells the client which kind of item was clicked. Other item types
            // get no menu class from this switch. Any item implementing IOzFM also gets
            // ContextLego, plus ContextLegoDir when it is an IOzFMDir.
            switch (fm.Type)
            {
                case OzFM_ItemType.Directory:
                    TitleAndNumber.AddClass("OzFileNodeContextMenu");
                    TitleAndNumber.AddClass(OzGPC_FileManagerContextMenu.ContextFolder);
                    break;
                case OzFM_ItemType.Drive:
                    TitleAndNumber.AddClass("OzFileNodeContextMenu");
                    TitleAndNumber.AddClass(OzGPC_FileManagerContextMenu.ContextDrive);
                    break;
                case OzFM_ItemType.RecentFile:
                    TitleAndNumber.AddClass("OzFileNodeContextMenu");
                    TitleAndNumber.AddClass(OzGPC_FileManagerContextMenu.ContextRecentFile);
                    break;
            }

            if (fm is IOzFM)
            {
                TitleAndNumber.AddClass(OzGPC_FileManagerContextMenu.ContextLego);

                if (fm is IOzFMDir)
                {
                    TitleAndNumber.AddClass(OzGPC_FileManagerContextMenu.ContextLegoDir);
                }
            }
        }

        public void ContextMenuSelect()
        {
            // Stores this item as the browser's LastContextItem, which the context menu handlers
            // then act on.
            if (FileBrowser == null || FM == null) return;

            FileBrowser.LastContextItem = FM;
        }

        public void AddCutNode()
        {
            if (TitleAndNumber == null) return;

            TitleAndNumber.AddClass("FileNodeCut");
            TitleAndNumber.RefreshClass();
        }

        public void RemoveCutNode()
        {
            if (TitleAndNumber == null) return;

            TitleAndNumber.RemoveClass("FileNodeCut");
            TitleAndNumber.RefreshClass();
        }

        private void Init(OzNodeType type)
        {
            // FileName is copied from the header, and FMSorting orders sibling nodes by it.
            var fileHeader = new OzGPC_FileHeader(FM);
            FileName = fileHeader.FileName;
            TitleAndNumber.Add(fileHeader);

            if (type == OzNodeType.Simple)
            {
                // Simple nodes get a client toggle that calls FileNodeDropDown with this node's ID
                // and also sends the default action.
                ImgContainer.JS.Script.OnClick.Function.Custom = "FileNodeDropDown(this, '" + ID + "');";
                ImgContainer.JS.Script.OnClick.Function.SendDefault = true;
            }
            else
            {
                // Endpoint nodes have nothing to expand, so the toggle image is hidden.
                ImgContainer.CSS.Box.Visibility = BoxVisibility.Hidden;
                ImgContainer.CSSUpdate();
            }

            SetOnload();
        }

        public void AddSubNodes(int limit = 0)
        {
            // Files have no children. A recents item reloads its items before the query runs.
            if (FileBrowser == null || FM == null || FM is OzFM_File) return;

            if (FM is OzFM_Recents)
            {
                FM.RefreshItems();
            }

            // Only drives, directories and recent files become nodes, so items of type File inside
            // a directory are left out of the tree.
            var query = FM.Select().Where(
                x => x.Type == OzFM_ItemType.Drive
                || x.Type == OzFM_ItemType.Directory
                || x.Type == OzFM_ItemType.RecentFile);

            // Recents are ordered newest first by LastAccessDate before the limit applies. For
            // example, with limit 8 over 20 recent files, the 8 with the latest dates are kept.
            // All other listings are instead sorted with items.Sort() after the query.
            if (FM is OzFM_Recents)
            {
                query = query.OrderByDescending(x => x.LastAccessDate);
            }

            if (limit > 0)
            {
                query = query.Limit(limit);
            }

            var items = query.Query();

            if (!(FM is OzFM_Recents))
            {
                items.Sort();
            }

            foreach (var item in items)
            {
                // Drive nodes start open, and every child expands its own subtree with no limit,
                // so the full subtree is built at once.
                var isOpened = item.Type == OzFM_ItemType.Drive;
                var type = item is OzFM_File ? OzNodeType.Endpoint : OzNodeType.Simple;

                var node = new OzGPC_FileBrowserNode(FileBrowser, item, isOpened, type);
                FileBrowser.AddSubNode(node, this);

                node.AddSubNodes(0);
            }
        }

        public override void OnClientActionReceived(OzHttpRequestParams request)
        {
            openCloseNode(request);
            base.OnClientActionReceived(request);
        }

        private void openCloseNode(OzHttpRequestParams reqParams)
        {
            string clientAction;
            // State changes only when ca is OnDropDown and isOpen parses as a bool;
            // Boolean.TryParse accepts "true" or "False" regardless of case, and any other value
            // is ignored.
            if (!reqParams.RequestParamList.TryGetValue("ca", out clientAction) || clientAction != "OnDropDown") return;

            string isOpenString;
            if (!reqParams.RequestParamList.TryGetValue("isOpen", out isOpenString)) return;

            bool isOpen;
            if (!Boolean.TryParse(isOpenString, out isOpen)) return;

            OpenCloseNode(isOpen, reqParams);
        }

        /// <summary>
        /// When request params are given, the new state is also saved to the session. Path-driven
        /// calls from OpenNode/CloseNode pass none, so they leave the session untouched.
        /// </summary>
        public void OpenCloseNode(bool isOpen, OzHttpRequestParams reqParamsToSaveState = null)
        {
            _isOpen = isOpen;

            if (isOpen)
            {
                SetOnload();

                if (FM != null)
                {
                    // Opening reloads the item through FM_Refresh. Closing instead closes the
                    // whole subtree and refreshes the browser.
                    FM.FM_Refresh();
                }
            }
            else
            {
                CloseNode(true, true);
            }

            if (reqParamsToSaveState == null) return;

            saveNodeStateToSession(reqParamsToSaveState);
        }

        /// <summary>
        /// The recursive pass closes descendants with isRefresh false, so only the top call
        /// refreshes the browser, and it does so only when isRefresh is set.
        /// </summary>
        public void CloseNode(bool recursive, bool isRefresh = false)
        {
            _isOpen = false;
            SetOnload();

            if (Content == null) return;

            if (recursive)
            {
                foreach (var Node in Content)
                {
                    var FBN = Node as OzGPC_FileBrowserNode;

                    if (FBN != null)
                    {
                        FBN.CloseNode(recursive, false);
                    }
                }
            }

            if (isRefresh)
            {
                FileBrowser.Refresh();
            }
        }

        /// <summary>
        /// Same type filter as the query in AddSubNodes; both must agree on which item types appear
        /// as nodes.
        /// </summary>
        private bool relevantItem(OzFM x)
        {
            return x.Type == OzFM_ItemType.Drive
                            || x.Type == OzFM_ItemType.Directory
                            || x.Type == OzFM_ItemType.RecentFile;
        }

        /// <summary>
        /// Runs when the watched item gains a child. A relevant child gets a node with its full
        /// subtree built before it is attached under this node. Siblings are then re-sorted by name
        /// and the browser is refreshed, even when the added item was filtered out.
        /// </summary>
        private void FM_OnItemAdded(object sender, OzEventArgs<OzFM> e)
        {
            if (FileBrowser == null) return;

            if (relevantItem(e.Item))
            {
                var type = e.Item is OzFM_File ? OzNodeType.Endpoint : OzNodeType.Simple;
                var node = new OzGPC_FileBrowserNode(FileBrowser, e.Item, false, type);

                node.AddSubNodes(0);

                FileBrowser.AddSubNode(node, this);
            }

            FMSorting();

            FileBrowser.Refresh();
        }

        private void FMSorting()
        {
            // String.Compare with two strings does a culture-sensitive comparison in which null
            // sorts first. A pair that is not two file browser nodes compares as equal.
            Content.Sort((OzGPC x, OzGPC y) =>
            {
                var xNode = x as OzGPC_FileBrowserNode;
                var yNode = y as OzGPC_FileBrowserNode;

                if (xNode == null || yNode == null) return 0;

                return String.Compare(xNode.FileName, yNode.FileName);
            });
        }

        private void FM_OnItemDeleted(object sender, OzEventArgs<OzFM> e)
        {
            if (FileBrowser == null) return;

            var Item = e.Item;
            // Searches every node in the browser, not only this node's children, for the node
            // whose item is == the deleted one.
            var node = FileBrowser.AllNode.Find((OzGPC_TreeNode x) =>
            {
                var FBN = x as OzGPC_FileBrowserNode;

                if (FBN != null && FBN.FM == Item)
                {
                    return true;
                }

                return false;
            });

            FileBrowser.ReleaseNode(node);

            FileBrowser.Refresh();
        }

        private void SetOnload()
        {
            // Open nodes emit FileNodeOpen for their toggle image so the client shows them
            // expanded on load; closed nodes clear OnLoad.
            if (_isOpen)
            {
                OnLoad = "FileNodeOpen('" + this.ImgContainer.ID + "');";
                return;
            }

            OnLoad = string.Empty;
        }

        public override void IndexB(OzHttpRequestParams requestParams)
        {
            // A Device node with an empty OnLoad still has a FileNodeOpen call added to this
            // request's onload scripts.
            if (FM != null && FM.Type == OzFM_ItemType.Device && string.IsNullOrEmpty(OnLoad))
            {
                requestParams.OnLoads.Add("FileNodeOpen('" + this.ImgContainer.ID + "');");
            }

            // A node whose path is in the session list is marked open again, so expanded folders
            // are restored when the tree is rendered.
            if (isNodeOpenedInSession(requestParams) && !_isOpen)
            {
                _isOpen = true;
                SetOnload();
            }
        }

        private bool isNodeOpenedInSession(OzHttpRequestParams r)
        {
            if (FM == null) return false;

            object openedNodes;
            // Missing session data, or data that is not a List<string>, counts as not opened.
            if (!r.Session.GetSessionData(SessionDataName_OpenedNodes, out openedNodes)) return false;

            var openedNodeList = openedNodes as List<string>;
            if (openedNodeList == null) return false;

            return openedNodeList.Contains(FM.AbsolutePath);
        }

        private void saveNodeStateToSession(OzHttpRequestParams r)
        {
            if (FM == null) return;

            var path = FM.AbsolutePath;

            object openedNodes;
            // With no list yet, a close has nothing to remove and returns; an open starts a new
            // list.
            if (!r.Session.GetSessionData(SessionDataName_OpenedNodes, out openedNodes))
            {
                if (!_isOpen) return;

                openedNodes = new List<string>();
            }

            var openedNodeList = openedNodes as List<string>;
            if (openedNodeList == null) return;

            if (_isOpen) openedNodeList.Add(path);
            else openedNodeList.Remove(path);

            // The list is written back in both cases, which also stores a newly created list.
            r.Session.AddOrUpdateSessionData(SessionDataName_OpenedNodes, openedNodeList);
        }

        /// <summary>
        /// Opens the node of a path.
        /// </summary>
        public bool OpenNode(string path)
        {
            // Returns false when the node is disposed, has no content, or its item fails
            // IsSubPathOf for the path, so the caller tries the next sibling. Otherwise it creates
            // children on demand, opens itself, and either stops on an exact path match or lets
            // the first child that accepts the path continue the descent.
            if (IsDisposed || Content == null) return false;

            if (!FM.IsSubPathOf(path)) return false;

            if (Content.Count == 0) AddSubNodes(0);

            // No request params are passed, so this opening is not recorded in the session.
            OpenCloseNode(true);

            if (FM.IsPathEqualWith(path)) return true;

            foreach (var node in Content)
            {
                var treeNode = node as OzGPC_FileBrowserNode;
                if (treeNode != null && treeNode.OpenNode(path))
                {
                    break;
                }
            }

            return true;
        }

        /// <summary>
        /// Closes the node of a path.
        /// </summary>
        public bool CloseNode(string path)
        {
            if (!FM.IsSubPathOf(path)) return false;

            // Each node on the path is closed through OpenCloseNode(false), which closes its whole
            // subtree and refreshes the browser.
            OpenCloseNode(false);

            if (FM.IsPathEqualWith(path)) return true;

            foreach (var node in Content)
            {
                var treeNode = node as OzGPC_FileBrowserNode;
                if (treeNode != null && treeNode.CloseNode(path))
                {
                    break;
                }
            }

            return true;
        }

        public override string ToString()
        {
            return "FileBrowserNode, " + (FileName ?? "{FileName}");
        }

        public override void Dispose()
        {
            if (IsDisposed) return;

            lock (SYNC)
            {
                // The check is repeated inside the lock for a caller that waited while another
                // thread was disposing.
                if (IsDisposed) return;

                if (FM != null)
                {
                    // Unsubscribing stops the item's add and delete events from reaching this node
                    // after disposal.
                    FM.OnItemAdded -= FM_OnItemAdded;
                    FM.OnItemDeleted -= FM_OnItemDeleted;
                }

                base.Dispose();
            }
        }
    }
}
