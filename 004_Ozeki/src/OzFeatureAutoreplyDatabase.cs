/*
 * Makes the database autoreply application available to the host. The feature is a lazily created
 * singleton that registers the application type with the SMS application and application type
 * selectors and names the database feature as its dependency. The loader adds that singleton to
 * the feature manager when features are created.
 */
using Ozeki;

namespace Ozeki
{
    [OzA_NiceTypeName("Database autoreply")]
    [OzA_FormHeader(DescriptionLabel = "Use database tables and SQL to reply to messages automatically.")]
    public class OzFeatureAutoreplyDatabase : OzFeature
    {
        private static OzFeatureAutoreplyDatabase _instance;
        private static readonly object _sync = new object();

        protected override void DoRegisterTypes()
        {
            OzTypeSelector_Reg<IOzSMSApplication>.RegisterType(typeof(OzC_UserAutoreplyDatabase));
            OzTypeSelector_Reg<OzC_Application>.RegisterType(typeof(OzC_UserAutoreplyDatabase));
        }

        /// <summary>
        /// Double-checked locking: the unlocked test is the fast path, and the second test under
        /// the lock keeps two threads from each creating an instance.
        /// </summary>
        public static OzFeatureAutoreplyDatabase Instance
        {
            get
            {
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
                    _instance = new OzFeatureAutoreplyDatabase();
                    return _instance;
                }
            }
        }

        /// <summary>
        /// Prot. constructor => singleton object
        /// </summary>
        protected OzFeatureAutoreplyDatabase()
        {
        }

        // dependency feature
        protected override OzFeature[] DoGetDependencies()
        {
            return new[] { OzFeatureDatabase.Instance };
        }
    }

    public class Loader_AutoreplyDatabase : OzLoader
    {
        public override void CreateTypes(object context)
        {
        }



        /// <summary>
        /// Only the feature step does work in this loader; the type and app steps are left empty.
        /// </summary>
        public override void CreateFeatures(object context)
        {
                OzFeatureManager.Instance.Add(OzFeatureAutoreplyDatabase.Instance);
        }



        public override void CreateApps(object context)
        {
        }
    }
}
