/*
 * Builds a help page with a navigation tree beside a content container. Clicking a tree node swaps
 * the container's content to a view that was built in advance. The constructor order matters: the
 * introduction view, the tree and the container must exist before any nodes are added, because the
 * node helpers write into _treeViewHelp. AddTreeNode_ExampleCodes also fills the two code viewers
 * that the click handler assigns later. The click handler finds a node by comparing its title text
 * with the shared title constants. Dispose detaches the click handler and disposes the tree, the
 * container and both code viewers.
 */
using System.IO;

namespace Ozeki
{
    public class OzGPC_Help_FileExchange : OzGPC_List_FullWidth
    {
        /// <summary>
        /// These titles are shown as node labels and are also the switch keys in
        /// TreeView_OnNodeClicked. Renaming one changes both the label and which case matches.
        /// </summary>
        private const string IntroductionNodeTitle = "Introduction";
        private const string ServerTreeNodeTitle = "External server";
        private const string PHPTreeNodeTitle = "PHP server code";
        private const string ASPTreeNodeTitle = "ASP server code";

        private OzGPC_TreeViewAutoExpand    _treeViewHelp;
        private OzGPC_Container             _treeViewHelpContent;
        private OzGPC_CodeEditor            _phpCode;
        private OzGPC_CodeEditor            _asp;
        /// <summary>
        /// Holds the HTML introduction built by CreateIntroduction. It becomes the container's
        /// content only when the Introduction node is clicked.
        /// </summary>
        private OzGPC                       _introduction;

        public OzGPC_Help_FileExchange()
        {
            // These three calls must run before the node helpers below, which dereference
            // _treeViewHelp and _treeViewHelpContent indirectly through the click handler.
            CreateIntroduction();
            CreateTreeView();
            CreateTreeViewHelpContainer();

            AddTreeNode_Intorduction();
            AddTreeNode_ExternalServer();

            // Horizontal list that places the tree first and the content container second, 10px
            // apart.
            OzGPC_List HelpLayoutList = new OzGPC_List
            {
                Orientation = OzListItemType.Horizontal,
                ItemDistance = "10px",
                IsResponsive = true,
            };
            HelpLayoutList.Add(_treeViewHelp);
            HelpLayoutList.Add(_treeViewHelpContent);

            Add(HelpLayoutList);
        }

        private void AddTreeNode_Intorduction()
        {
            OzGPC_TreeNode introductionNode = new OzGPC_TreeNode(IntroductionNodeTitle, OzNodeType.Simple);
            _treeViewHelp.AddMainNode(introductionNode);
            // The introduction node is marked as the active node right after it becomes the first
            // main node.
            _treeViewHelp.SetActiveNode(introductionNode);
        }

        private void AddTreeNode_ExternalServer()
        {
            OzGPC_TreeNode externalTreeNode = new OzGPC_TreeNode(ServerTreeNodeTitle, OzNodeType.Simple);
            _treeViewHelp.AddMainNode(externalTreeNode);

            // The Endpoint nodes hang under the External server node. Their titles select the PHP
            // or ASP code viewer in the click handler.
            OzGPC_TreeNode PHP = new OzGPC_TreeNode(PHPTreeNodeTitle, OzNodeType.Endpoint);
            _treeViewHelp.AddSubNode(PHP, externalTreeNode);

            OzGPC_TreeNode ASP = new OzGPC_TreeNode(ASPTreeNodeTitle, OzNodeType.Endpoint);
            _treeViewHelp.AddSubNode(ASP, externalTreeNode);

            // The viewers are built here, so _phpCode and _asp already exist when a click assigns
            // them as content.
            AddTreeNode_ExampleCodes();
        }

        private void CreateTreeViewHelpContainer()
        {
            _treeViewHelpContent = new OzGPC_Container();
            _treeViewHelpContent.CSS.Box.Width = "100%";
            _treeViewHelpContent.CSS.Box.Height = "100%";
            // Flex 1 lets the content container take the space the tree leaves in the horizontal
            // layout.
            _treeViewHelpContent.CSS.Box.Flex = "1";
            _treeViewHelpContent.CSS.Box.Display = BoxDisplay.Block;
            _treeViewHelpContent.CSSUpdate();
        }

        private void AddTreeNode_ExampleCodes()
        {
            // Each viewer loads an embedded example file and is read-only. If the resource is
            // missing, ExampleCodeReader returns null and null becomes the editor value.
            _phpCode = new OzGPC_CodeEditor(SolvaVexSyntax.PHP);
            _phpCode.Value = ExampleCodeReader("example.php");
            _phpCode.TextArea.IsReadOnly = true;
            _phpCode.CSS.Box.Width = "100%";
            _phpCode.CSS.Box.Height = "100%";
            _phpCode.CSSUpdate();

            // The ASP example is highlighted with the C# syntax mode.
            _asp = new OzGPC_CodeEditor(SolvaVexSyntax.CSHARP);
            _asp.Value = ExampleCodeReader("example.aspx");
            _asp.TextArea.IsReadOnly = true;
            _asp.CSS.Box.Width = "100%";
            _asp.CSS.Box.Height = "100%";
            _asp.CSSUpdate();
        }

