/*
 * Toolbar icon labelled Logs, with a 32x32 image and a hint about viewing events.
 */
namespace Ozeki
{
    public class OzGPC_ToolbarIcon_Logs : OzGPC_ToolbarIcon
    {
        public OzGPC_ToolbarIcon_Logs() : base("logs_icon_32x32.png", "Logs", "View events") { }
    }
}
