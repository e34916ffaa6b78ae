/*
 * Reports whether a stack mode involves IPv4 or IPv6, so callers can check each protocol on its
 * own; DualStack returns true for both checks.
 */
namespace Ozeki
{
    public static class OzClusterIPStackModeExtensions
    {
        public static bool UsesIPv4(this OzClusterIPStackMode mode)
        {
            return (mode == OzClusterIPStackMode.IPv4) || (mode == OzClusterIPStackMode.DualStack);
        }

        public static bool UsesIPv6(this OzClusterIPStackMode mode)
        {
            return (mode == OzClusterIPStackMode.IPv6) || (mode == OzClusterIPStackMode.DualStack);
        }
    }
}
