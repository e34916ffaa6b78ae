/*
 * Keeps one lazily created manager for configuration items, saved under a fixed path. The cluster
 * settings are its only default entry. Other code reads the settings through ClusterConfig, which
 * looks the item up by its ID and gives null if that item is not cluster settings. Updating a
 * cluster item also starts the keep-alive manager.
 */
namespace Ozeki
{
    class OzConfigManagerCluster : OzItemManager<OzConf>
    {
        private static readonly System.Lazy<OzConfigManagerCluster> s_instance = new System.Lazy<OzConfigManagerCluster>(() => new OzConfigManagerCluster());

        public static OzConfigManagerCluster Instance
        {
            get
            {
                return s_instance.Value;
            }
        }

        public OzConf_Cluster ClusterConfig
        {
            get
            {
                return this["ClusterConfig"] as OzConf_Cluster;
            }
        }

        private OzConfigManagerCluster()
        {
            this.Name = "Config";
            this.ID = "System";
            this.MakePersistent(new string[] { "AppData", "Cluster", "ClusterConfig", "Conf_" });
        }

        public override System.Collections.Generic.List<OzConf> CreateDefaultEntries()
        {
            return new System.Collections.Generic.List<OzConf>()
            {
                CreateDefaultClusterConfig()
            };
        }

        public override void UpdateItem(OzConf item)
        {
            // The base update runs before the keep-alive manager is started, and other item types
            // skip the start.
            base.UpdateItem(item);

            if (item is OzConf_Cluster)
            {
                OzClusterKeepAliveManager.Instance.Start();
            }
        }

        private OzConf_Cluster CreateDefaultClusterConfig()
        {
            return new OzConf_Cluster
            {
                IPv4Config = OzClusterNetwork.Instance.GetDefaultIPv4Config(),
                IPv6Config = OzClusterNetwork.Instance.GetDefaultIPv6Config(),
                BootDelay = new OzClusterBootDelay(2 * 60)
            };
        }
    }
}
