namespace Ozeki;

/// <summary>
/// The underlying type is byte, and values follow declaration order, with Unknown last at 3.
/// </summary>
public enum OzPnPDeviceType : byte {

    Camera,
    Microphone,
    NetworkAdapter,
    Unknown

}
