/*
 * Choices for CSS text-transform, None (0) to Lowercase (3), then initial and inherit.
 */
namespace Ozeki;

public enum TextTransform : int {
    [OzA_NiceTypeName("none")]
    None,
    [OzA_NiceTypeName("capitalize")]
    Capitalize,
    [OzA_NiceTypeName("uppercase")]
    Uppercase,
    [OzA_NiceTypeName("lowercase")]
    Lowercase,
    [OzA_NiceTypeName("initial")]
    Initial,
    [OzA_NiceTypeName("inherit")]
    Inherit
}
