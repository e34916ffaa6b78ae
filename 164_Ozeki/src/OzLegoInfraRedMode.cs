/*
 * Infrared sensor modes: proximity, beacon or remote.
 */
namespace Ozeki
{
    public enum OzLegoInfraRedMode : byte
    {
        [OzA_NiceTypeName("Proximity")]
        Proximity = 0x00,
        [OzA_NiceTypeName("Beacon")]
        Beacon = 0x01,
        [OzA_NiceTypeName("Remote")]
        Remote = 0x02,
    }
}
