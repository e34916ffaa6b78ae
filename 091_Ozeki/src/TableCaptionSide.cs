/*
 * Choices for CSS caption-side, from Top (0) to Inherit (3), keywords as display text.
 */
namespace Ozeki;

public enum TableCaptionSide : int {
    [OzA_NiceTypeName("top")]
    Top,
    [OzA_NiceTypeName("bottom")]
    Bottom,
    [OzA_NiceTypeName("initial")]
    Initial,
    [OzA_NiceTypeName("inherit")]
    Inherit
}
