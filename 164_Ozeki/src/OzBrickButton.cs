/*
 * Byte codes 1 to 6 for the brick's six buttons.
 */
namespace Ozeki
{
    public enum OzBrickButton : byte
    {
        Up = 0x01,
        Enter = 0x02,
        Down = 0x03,
        Right = 0x04,
        Left = 0x05,
        Back = 0x06,
    }
}
