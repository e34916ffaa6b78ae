/*
 * Registers the database feature as a lazily created singleton that depends on the machine feature
 * and has no initialization or types of its own. The index code uses its LogSource when logging
 * load failures, and the loader class does nothing in any of its steps.
 */
namespace Ozeki
{
    [OzA_NiceTypeName("DatabaseOzeki")]
    public class OzFeatureDatabaseOzeki : OzFeature
    {
        private static readonly object _sync = new object();
        private static OzFeatureDatabaseOzeki _instance;

        protected override void DoInitialize()
        {
        }

        protected override void DoRegisterTypes()
        {
        }

        public static OzFeatureDatabaseOzeki Instance
        {
            get
            {
                // The unlocked check avoids taking the lock once the instance exists. The check
                // inside the lock stops two threads from each creating one.
                if (_instance != null)
                {
                    return _instance;
                }

                lock (_sync)
                {
                    if (_instance != null)
                    {
                        return _instance;
                    }

                    _instance = new OzFeatureDatabaseOzeki();
                    return _instance;
                }
            }
        }


        protected OzFeatureDatabaseOzeki()
        {
        }

        protected override OzFeature[] DoGetDependencies()
        {
            return new OzFeature[]
            {
                OzFeatureMyComputer.Instance,
            };
        }
    }

    public class Loader_Ext_DatabaesOzeki : OzLoader
    {
        public override void CreateTypes(object context)
        {
        }

        public override void CreateFeatures(object context)
        {
        }

        public override void CreateApps(object context)
        {
        }
    }
}
