/*
 * Cmgl is 0 and the default, Cmgr 1, Cmt 2.
 */
namespace CyvaRix.Config.Types
{
    public enum GsmMethod
    {
        Cmgl, Cmgr, Cmt
    }
}
