namespace Ozeki
{
    /// <summary>
    /// Event data for a tree-node click; carries the clicked node alongside the request passed to
    /// the base args.
    /// </summary>
    public class NodeClickedArgs : OzAjaxUpdateArgs
    {
        /// <summary>
        /// Node object that was clicked
        /// </summary>
        public OzGPC_TreeNode Node { get; private set; }
        /// <summary>
        /// Constructor for NodeClickedArgs
        /// config.Request should not be null! (unless for some reason you want no http request)
        /// </summary>
        public NodeClickedArgs(OzGPC_TreeNode node, OzHttpRequestParams request) : base(request)
        {
            Node = node;
        }
    }
}
