/*
 * AtDt is 0 and the default; AtCusd is 1.
 */
namespace CyvaRix.Config.Types
{
    public enum UssdMethod
    {
        AtDt, AtCusd
    }
}
