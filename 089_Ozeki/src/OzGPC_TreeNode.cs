using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// A node of a tree view: its title (with an optional number) and its child nodes.
    /// </summary>
    public class OzGPC_TreeNode : OzGPC_List
    {
        public OzGPC_Label Title { get; private set; }
        public OzGPC_Label Number { get; private set; }
        public OzGPC_List TitleAndNumber { get; private set; }
        public OzGPC_List Children { get; private set; }
        public OzNodeType NodeType { get; private set; }
        public OzGPC_TreeNode ParentNode { get; internal set; }

        /// <summary>
        /// The open/close arrow in front of the title.
        /// </summary>
        public OzGPC_Container ImgContainer { get; private set; }

        /// <summary>
        /// The child nodes, in their order on the page.
        /// </summary>
        public List<OzGPC> Content
        {
            get { return Children.Model.Items; }
        }

        /// <summary>
        /// A node whose header the subclass fills (CreateTitleAndNumber); open shows its children.
        /// </summary>
        public OzGPC_TreeNode(OzNodeType nodeType, bool isOpen) : this("", nodeType)
        {
            if (isOpen)
                AddClass("TreeNodeOpen");
        }

        public OzGPC_TreeNode(string title, OzNodeType nodeType = OzNodeType.Simple)
        {
            NodeType = nodeType;
            Orientation = OzListItemType.Vertical;
            AddClass("TreeNode");

            Title = new OzGPC_Label(title);
            Title.AddClass("TreeNodeTitle");
            Number = new OzGPC_Label("");
            Number.AddClass("TreeNodeNumber");
            ImgContainer = new OzGPC_Container();
            ImgContainer.AddClass("TreeNodeArrow");
            TitleAndNumber = CreateTitleAndNumber();
            TitleAndNumber.AddClass("TreeNodeHeader");
            TitleAndNumber.Add(ImgContainer);
            TitleAndNumber.Add(Title);
            TitleAndNumber.Add(Number);
            TitleAndNumber.JS.Script.InitScript(OzScriptType.OnClick, "clientAction('" + ID + "', 'ca=OnNodeClicked'); event.stopPropagation();");

            Children = new OzGPC_List { Orientation = OzListItemType.Vertical };
            Children.AddClass("TreeNodeChildren");

            Add(TitleAndNumber);
            Add(Children);
        }

        /// <summary>
        /// The header row that holds the arrow, the title and the number.
        /// </summary>
        protected virtual OzGPC_List CreateTitleAndNumber()
        {
            return new OzGPC_List { Orientation = OzListItemType.Horizontal };
        }

        public void AddChild(OzGPC_TreeNode node)
        {
            node.ParentNode = this;
            Children.Add(node);
            Number.Text = Children.Count.ToString();
        }
    }
}
