/*
 * RtsCts is 0, so the default is RtsCts, not None.
 */
namespace CyvaRix.Config.Types
{
    public enum HwHandshake
    {
        RtsCts, None
    }
}
