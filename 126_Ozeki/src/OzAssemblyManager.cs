/*
 * Registers one process-wide list of library names as the default manager for its type, makes it
 * persistent under AppData, and seeds it with System.dll and mscorlib.dll when empty. The instance
 * is built lazily with a double-checked lock, so the constructor's registration and seeding run
 * once per process.
 */
namespace Ozeki
{
    public class OzAssemblyManager : OzItemManager<OzAssemblyName>
    {
        private static readonly object _sync = new object();
        private static OzAssemblyManager _instance;

        public static OzAssemblyManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzAssemblyManager();
                        }
                    }
                }
                return _instance;
            }
        }

        private OzAssemblyManager()
        {
            OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzAssemblyManager), this, true);
            MakePersistent("AppData", "RobotDeveloper", "Assemblies", "Library_");
            setDefaultItems();
        }

        private void setDefaultItems()
        {
            // Runs after MakePersistent and only adds when Count is zero, so a list that already
            // has entries is never reseeded or given duplicate defaults.
            if (Count > 0) return;
            Add(new OzAssemblyName("System.dll"));
            Add(new OzAssemblyName("mscorlib.dll"));
        }
    }
}
