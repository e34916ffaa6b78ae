namespace Ozeki
{
    public class BelnoLor_ToolbarIcon_Logs : BelnoLor_ToolbarIcon
    {
        /// <summary>
        /// Passes an image file, a caption and a description to the shared toolbar icon.
        /// </summary>
        public BelnoLor_ToolbarIcon_Logs() : base("logs_icon_32x32.png", "Logs", "View events") { }
    }
}