        /// <summary>
        /// Returns the full text of the named embedded resource, or null when the resource manager
        /// has no resource by that name. The reader is disposed after ReadToEnd.
        /// </summary>
        private string ExampleCodeReader(string file)
        {
            if (!OzEmbeddedResourceManager.Instance.TryGetResource(file, out OzEmbeddedResource resource))
            {
                return null;
            }

            using (var reader = new StreamReader(resource.GetStream()))
            {
                return reader.ReadToEnd();
            }
        }

        public override void Dispose()
        {

            // Checked once before the lock and again inside it, so two concurrent callers cannot
            // both run the disposal steps.
            if (IsDisposed) { return; }
            lock (SYNC)
            {
                if (IsDisposed) { return; }

                if (_treeViewHelp != null)
                {
                    // The handler is detached before the tree is disposed, so the tree holds no
                    // reference back to this page.
                    _treeViewHelp.OnNodeClicked -= TreeView_OnNodeClicked;
                    _treeViewHelp.Dispose();
                    _treeViewHelp = null;
                }

                if (_treeViewHelpContent != null)
                {
                    _treeViewHelpContent.Dispose();
                    _treeViewHelpContent = null;
                }

                if (_phpCode != null)
                {
                    _phpCode.Dispose();
                    _phpCode = null;
                }

                if (_asp != null)
                {
                    _asp.Dispose();
                    _asp = null;
                }

                // Base disposal runs last, after the owned controls have been released and nulled.
                base.Dispose();
            }
        }

        private void CreateIntroduction()
        {
            OzGPC_List list = new OzGPC_List();
            // Caps the introduction text at 600px wide.
            list.CSS.Box.MaxWidth = "600px";
            list.CSSUpdate();

            // HTML markup that OzGPC_HtmlRaw renders as written.
            string text =
@"
<H1>How does file exchange work?</H1>
<P>Your P2P chat network is designed to exchange short text messages. Exchanging files through
the same communication channels would reduce the performance and efficiency of text message
delivery. To solve this issue the following method is implemented.</P>

<P>When chat user 'Alice' wants to send a file to chat user 'Bob', her system uploades the file to a file exchange
server, then her system sends a text message to 'Bob' containing the URL 
of the download location. When Bob's system receives this text message containing the URL 
of the download location his system downloads the file and displays it in the chat dialog window.</P>

<H2>How is security handled?</H2>
<P>Your P2P chat network uses Public and Private Keys (PKI) to encrypt messages. If 'Alice' sends a standard text message 
to 'Bob', her system encrypts the message using Bob's public key. Bob will use his private key to decrypt the message.</P>

<P>When file exchange is performed both the file itself and the text message containing the URL 
of the download location is encrypted using Bob's public key.</P>

<H2>What is an external file server?</H2>
<P>When you setup your chat domain you can specify the file exchange server to use. By default the built in file
exchange server of your Ozeki Chat Server is used. If you operate a system with large number of users we encourage you to
setup an independent file exchange server (it requres a Linux Apache system with PHP or a Windows system with ASP) to
take load off your Ozeki Chat Server. Example PHP and ASP code is provided.</P>

<P>To setup you own file exchange server all you have to do is copy the example code to your webserver and specify it's URL
in your chat domain configuration.</P>
";

            list.Add(new OzGPC_HtmlRaw(text));
            _introduction = list;

        }

        private void CreateTreeView()
        {
            _treeViewHelp = new OzGPC_TreeViewAutoExpand();
            _treeViewHelp.IsNumberEnabled = false;
            _treeViewHelp.CSS.Box.Width = "auto";
            _treeViewHelp.CSSUpdate();

            _treeViewHelp.OnNodeClicked += TreeView_OnNodeClicked;
        }

        private void TreeView_OnNodeClicked(object sender, NodeClickedArgs e)
        {
            // Nodes are matched by their title text, not by reference. A title that matches no
            // case leaves the content unchanged, but the container is still refreshed.
            string selectedNodeName = e.Node.Title.Text;
            switch (selectedNodeName)
            {
                case PHPTreeNodeTitle:
                    _treeViewHelpContent.Content = _phpCode; // PHP code layout
                    break;

                case ServerTreeNodeTitle:
                    // Clicking the parent node clears the content and calls OpenNode with a fixed
                    // index.
                    _treeViewHelpContent.Content = null;
                    _treeViewHelp.OpenNode(3);
                    break;

                case ASPTreeNodeTitle:
                    _treeViewHelpContent.Content = _asp; // ASP code layout
                    break;

                case IntroductionNodeTitle:
                    _treeViewHelpContent.Content = _introduction;
                    break;
            }

            // Runs after every case, including an unmatched title, so that the content change is
            // applied.
            _treeViewHelpContent.Refresh();
        }

    }
}
