/*
 * XonXoff is 0, so the default is XonXoff, not None.
 */
namespace CyvaRix.Config.Types
{
    public enum SwHandshake
    {
        XonXoff, None
    }
}
