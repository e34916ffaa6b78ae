/*
 * Horizontal, gap-free list used as a file tree node's title. When the client sends
 * ca=ContextMenuSelect, it tells the owning node, which records its item as the browser's last
 * context item; other actions are ignored.
 */
namespace Ozeki
{
    public class OzGPC_FileBrowserNode_Title : OzGPC_List
    {
        private OzGPC_FileBrowserNode _node;

        public OzGPC_FileBrowserNode_Title(OzGPC_FileBrowserNode node)
        {
            Orientation = OzListItemType.Horizontal;
            ItemDistance = "0";
            _node = node;
        }

        public override void OnClientActionReceived(OzHttpRequestParams request)
        {
            string CA;
            if (!request.RequestParamList.TryGetValue("ca", out CA)) return;

            if (CA == "ContextMenuSelect")
            {
                if (_node != null)
                {
                    _node.ContextMenuSelect();
                }
            }
        }
    }
}
