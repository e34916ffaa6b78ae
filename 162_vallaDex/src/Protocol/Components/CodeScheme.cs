/*
 * Byte-backed value, written as one byte in the begin, continue and end bodies.
 */
namespace vallaDex.Protocol.Components
{
    public enum CodeScheme : byte
    {
        SevenDigit = 0x0F,
        SixteenDigit = 72,
        EightDigit = 68
    }
}
