/*
 * Gives each NAS port type its attribute code explicitly on a uint base, so codes convert by a
 * plain cast; members must keep their numbers.
 */
namespace Ozeki
{
    /// <summary>
    /// Values of the NAS-Port-Type attribute (RFC 2865 5.41).
    /// </summary>
    public enum RadiusNasPortType : uint
    {
        Async = 0,
        Sync = 1,
        IsdnSync = 2,
        IsdnAsyncV120 = 3,
        IsdnAsyncV110 = 4,
        Virtual = 5,
        Piafs = 6,
        HdlcClearChannel = 7,
        X25 = 8,
        X75 = 9,
        G3Fax = 10,
        Sdsl = 11,
        AdslCap = 12,
        AdslDmt = 13,
        Idsl = 14,
        Ethernet = 15,
        Xdsl = 16,
        Cable = 17,
        WirelessOther = 18,
        Wireless80211 = 19
    }
}
