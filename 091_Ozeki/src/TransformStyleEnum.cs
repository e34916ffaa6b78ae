namespace Ozeki;

/// <summary>
/// Use with PerspectiveEnum for 3D rotation style.
/// </summary>
public enum TransformStyleEnum : int {
    /// <summary>
    /// Flat is 0 and is the default. The attribute gives the CSS keyword.
    /// </summary>
    [OzA_NiceTypeName("flat")]
    Flat,
    [OzA_NiceTypeName("preserve-3d")]
    Preserve3D,
    [OzA_NiceTypeName("initial")]
    Initial,
    [OzA_NiceTypeName("inherit")]
    Inherit
}
