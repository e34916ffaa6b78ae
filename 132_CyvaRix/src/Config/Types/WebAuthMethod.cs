/*
 * None is 0, so an unset field means no authentication method.
 */
namespace CyvaRix.Config.Types
{
    public enum WebAuthMethod
    {
        None, Basic, Digest
    }
}
