/*
 * CSS text-overflow choices; unlike the sibling enums, Inherit (2) comes before Initial (3), so
 * the same keyword has a different number here.
 */
namespace Ozeki;

/// <summary>
/// CSS text overflow properties.
/// </summary>
public enum TextOverflow : int {
    [OzA_NiceTypeName("clip")]
    Clip,
    [OzA_NiceTypeName("ellipsis")]
    Ellipsis,
    [OzA_NiceTypeName("inherit")]
    Inherit,
    [OzA_NiceTypeName("initial")]
    Initial,
    [OzA_NiceTypeName("unset")]
    Unset
}
