/*
 * Cmgs is 0, so an unset send method reads as Cmgs.
 */
namespace CyvaRix.Config.Types
{
    public enum GsmSendMethod
    {
        Cmgs,
        Cmgc
    }
}
