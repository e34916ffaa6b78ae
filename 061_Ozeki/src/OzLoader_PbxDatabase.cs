/*
 * Plugs the PBX database feature into the host. The loader adds the feature's singleton to the
 * feature manager. Once its listed dependencies are in place, the feature registers the database
 * call extension types, their selector and the SQL OzML command. Its initialize, start and stop
 * hooks do nothing.
 */
using Ozeki;
using Ozeki.PBX;

namespace Ozeki
{
    public class Loader_PbxDatabase : OzLoader
    {
        public override void CreateTypes(object context)
        {
        }
        
        public override void CreateFeatures(object context)
        {
            // Only the feature is added here; types and apps stay empty, and the feature's
            // DoRegisterTypes does the registering.
            OzFeatureManager.Instance.Add(OzFeaturePBXDatabase.Instance);
        }
        
        public override void CreateApps(object context)
        {
        }
    }

    [OzA_NiceTypeName("PBXDatabase")]
    public class OzFeaturePBXDatabase : OzFeature
    {
        private static readonly object _sync = new object();
        private static OzFeaturePBXDatabase _instance;

        protected override void DoInitialize()
        {
        }

        protected override void DoStart()
        {
        }

        protected override void DoStop()
        {
        }

        /// <summary>
        /// Lazily creates the single instance: the outer null check skips the lock once it exists,
        /// and the second check inside the lock stops two threads that both saw null from each
        /// creating one.
        /// </summary>
        public static OzFeaturePBXDatabase Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzFeaturePBXDatabase();
                        }
                    }
                }

                return _instance;
            }
        }

        private OzFeaturePBXDatabase()
        {
        }

        /// <summary>
        /// A new array is returned per call, naming the authentication, call factory, configurator,
        /// PBX and servers features this one relies on.
        /// </summary>
        protected override OzFeature[] DoGetDependencies()
        {
            return new OzFeature[]
            {
                OzFeatureAuthentication.Instance,
                OzFeaturePbxCallFactory.Instance,
                OzFeaturePbxConfigurator.Instance,
                OzFeaturePBX.Instance,
                OzFeatureServers.Instance,
            };
        }

        /// <summary>
        /// The base type goes under the extension app selector with OzTypeSelector_DatabaseCalls as
        /// its selector, and the nine concrete database types are listed under it. The SQL command
        /// is then added, paired with OzApi_ExecutePbx.Instance.
        /// </summary>
        protected override void DoRegisterTypes()
        {
            
            OzTypeSelector_Reg<OzC_PbxExtensionApp>.RegisterType(typeof(OzC_DatabaseCalls));
            OzEntityDescription<OzC_DatabaseCalls>.Get.TypeSelector = typeof(OzTypeSelector_DatabaseCalls);
            
            OzTypeSelector_Reg<OzC_DatabaseCalls>.RegisterType(typeof(OzC_DBCalls_SQLServer));
            OzTypeSelector_Reg<OzC_DatabaseCalls>.RegisterType(typeof(OzC_DBCalls_SQLExpress));
            OzTypeSelector_Reg<OzC_DatabaseCalls>.RegisterType(typeof(OzC_DBCalls_MSAccess));
            OzTypeSelector_Reg<OzC_DatabaseCalls>.RegisterType(typeof(OzC_DBCalls_MySQL));
            OzTypeSelector_Reg<OzC_DatabaseCalls>.RegisterType(typeof(OzC_DBCalls_Oracle));
            OzTypeSelector_Reg<OzC_DatabaseCalls>.RegisterType(typeof(OzC_DBCalls_PostgreSQL));
            OzTypeSelector_Reg<OzC_DatabaseCalls>.RegisterType(typeof(OzC_DBCalls_SQLAnywhere));
            OzTypeSelector_Reg<OzC_DatabaseCalls>.RegisterType(typeof(OzC_DBCalls_ODBC));
            OzTypeSelector_Reg<OzC_DatabaseCalls>.RegisterType(typeof(OzC_DBCalls_OLEDB));           
            
            OzTypeSelector_Reg<OzC_PbxExtensionApp>.RegisterType(typeof(OzC_DatabaseCalls));
            
            OzApi_Commands.AddCommand(typeof(OzML.Commands.OzApi_Command_SQL), OzApi_ExecutePbx.Instance);
        }

    }

}
