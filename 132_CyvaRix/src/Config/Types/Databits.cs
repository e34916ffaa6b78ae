/*
 * Eight is 0 and Seven is 1, so the default is Eight.
 */
namespace CyvaRix.Config.Types
{
    public enum Databits
    {
        Eight, Seven
    }
}
