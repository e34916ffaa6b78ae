namespace Ozeki
{
    /// <summary>
    /// The alerts of the cluster: an e-mail for each cluster event an alert is set up for.
    /// </summary>
    public class OzClusterAlertManager : OzItemManager<OzClusterAlert>
    {
        private static OzClusterAlertManager _instance;
        private static readonly object _sync = new object();

        public static OzClusterAlertManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzClusterAlertManager();
                        }
                    }
                }
                return _instance;
            }
        }

        private OzClusterAlertManager()
        {
            MakePersistent("AppData", "Cluster", "Alerts", "Alert_");
            OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzClusterAlert), this);
        }
    }
}
