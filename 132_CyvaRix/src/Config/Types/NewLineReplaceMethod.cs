/*
 * Three methods valued 0 to 2; PannonShift is the default.
 */
namespace CyvaRix.Config.Types
{
    public enum NewLineReplaceMethod
    {
        PannonShift,
        PannonReplace0,
        PannonReplace5
    }
}
