/*
 * Provides the single process-wide manager for OzProductUpdate items. It is created on first
 * access and persists its items under AppData/AppStore/ProductUpdates with the "Update_" prefix.
 * It also registers itself as the default manager for that type.
 */
using System.Linq.Expressions;

namespace Ozeki
{
    public class OzProductUpdateManager : OzItemManager<OzProductUpdate>
    {
        private static readonly object sync = new object();
        private static OzProductUpdateManager _instance = null;

        public static OzProductUpdateManager Instance
        {
            get
            {
                CreateInstance();
                return _instance;
            }
        }


        public static void CreateInstance()
        {
            if (_instance == null)
            {
                lock (sync)
                {
                    // This second check inside the lock stops two threads that both saw null from
                    // each building a manager.
                    if (_instance == null)
                    {
                        _instance = new OzProductUpdateManager();
                    }
                }
            }
        }



        private OzProductUpdateManager()
        {
            this.MakePersistent("AppData", "AppStore", "ProductUpdates", "Update_");
            OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzProductUpdate), this, true);
        }

    }
}
