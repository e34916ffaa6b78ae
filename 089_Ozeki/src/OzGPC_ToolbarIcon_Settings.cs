/*
 * Toolbar icon labelled Settings, with an SVG image and a hint about configuring the system.
 */
namespace Ozeki
{
    public class OzGPC_ToolbarIcon_Settings : OzGPC_ToolbarIcon
    {
        public OzGPC_ToolbarIcon_Settings() : base("settings_icon.svg", "Settings", "Configure your system") {}
    }
}
