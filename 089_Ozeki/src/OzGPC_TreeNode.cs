using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// A node of a tree view: its title (with an optional number) and its child nodes.
    /// </summary>
    public class OzGPC_TreeNode : OzGPC_List
    {
        public OzGPC_Label Title { get; private set; }
        /// <summary>
        /// The number shown beside the title: the count of the child nodes unless SetNumber gives
        /// another.
        /// </summary>
        public int Number { get; private set; }
        public OzGPC_Label NumberLabel { get; private set; }
        public OzGPC_List TitleAndNumber { get; private set; }
        public OzGPC_List Children { get; private set; }
        public OzNodeType NodeType { get; private set; }
        public OzGPC_TreeNode ParentNode { get; internal set; }

        public OzGPC_TreeNode(string title, OzNodeType nodeType = OzNodeType.Simple, bool isOpened = false) : this(new OzGPC_Label(title), nodeType, isOpened)
        {
        }

        /// <summary>
        /// A node whose header the subclass fills (CreateTitleAndNumber); open shows its children.
        /// </summary>
        public OzGPC_TreeNode(OzNodeType nodeType, bool isOpen) : this(new OzGPC_Label(""), nodeType, isOpen)
        {
        }

        /// <summary>
        /// A node with the given title label; an opened node shows its children.
        /// </summary>
        public OzGPC_TreeNode(OzGPC_Label title, OzNodeType nodeType, bool isOpened)
        {
            NodeType = nodeType;
            Orientation = OzListItemType.Vertical;
            AddClass("TreeNode");
            if (isOpened)
                AddClass("TreeNodeOpen");

            Title = title;
            Title.AddClass("TreeNodeTitle");
            NumberLabel = new OzGPC_Label("");
            NumberLabel.AddClass("TreeNodeNumber");
            ImgContainer = new OzGPC_Container();
            ImgContainer.AddClass("TreeNodeArrow");
            TitleAndNumber = CreateTitleAndNumber();
            TitleAndNumber.AddClass("TreeNodeHeader");
            TitleAndNumber.Add(ImgContainer);
            TitleAndNumber.Add(Title);
            TitleAndNumber.Add(NumberLabel);
            TitleAndNumber.JS.Script.InitScript(OzScriptType.OnClick, "clientAction('" + ID + "', 'ca=OnNodeClicked'); event.stopPropagation();");

            Children = new OzGPC_List { Orientation = OzListItemType.Vertical };
            Children.AddClass("TreeNodeChildren");

            Add(TitleAndNumber);
            Add(Children);
        }

        public OzGPC_Container ImgContainer { get; private set; }

        /// <summary>
        /// The child nodes, in their order on the page.
        /// </summary>
        public List<OzGPC> Content
        {
            get { return Children.Model.Items; }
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
            SetNumber(Children.Count, false);
        }

        /// <summary>
        /// Shows the number beside the title; with refresh the browsers get it at once.
        /// </summary>
        public void SetNumber(int number, bool refresh)
        {
            Number = number;
            NumberLabel.Text = number.ToString();
            if (refresh)
                NumberLabel.Refresh();
        }
    }
}
