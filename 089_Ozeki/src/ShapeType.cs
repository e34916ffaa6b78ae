/*
 * Shape kinds stored as int, labeled default, circle, rect and poly.
 */
namespace Ozeki;

public enum ShapeType
{
    [OzA_NiceTypeName("default")]
    Default = 0,
    [OzA_NiceTypeName("circle")]
    Circle = 1,
    [OzA_NiceTypeName("rect")]
    Rectangular = 2,
    [OzA_NiceTypeName("poly")]
    Polygonal = 3
}
