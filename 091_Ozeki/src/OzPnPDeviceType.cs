namespace Ozeki;

/// <summary>
/// The underlying type is byte, and values follow declaration order: Unknown is 3 and Speaker,
/// added later, is 4.
/// </summary>
public enum OzPnPDeviceType : byte {

    Camera,
    Microphone,
    NetworkAdapter,
    Unknown,
    Speaker

}
