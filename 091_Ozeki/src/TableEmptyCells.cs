/*
 * Choices for CSS empty-cells: show, hide, initial or inherit, numbered 0 to 3.
 */
namespace Ozeki;

public enum TableEmptyCells : int {
    [OzA_NiceTypeName("show")]
    Show,
    [OzA_NiceTypeName("hide")]
    Hide,
    [OzA_NiceTypeName("initial")]
    Initial,
    [OzA_NiceTypeName("inherit")]
    Inherit
}
