namespace Ozeki
{
    /// <summary>
    /// The products the stores sent (previews, packages ready to install), one list for all
    /// stores. Kept in memory: the stores send them again after a start.
    /// </summary>
    public class OzProductForInstallManager : OzItemManager<OzProduct>
    {
        private static OzProductForInstallManager _instance;
        private static readonly object sync = new object();

        public static OzProductForInstallManager Instance
        {
            get
            {
                CreateInstance();
                return _instance;
            }
        }

        public static void CreateInstance()
        {
            if (_instance != null)
            {
                return;
            }
            lock (sync)
            {
                if (_instance == null)
                {
                    _instance = new OzProductForInstallManager();
                }
            }
        }
    }
}
