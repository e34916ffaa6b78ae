/*
 * Singleton manager of available part updates, kept persistent under the AppStore AvailableUpdates
 * storage with unique names enforced. It is registered as the default manager for
 * OzPartAvailableUpdate items.
 */
using Ozeki.Base;

using Ozeki.Common;

using Ozeki.Db;

using Ozeki.Ext.Business.Sales;

using Ozeki.LockedSQL.Shared;



using System.Collections.Concurrent;




using System.Linq.Expressions;



namespace Ozeki
{
    public class OzPartAvailableUpdateManager : OzItemManager<OzPartAvailableUpdate>
    {
        private static readonly object sync = new object();
        private static OzPartAvailableUpdateManager _instance;
        public static OzPartAvailableUpdateManager Instance
        {
            get
            {
                CreateInstance();
                return _instance;
            }
        }

        /// <summary>
        /// Double-checked locking builds the single instance on first use, either here directly or
        /// through Instance.
        /// </summary>
        public static void CreateInstance()
        {
            if (_instance == null)
            {
                lock (sync)
                {
                    if (_instance == null)
                    {
                        _instance = new OzPartAvailableUpdateManager();
                    }
                }
            }
        }

        private OzPartAvailableUpdateManager() : base()
        {
            AddConstraint_UniqueName();
            MakePersistent("AppData", "AppStore", "AvailableUpdates", "Update_");
            // Registers this manager as the default for OzPartAvailableUpdate, so lookups by item
            // type find it.
            OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzPartAvailableUpdate), this, true);
        }
    }
}
