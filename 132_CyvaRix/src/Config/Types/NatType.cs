/*
 * Type of ConfigDriverVoip.NATType; None is 0 and the default.
 */
namespace CyvaRix.Config.Types
{
    public enum NatType
    {
        None, Stun, Turn
    }
}
