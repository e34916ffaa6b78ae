/*
 * Start modes a Windows service can use, chosen in forms.
 */
namespace Ozeki
{
    public enum OzServiceStartMode
    {
        Automatic = 2,
        Manual = 3,
        Disabled = 4
    }
}
