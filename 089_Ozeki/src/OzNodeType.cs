/*
 * Node kinds: Simple at 0 and Endpoint at 1, labeled in lower case.
 */
namespace Ozeki;

public enum OzNodeType : byte
{
    [OzA_NiceTypeName("simple")]
    Simple = 0,
    [OzA_NiceTypeName("endpoint")]
    Endpoint = 1
}
