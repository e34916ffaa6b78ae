namespace Ozeki
{
    /// <summary>
    /// A connection that can take part in a cluster; EndpointName names its remote end (empty when none).
    /// </summary>
    public interface IOzClusterConnection
    {
        string EndpointName { get; }
    }
}
