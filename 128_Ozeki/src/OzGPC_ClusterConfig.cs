/*
 * Supplies the form page for the cluster IP address and points it at the cluster settings held by
 * OzClusterManager.
 */
namespace Ozeki
{
    public class OzGPC_ClusterConfig : OzGPC_ClusterConfigBase
    {
        public OzGPC_ClusterConfig()
            : base("Cluster IP address", "cluster-illustration-v3.png")
        {
        }

        protected override OzManagedItem GetManagedItem()
        {
            return OzClusterManager.Instance.ClusterConfig;
        }
    }
}
