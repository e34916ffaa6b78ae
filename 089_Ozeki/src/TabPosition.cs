/*
 * Five tab placements in a byte; Top and Bottom each have an EmptyContent variant, but Left does
 * not.
 */
namespace Ozeki;

public enum TabPosition : byte
{
    [OzA_NiceTypeName("Top")]
    Top = 0,
    [OzA_NiceTypeName("TopEmptyContent")]
    TopEmptyContent,
    [OzA_NiceTypeName("Bottom")]
    Bottom,
    [OzA_NiceTypeName("BottomEmptyContent")]
    BottomEmptyContent,
    [OzA_NiceTypeName("Left")]
    Left
}
