/*
 * Toolbar icon labelled Users, with a 32x32 image and a hint about account setup.
 */
namespace Ozeki
{
    public class OzGPC_ToolbarIcon_Users : OzGPC_ToolbarIcon
    {
        public OzGPC_ToolbarIcon_Users() : base("users_icon_32x32.png", "Users", "Setup user accounts") {}
    }
}
