/*
 * Byte-sized connection state with two values: Connected is 0, Disconnected is 1.
 */
namespace Ozeki;

public enum OzPnPDeviceWatcherState : byte {

    Connected,
    Disconnected

}
