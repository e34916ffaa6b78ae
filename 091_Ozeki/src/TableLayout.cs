/*
 * Choices for CSS table-layout: auto, fixed, initial or inherit, numbered 0 to 3.
 */
namespace Ozeki;

public enum TableLayout : int {
    [OzA_NiceTypeName("auto")]
    Auto,
    [OzA_NiceTypeName("fixed")]
    Fixed,
    [OzA_NiceTypeName("initial")]
    Initial,
    [OzA_NiceTypeName("inherit")]
    Inherit
}
