/*
 * Lazily creates the single manager for camera snapshots and registers it as their default item
 * manager. It also adds a unique-name constraint and persistence under a fixed settings path.
 */
namespace Ozeki
{
    public class OzCameraSnapshot_Manager : OzItemManager<OzCameraSnapshot>
    {
        private static readonly object _sync = new object();
        private static OzCameraSnapshot_Manager _instance;
        public static OzCameraSnapshot_Manager Instance
        {
            get
            {
                if (_instance != null)
                    return _instance;

                return CreateInstance();
            }
        }

        public static OzCameraSnapshot_Manager CreateInstance()
        {
            // Instance reads the field without locking, so this second null check inside the lock
            // keeps two racing callers from building two managers.
            lock (_sync)
            {
                if (_instance != null)
                    return _instance;

                _instance = new OzCameraSnapshot_Manager();

                return _instance;
            }
        }

        private OzCameraSnapshot_Manager()
        {
            QualifiedName = "Camera Snapshot Manager";
            OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzCameraSnapshot), this, true);
            AddConstraint_UniqueName();
            MakePersistent(new string[] { "Communication", "ConnectionDetails", "Camera", "Snapshots", "Snapshot_" });
        }
    }
}
