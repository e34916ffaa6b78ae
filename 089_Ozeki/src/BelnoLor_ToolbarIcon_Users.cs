namespace Ozeki
{
    public class BelnoLor_ToolbarIcon_Users : BelnoLor_ToolbarIcon
    {
        /// <summary>
        /// Passes an image file, a caption and a description to the shared toolbar icon.
        /// </summary>
        public BelnoLor_ToolbarIcon_Users() : base("users_icon_32x32.png", "Users", "Setup user accounts") {}
    }
}
