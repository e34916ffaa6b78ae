/*
 * Signed-byte store modes where ClientSide is 0, so a default value means ClientSide.
 */
namespace Ozeki;

public enum OzContentStoreMode : sbyte
{
    [OzA_NiceTypeName("serverside")]
    ServerSide = 1,
    [OzA_NiceTypeName("clientside")]
    ClientSide = 0
}
