namespace Ozeki;

/// <summary>
/// Values are distinct bits (1, 2, 4), so they can be tested individually. Zero has no name.
/// </summary>
public enum OzPlatformEnum : byte {

    /// <summary>
    /// The Windows platform.
    /// </summary>
    [OzA_NiceTypeName("Windows")] Windows = 1,

    /// <summary>
    /// Linux platform
    /// </summary>
    [OzA_NiceTypeName("Linux")] Linux = 2,

    /// <summary>
    /// The Android platform.
    /// </summary>
    [OzA_NiceTypeName("Android")] Android = 4,

}
