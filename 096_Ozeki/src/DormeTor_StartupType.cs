/*
 * Three start-up choices stored as a byte, with Automatic as the zero default.
 */
namespace Ozeki
{
    public enum DormeTor_StartupType : byte
    {
        Automatic,
        Manual,
        Disabled
    }
}
