/*
 * Choices for the CSS perspective property, Length (0) to Inherit (3), keywords as display text.
 */
namespace Ozeki;

public enum PerspectiveEnum : int {
    [OzA_NiceTypeName("length")]
    Length,
    [OzA_NiceTypeName("none")]
    None,
    [OzA_NiceTypeName("initial")]
    Initial,
    [OzA_NiceTypeName("inherit")]
    Inherit
}
