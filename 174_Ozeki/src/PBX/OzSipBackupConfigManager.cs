/*
 * Persists SIP extension backup records through a single lazily created manager. Storage is set up
 * once, in the private constructor.
 */
namespace Ozeki.PBX
{
    public class OzSipBackupConfigManager : OzItemManager<OzSipBackupConfig>
    {
        static readonly object _sync = new object();

        static OzSipBackupConfigManager _instance;

        public static OzSipBackupConfigManager Instance
        {
            get
            {
                // Double-checked locking: the lock is taken only while the instance is still
                // missing, so at most one manager is built.
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzSipBackupConfigManager();
                        }
                    }
                }

                return _instance;
            }
        }

        private OzSipBackupConfigManager()
        {
            MakePersistent("AppData", "PBX", "SipBackup", "sipBackupConf_");
        }
    }
}
