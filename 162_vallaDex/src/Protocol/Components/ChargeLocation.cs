/*
 * Byte-backed, so UssdChargeInd writes and reads it as a single byte.
 */
namespace vallaDex.Protocol.Components
{
    public enum ChargeLocation : byte
    {
        Both = 1,
        OnlyUssdc = 2,
        OnlyUssdService = 3,
    }
}
