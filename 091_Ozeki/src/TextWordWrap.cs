/*
 * Choices for CSS word-wrap: normal, break-word, initial or inherit, numbered 0 to 3.
 */
namespace Ozeki;

public enum TextWordWrap : int {
    [OzA_NiceTypeName("normal")]
    Normal,
    [OzA_NiceTypeName("break-word")]
    Break_Word,
    [OzA_NiceTypeName("initial")]
    Initial,
    [OzA_NiceTypeName("inherit")]
    Inherit
}
