/*
 * Cluster settings panel for the boot delay, built on the shared config layout with the cluster
 * IP's BootDelay item.
 */
using Ozeki.Admin.GUI.Cluster.Settings;
using Ozeki.Admin.GUIComponents;
using Ozeki.Admin.ManagerAPI;

namespace Ozeki
{
    public class OzGPC_BootDelay : OzGPC_ClusterConfigBase
    {
        public OzGPC_BootDelay()
            : base("Boot delay", "/cluster_boot.png", OzClusterManager.Instance.ClusterIP.BootDelay)
        {
        }
    }
}
