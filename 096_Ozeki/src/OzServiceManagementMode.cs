/*
 * Service actions stored as a byte, with None as the zero default.
 */
namespace Ozeki
{
    public enum OzServiceManagementMode : byte
    {
        None,

        Install,
        Uninstall,

        Start,
        Stop
    }
}
