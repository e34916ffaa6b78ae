/*
 * Names the CSS 3D transform properties by property name; Perspective (1) and TransformStyle (5)
 * have their value lists in PerspectiveEnum and TransformStyleEnum.
 */
namespace Ozeki;

public enum TransformPropertiesEnum : int {
    [OzA_NiceTypeName("backface-visibility")]
    BackfaceVisibility,
    [OzA_NiceTypeName("perspective")]
    Perspective,
    [OzA_NiceTypeName("perspective-origin")]
    PerspectiveOrigin,
    [OzA_NiceTypeName("transform")]
    Transform,
    [OzA_NiceTypeName("transform-origin")]
    TransformOrigin,
    [OzA_NiceTypeName("transform-style")]
    TransformStyle
}
