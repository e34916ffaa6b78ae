/*
 * Toolbar icon labelled Compose, with the new-document image and a hint about new content.
 */
namespace Ozeki
{
    public class OzGPC_ToolbarIcon_Compose : OzGPC_ToolbarIcon
    {
        public OzGPC_ToolbarIcon_Compose() : base("newdoc_icon_32x32.png", "Compose", "Create new content") {}
    }
}
