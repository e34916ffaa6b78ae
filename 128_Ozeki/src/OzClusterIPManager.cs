using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// IP manager for cluster IP.
    /// </summary>
    /// <seealso cref="Ozeki.OzItemManager{Ozeki.OzClusterIP}" />
    public class OzClusterIPManager : OzItemManager<OzClusterIP>
    {
        private static OzClusterIPManager _instance;
        private static readonly object _sync = new object();

        /// <summary>
        /// Returns list of default configuration objects.
        /// </summary>
        /// <returns></returns>
        public override List<OzClusterIP> CreateDefaultEntries()
        {
            // The default entry is built from the live network state, so creating it fails when
            // the default IP has no subnet mask on any adapter.
            var ip = OzClusterNetwork.Instance.GetDefaultNetworkDetails();

            return new List<OzClusterIP> { ip };
        }

        /// <summary>
        /// Updates the item.
        /// </summary>
        /// <param name="item">The item.</param>
        public override void UpdateItem(OzClusterIP item)
        {
            if (item == null)
            {
                return;
            }

            base.UpdateItem(item);
            // Saving a changed cluster IP also starts the keep-alive manager.
            OzClusterKeepAliveManager.Instance.Start();
        }

        /// <summary>
        /// Return the first cluster IP address.
        /// </summary>
        /// <returns></returns>
        public OzClusterIP FirstIP()
        {
            // Asks for at most one item; null means no cluster IP is configured.
            var list = Select().Limit(0, 1).Query(); // First when possible...
            if (list.Count == 1)
                return list[0];
            else
                return null;

        }

        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <value>
        /// The instance.
        /// </value>
        public static OzClusterIPManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzClusterIPManager();
                        }
                    }
                }
                
                return _instance;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OzClusterIPManager"/> class.
        /// </summary>
        private OzClusterIPManager()
        {
            // Persistence is loaded before this manager is registered as the default for
            // OzClusterIP.
            MakePersistent("AppData", "Cluster", "ClusterIP", "IP_");
            OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzClusterIP), this);
        }
    }
}
