/*
 * Choices for CSS text-align-last; Auto is 0, so a default-initialised value means auto. Numbers
 * are implicit, so inserting a member shifts every later value.
 */
namespace Ozeki;

public enum TextAlignLast : int {
    [OzA_NiceTypeName("auto")]
    Auto,
    [OzA_NiceTypeName("left")]
    Left,
    [OzA_NiceTypeName("right")]
    Right,
    [OzA_NiceTypeName("center")]
    Center,
    [OzA_NiceTypeName("justify")]
    Justify,
    [OzA_NiceTypeName("start")]
    Start,
    [OzA_NiceTypeName("end")]
    End,
    [OzA_NiceTypeName("initial")]
    Initial,
    [OzA_NiceTypeName("inherit")]
    Inherit
}
