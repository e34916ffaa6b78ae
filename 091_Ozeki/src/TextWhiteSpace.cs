/*
 * Choices for CSS white-space; Pre_Line and Pre_Wrap show as pre-line and pre-wrap and are
 * numbered 3 and 4.
 */
namespace Ozeki;

public enum TextWhiteSpace : int {
    [OzA_NiceTypeName("normal")]
    Normal,
    [OzA_NiceTypeName("nowrap")]
    Nowrap,
    [OzA_NiceTypeName("pre")]
    Pre,
    [OzA_NiceTypeName("pre-line")]
    Pre_Line,
    [OzA_NiceTypeName("pre-wrap")]
    Pre_Wrap,
    [OzA_NiceTypeName("initial")]
    Initial,
    [OzA_NiceTypeName("inherit")]
    Inherit
}
