/*
 * Get is 0 and the default; Post is 1.
 */
namespace CyvaRix.Config.Types
{
    public enum WebRequestMethod
    {
        Get, Post
    }
}
