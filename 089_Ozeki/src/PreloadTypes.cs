namespace Ozeki;

/// <summary>
/// An enumerated type that is used to provide a hint to the web browser about what the author thinks will lead to the
/// best user experience
/// </summary>
public enum PreloadTypes : byte
{
    /// <summary>
    /// Written out as the HTML preload attribute; Auto is zero, so it is the default.
    /// </summary>
    [OzA_NiceTypeName("auto")]
    Auto = 0,
    [OzA_NiceTypeName("metadata")]
    Metadata = 1,
    [OzA_NiceTypeName("none")]
    None = 2
}
