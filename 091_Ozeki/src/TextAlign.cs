/*
 * Choices for CSS text-align, numbered 0 (Left) to 5 (Inherit), with keywords as display text.
 */
namespace Ozeki;

public enum TextAlign : int {
    [OzA_NiceTypeName("left")]
    Left,
    [OzA_NiceTypeName("right")]
    Right,
    [OzA_NiceTypeName("center")]
    Center,
    [OzA_NiceTypeName("justify")]
    Justify,
    [OzA_NiceTypeName("initial")]
    Initial,
    [OzA_NiceTypeName("inherit")]
    Inherit
}
