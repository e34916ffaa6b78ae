namespace Ozeki
{
    public class BelnoLor_ToolbarIcon_Settings : BelnoLor_ToolbarIcon
    {
        /// <summary>
        /// This icon uses an SVG file rather than a 32x32 PNG like the others.
        /// </summary>
        public BelnoLor_ToolbarIcon_Settings() : base("settings_icon.svg", "Settings", "Configure your system") {}
    }
}
