using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    /// <summary>
    /// A tree of nodes; a click on a node's title raises OnNodeClicked.
    /// </summary>
    public class OzGPC_Treeviewer : OzGPC_List
    {
        private readonly List<OzGPC_TreeNode> _allNodes = new List<OzGPC_TreeNode>();
        private readonly OzContentStoreMode _mode;

        public event EventHandler<NodeClickedArgs> OnNodeClicked;

        protected override List<OzHtmlHead> HeadElements()
        {
            List<OzHtmlHead> list = base.HeadElements();
            list.Add(new OzHtmlHead_CSS("Treeviewer/Treeviewer.css"));
            list.Add(new OzHtmlHead_Script("Treeviewer/TreeviewerBase.js"));
            return list;
        }

        public OzGPC_Treeviewer(OzContentStoreMode mode = OzContentStoreMode.ClientSide)
        {
            _mode = mode;
            Orientation = OzListItemType.Vertical;
            AddClass("Treeviewer");
        }

        public OzGPC_Treeviewer(string id, OzContentStoreMode mode = OzContentStoreMode.ClientSide) : this(mode)
        {
            ID = id;
        }

        /// <summary>
        /// Shows the number of child nodes beside each title.
        /// </summary>
        public bool IsNumberEnabled { get; set; } = true;

        public List<OzGPC_TreeNode> AllNode
        {
            get
            {
                lock (_allNodes)
                    return _allNodes.ToList();
            }
        }

        /// <summary>
        /// The main nodes (those without a parent).
        /// </summary>
        public List<OzGPC_TreeNode> Nodes
        {
            get
            {
                lock (_allNodes)
                    return _allNodes.Where(x => x.ParentNode == null).ToList();
            }
        }

        public void InsertMainNode(OzGPC_TreeNode node, int index)
        {
            if (node == null)
                return;
            register(node);
            Insert(index, node);
        }

        /// <summary>
        /// Takes the node with its subtree out of the tree and disposes it.
        /// </summary>
        public void ReleaseNode(OzGPC_TreeNode node)
        {
            if (node == null)
                return;
            lock (_allNodes)
                _allNodes.RemoveAll(x => x == node || isBelow(x, node));
            if (node.ParentNode != null)
                node.ParentNode.Children.Remove(node);
            else
                Remove(node);
        }

        private static bool isBelow(OzGPC_TreeNode x, OzGPC_TreeNode node)
        {
            for (OzGPC_TreeNode p = x.ParentNode; p != null; p = p.ParentNode)
                if (p == node)
                    return true;
            return false;
        }

        /// <summary>
        /// A click on a node's title; raises OnNodeClicked.
        /// </summary>
        protected virtual void Node_OnNodeClicked(object sender, NodeClickedArgs e)
        {
            OnNodeClicked?.Invoke(sender, e);
        }

        public void AddMainNode(OzGPC_TreeNode node)
        {
            if (node == null)
                return;
            register(node);
            Add(node);
        }

        /// <summary>
        /// Adds a node under a parent; without a parent it becomes a main node.
        /// </summary>
        public void AddSubNode(OzGPC_TreeNode node, OzGPC_TreeNode parent)
        {
            if (node == null)
                return;
            if (parent == null)
            {
                AddMainNode(node);
                return;
            }
            register(node);
            parent.AddChild(node);
        }

        /// <summary>
        /// Puts newNode in the place of oldNode (a main node or a sub node); the nodes under
        /// oldNode leave the tree with it.
        /// </summary>
        public void ChangeNode(OzGPC_TreeNode newNode, OzGPC_TreeNode oldNode)
        {
            if (newNode == null || oldNode == null)
                return;
            lock (_allNodes)
                _allNodes.RemoveAll(x => x == oldNode || isUnder(x, oldNode));
            register(newNode);
            OzGPC_TreeNode parent = oldNode.ParentNode;
            newNode.ParentNode = parent;
            if (parent == null)
                Replace(oldNode, newNode);
            else
                parent.Children.Replace(oldNode, newNode);
        }

        private static bool isUnder(OzGPC_TreeNode node, OzGPC_TreeNode ancestor)
        {
            for (OzGPC_TreeNode p = node.ParentNode; p != null; p = p.ParentNode)
                if (p == ancestor)
                    return true;
            return false;
        }

        /// <summary>
        /// Opens the first main node, showing its children.
        /// </summary>
        public void OpenFirstNode()
        {
            OzGPC_TreeNode first;
            lock (_allNodes)
                first = _allNodes.FirstOrDefault(x => x.ParentNode == null);
            if (first == null)
                return;
            first.AddClass("TreeNodeOpen");
            first.Refresh();
        }

        /// <summary>
        /// Opens the main node at the index (in the order the main nodes were added).
        /// </summary>
        public void OpenNode(int index)
        {
            OzGPC_TreeNode node;
            lock (_allNodes)
                node = _allNodes.Where(x => x.ParentNode == null).ElementAtOrDefault(index);
            if (node == null)
                return;
            node.AddClass("TreeNodeOpen");
            node.Refresh();
        }

        /// <summary>
        /// Marks the node as the active one (class TreeNodeActive), taking the mark off the others.
        /// </summary>
        public void SetActiveNode(OzGPC_TreeNode node)
        {
            List<OzGPC_TreeNode> nodes;
            lock (_allNodes)
                nodes = _allNodes.ToList();
            foreach (OzGPC_TreeNode n in nodes)
            {
                if (n != node && n.HasClass("TreeNodeActive"))
                {
                    n.RemoveClass("TreeNodeActive");
                    n.Refresh();
                }
            }
            node.AddClass("TreeNodeActive");
            node.Refresh();
        }

        private void register(OzGPC_TreeNode node)
        {
            node.NumberLabel.Visible = IsNumberEnabled;
            lock (_allNodes)
                _allNodes.Add(node);
        }

        /// <summary>
        /// The nodes' clicks arrive here because their IDs are not on the page separately.
        /// </summary>
        public override bool IndexAjax_UpdateRequestedByID(OzHttpRequestParams r)
        {
            OzGPC_TreeNode node;
            lock (_allNodes)
                node = _allNodes.FirstOrDefault(x => x.ID == r?.GPCID);
            if (node != null && r.TryGetParam("ca", out string ca) && ca == "OnNodeClicked")
            {
                Node_OnNodeClicked(this, new NodeClickedArgs(node, r));
                return true;
            }
            return base.IndexAjax_UpdateRequestedByID(r);
        }

        public override void Dispose()
        {
            if (IsDisposed)
                return;
            lock (_allNodes)
                _allNodes.Clear();
            base.Dispose();
        }
    }
}
