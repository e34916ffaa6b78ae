/*
 * Builds the file manager's navigation tree from one root item and passes clicks on its nodes to
 * the home page. The constructor creates one main node for the root, already open, and that node
 * fills in everything below it recursively. Only after that is the drag-and-drop start script
 * stored in OnLoad, replacing the empty value Init set. Clicks on device, drive, directory and
 * recents nodes make the home page navigate there. Refresh sets a flag so the next IsDirty call
 * takes its result from GetDirty. OpenNode and CloseNode pass a path to each top-level node until
 * one claims it.
 */
using System;
using System.Collections.Generic;

namespace Ozeki
{
    public class OzGPC_FileBrowser : OzGPC_Treeviewer
    {
        /// <summary>
        /// CSS class names shared with the client script through the InitFileDragAndDrop call;
        /// nodes put them on their titles to mark what can be dragged and where it can be dropped.
        /// </summary>
        public const string DraggableNodeClass = "OzFileNodeDraggable";
        public const string DroppableNodeClass = "OzFileNodeDroppable";
        public const string DraggableRecentFileClass = "OzRecentFileDraggable";

        /// <summary>
        /// Item whose node title last received a ContextMenuSelect action; context menu operations
        /// read it as the selected file.
        /// </summary>
        public OzFM LastContextItem;

        protected Page_FileManager_Home Home;
        private OzFM _root;

        /// <summary>
        /// Set by Refresh and cleared by the next IsDirty call, so one refresh makes only that one
        /// IsDirty call skip the base check.
        /// </summary>
        private bool _isRefresh;

        protected override List<OzHtmlHead> HeadElements()
        {
            var result = base.HeadElements();

            result.Add(new OzHtmlHead_CSS("FileBrowserTree.css"));
            result.Add(new OzHtmlHead_Script("FileBrowserTree.js"));

            return result;
        }

        public OzGPC_FileBrowser(Page_FileManager_Home home, OzFM root)
        {
            Home = home;
            _root = root;

            // Init must run first because it ends by clearing OnLoad; a drag-and-drop script set
            // before it would be wiped out.
            Init();
            InitDragAndDrop(Home);
        }

        private void Init()
        {
            AddClass("FileBrowserTree");
            IsNumberEnabled = false;

            AddNodes();

            OnLoad = string.Empty;
        }

        private void AddNodes()
        {
            var mainNode = CreateFileManagerNode(_root);
            AddMainNode(mainNode);

            if (mainNode != null)
            {
                // A limit of 0 means no limit, and each child node expands its own children in
                // turn, so the whole tree under the root is built up front.
                mainNode.AddSubNodes(0);
            }
        }

        private void InitDragAndDrop(Page_FileManager_Home home)
        {
            // The browser ID, home ID and class names go in as single-quoted JavaScript string
            // arguments.
            OnLoad = "InitFileDragAndDrop('" + this.ID + "', '" + home.ID + "', '" + DraggableNodeClass + "', '" + DroppableNodeClass + "');";
        }

        protected OzGPC_FileBrowserNode CreateFileManagerNode(OzFM fm)
        {
            // A null root gives no main node, and AddNodes then skips the subnode expansion.
            if (fm == null) return null;

            return new OzGPC_FileBrowserNode(this, fm, true);
        }

        protected override void Node_OnNodeClicked(object sender, NodeClickedArgs e)
        {
            // Without a home page there is nowhere to navigate, so clicks are ignored; clicks on
            // nodes of other types are ignored as well.
            if (Home == null) return;

            var fbNode = e.Node as OzGPC_FileBrowserNode;
            if (fbNode == null) return;

            HandleNodeClicked(fbNode.FM, e.Request);
        }

        /// <summary>
        /// Files and recent files fall through the switch and do nothing here; subclasses override
        /// this method to handle them.
        /// </summary>
        protected virtual void HandleNodeClicked(OzFM fm, OzHttpRequestParams r)
        {
            if (fm == null) return;

            switch (fm.Type)
            {
                case OzFM_ItemType.Device:
                case OzFM_ItemType.Drive:
                case OzFM_ItemType.Directory:
                case OzFM_ItemType.RecentsDirectory:
                    Home.NavigateToDirectory(fm, r);
                    break;
            }
        }

        public override bool IsDirty(OzHttpRequestParams request, out object dirty)
        {
            // After a Refresh the base dirty check is skipped once: GetDirty supplies the whole
            // state, and dirty is reported only when it returned something.
            if (_isRefresh)
            {
                _isRefresh = false;
                dirty = GetDirty(request);
                return dirty != null;
            }

            return base.IsDirty(request, out dirty);
        }

        public override void Refresh()
        {
            _isRefresh = true;
            base.Refresh();
        }

        public void OpenNode(string path)
        {
            // Stops at the first top-level node that accepts the path, because that node opens the
            // rest of the chain below it itself.
            foreach (var node in Nodes)
            {
                var treeNode = node as OzGPC_FileBrowserNode;
                if (treeNode != null && treeNode.OpenNode(path))
                {
                    break;
                }
            }
        }

        public void CloseNode(string path)
        {
            foreach (var node in Nodes)
            {
                var treeNode = node as OzGPC_FileBrowserNode;
                if (treeNode != null && treeNode.CloseNode(path))
                {
                    break;
                }
            }
        }
    }
}
