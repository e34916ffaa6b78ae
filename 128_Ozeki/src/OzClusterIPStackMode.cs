/*
 * Lists the IP protocol modes a cluster can run in, each with a display name.
 */
namespace Ozeki
{
    public enum OzClusterIPStackMode
    {
        [OzA_NiceTypeName("IPv4")]
        IPv4 = 0,
        [OzA_NiceTypeName("IPv6")]
        IPv6,
        [OzA_NiceTypeName("Dual Stack (IPv4 & IPv6)")]
        DualStack
    }
}
