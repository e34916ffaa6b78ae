/*
 * Two index positions: UPPER labeled SUP, LOWER labeled SUB.
 */
namespace Ozeki;

public enum IndexTagType : byte
{
    [OzA_NiceTypeName("SUP")]
    UPPER = 0,
    [OzA_NiceTypeName("SUB")]
    LOWER
}
