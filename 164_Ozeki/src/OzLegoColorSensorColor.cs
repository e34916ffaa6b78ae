/*
 * Colour codes 0 to 7 reported by the colour sensor, each with a lower-case display name for
 * showing the reading.
 */
namespace Ozeki
{
    public enum OzLegoColorSensorColor : byte
    {
        [OzA_NiceTypeName("transparent")]
        Transparent = 0x00,
        [OzA_NiceTypeName("black")]
        Black = 0x01,
        [OzA_NiceTypeName("blue")]
        Blue = 0x02,
        [OzA_NiceTypeName("green")]
        Green = 0x03,
        [OzA_NiceTypeName("yellow")]
        Yellow = 0x04,
        [OzA_NiceTypeName("red")]
        Red = 0x05,
        [OzA_NiceTypeName("white")]
        White = 0x06,
        [OzA_NiceTypeName("brown")]
        Brown = 0x07, 
    }

}
