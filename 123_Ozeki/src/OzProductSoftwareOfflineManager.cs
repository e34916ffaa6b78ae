/*
 * Holds the offline package entries in a lazily created singleton. Its items are persisted under
 * AppData/AppStore/ProductSoftwaresOffline with file names that start with
 * ProductSoftwareOffline_.
 */
namespace Ozeki
{
    public class OzProductSoftwareOfflineManager : OzItemManager<OzProductSoftwareOffline>
    {
        private static readonly object _sync = new object();
        private static OzProductSoftwareOfflineManager _instance;

        public static OzProductSoftwareOfflineManager Instance
        {
            get
            {
                // Double-checked locking: the outer check skips the lock once the instance exists,
                // and the inner check stops two threads that both saw null from each creating a
                // manager.
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzProductSoftwareOfflineManager();
                        }
                    }
                }

                return _instance;
            }
        }

        private OzProductSoftwareOfflineManager()
        {
            MakePersistent("AppData", "AppStore", "ProductSoftwaresOffline", "ProductSoftwareOffline_");
        }
    }
}
