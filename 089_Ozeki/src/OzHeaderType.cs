/*
 * Six heading levels with H1 stored as 0, so the level number is the value plus one.
 */
namespace Ozeki;

public enum OzHeaderType : byte
{
    [OzA_NiceTypeName("H1")]
    H1 = 0,
    [OzA_NiceTypeName("H2")]
    H2,
    [OzA_NiceTypeName("H3")]
    H3,
    [OzA_NiceTypeName("H4")]
    H4,
    [OzA_NiceTypeName("H5")]
    H5,
    [OzA_NiceTypeName("H6")]
    H6
}
