/*
 * Keeps the one shared manager for blacklist entries, created on first use of Instance.
 */
using System.Collections.Generic;
using Ozeki;

namespace Ozeki.PBX
{
    public class OzBlacklistEntryManager : OzItemManager<OzBlacklistEntry>
    {
        static readonly object _sync = new object();

        private static OzBlacklistEntryManager _instance;
        /// <summary>
        /// Double-checked locking: the unlocked check skips the lock once the instance exists, and
        /// the second check inside the lock stops two threads from both creating one.
        /// </summary>
        public static OzBlacklistEntryManager Instance
        {
            get
            {
                if (_instance == null)
                    lock (_sync)
                        if (_instance == null)
                            _instance = new OzBlacklistEntryManager();
                
                return _instance;
            }
        }

        /// <summary>
        /// Private, so Instance is the only way to get a manager; it registers itself as the
        /// default manager for blacklist entries, requires unique names and sets the storage path
        /// segments.
        /// </summary>
        private OzBlacklistEntryManager()
        {
            OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzBlacklistEntry), this, true);
            AddConstraint_UniqueName();
            MakePersistent(new string[] { "AppData", "PBX", "BlackList", "PbxBlacklist_" });
        }

        public List<string> GetAllIP()
        {
            return null;
        }
    }
}
