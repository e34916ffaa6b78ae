/*
 * Choices for CSS text-decoration-style, Solid (0) through Wavy (4), then the keywords initial (5)
 * and inherit (6).
 */
namespace Ozeki;

public enum TextDecorationStyle : int {
    [OzA_NiceTypeName("solid")]
    Solid,
    [OzA_NiceTypeName("double")]
    Double,
    [OzA_NiceTypeName("dotted")]
    Dotted,
    [OzA_NiceTypeName("dashed")]
    Dashed,
    [OzA_NiceTypeName("wavy")]
    Wavy,
    [OzA_NiceTypeName("initial")]
    Initial,
    [OzA_NiceTypeName("inherit")]
    Inherit
}
