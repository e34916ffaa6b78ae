/*
 * Byte-sized cluster event kinds, each with a readable display name given by its attribute.
 */
namespace Ozeki
{
    public enum OzClusterEvent : byte
    {
        [OzA_NiceTypeName("Server Down")]
        ServerDown = 0,
        [OzA_NiceTypeName("Server Up")]
        ServerUp = 1,
        [OzA_NiceTypeName("File sync error")]
        FileSyncError = 2
    }
}
