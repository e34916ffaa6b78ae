/*
 * Two directions, Inbound valued 0 and Outbund valued 1.
 */
namespace CyvaRix
{
    public enum RouteDirection
    {
        Inbound,
        Outbund,
    }
}
