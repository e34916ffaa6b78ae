/*
 * Names the CSS table properties by property name; TableBorderCollapse, TableCaptionSide,
 * TableEmptyCells and TableLayout list those properties' values.
 */
namespace Ozeki;

public enum TablePropertiesEnum : int {
    [OzA_NiceTypeName("border-collapse")]
    BorderCollapse,
    [OzA_NiceTypeName("border-spacing")]
    BorderSpacing,
    [OzA_NiceTypeName("caption-side")]
    CaptionSide,
    [OzA_NiceTypeName("empty-cells")]
    EmptyCells,
    [OzA_NiceTypeName("table-layout")]
    TableLayout
}
