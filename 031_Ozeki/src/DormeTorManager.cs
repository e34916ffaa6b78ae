/*
 * Creates one shared manager instance on first access, using double-checked locking. The instance
 * loads its service list through InitDefaultValues before Volatile.Write publishes it, so no
 * thread sees it half-filled.
 */
namespace Ozeki
{
    public class DormeTorManager : DormeTorManagerBase
    {
        private static readonly object _sync = new object();
        private static DormeTorManager _instance;

        public static DormeTorManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            var instance = new DormeTorManager();
                            instance.InitDefaultValues();
                            System.Threading.Volatile.Write(ref _instance, instance);
                        }
                    }
                }
                return _instance;
            }
        }
    }
}
