/*
 * Choices for CSS text-decoration; member names use an underscore where the CSS keyword has a
 * hyphen, as Line_Through shows with line-through.
 */
namespace Ozeki;

public enum TextDecoration : int {
    [OzA_NiceTypeName("none")]
    None,
    [OzA_NiceTypeName("underline")]
    Underline,
    [OzA_NiceTypeName("overline")]
    Overline,
    [OzA_NiceTypeName("line-through")]
    Line_Through,
    [OzA_NiceTypeName("initial")]
    Initial,
    [OzA_NiceTypeName("inherit")]
    Inherit
}
