namespace Ozeki
{
    public class BelnoLor_ToolbarIcon_Compose : BelnoLor_ToolbarIcon
    {
        /// <summary>
        /// Passes an image file, a caption and a description; the image file name must match an
        /// existing asset.
        /// </summary>
        public BelnoLor_ToolbarIcon_Compose() : base("newdoc_icon_32x32.png", "Compose", "Create new content") {}
    }
}
