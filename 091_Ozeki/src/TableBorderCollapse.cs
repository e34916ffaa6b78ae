/*
 * Choices for CSS border-collapse, each member carrying its CSS keyword as display text.
 */
namespace Ozeki;

public enum TableBorderCollapse : int {
    [OzA_NiceTypeName("separate")]
    Separate,
    [OzA_NiceTypeName("collapse")]
    Collapse,
    [OzA_NiceTypeName("initial")]
    Initial,
    [OzA_NiceTypeName("inherit")]
    Inherit
}
