/*
 * Choices for CSS word-break, numbered 0 (Normal) to 5 (Inherit), underscores showing as hyphens.
 */
namespace Ozeki;

public enum TextWordBreak : int {
    [OzA_NiceTypeName("normal")]
    Normal,
    [OzA_NiceTypeName("break-all")]
    Break_All,
    [OzA_NiceTypeName("keep-all")]
    Keep_All,
    [OzA_NiceTypeName("break-word")]
    Break_Word,
    [OzA_NiceTypeName("initial")]
    Initial,
    [OzA_NiceTypeName("inherit")]
    Inherit
}
