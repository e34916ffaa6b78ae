/*
 * Colour sensor modes with display names: reflected light, ambient light, or colour detection.
 */
namespace Ozeki
{
    public enum OzLegoColorMode : byte
    {
        [OzA_NiceTypeName("Reflected light intensity")]
        Reflective = 0x00,
        [OzA_NiceTypeName("Ambient light intensity")]
        Ambient = 0x01,
        [OzA_NiceTypeName("Color")]
        Color = 0x02,
    }
}
