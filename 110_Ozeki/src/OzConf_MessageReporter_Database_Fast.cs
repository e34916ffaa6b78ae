/*
 * Holds the settings of a database reporter: the connection settings in DB, which are serialized,
 * and the database component type in DBType, which is not. The static constructor runs once for
 * the type and collects every class derived from OzDatabaseConnectionStringGenerator across all
 * assemblies. The serializer reads that list through GetKnownTypes, so any concrete generator can
 * be saved and restored.
 */
using Ozeki.Media.MessageBank;
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Database reporter config", ShortName = "SQL config")]
    [OzA_Icon("OzSystemConfig_icon.svg", Mini16x16 = "")]
    [DataContract(Name = "OzConf_MessageReporter_Database_Fast", Namespace = "Ozeki")]
    [KnownType("GetKnownTypes")]
    public class OzConf_MessageReporter_Database_Fast : OzConf
    {
        private const string TabPageSQL = "SQL";
        private const string GROUPBOX_Create = "Create";
        private const string GROUPBOX_SubmitReport = "Submit report";
        private const string GROUPBOX_DeliveryReport = "Delivery report";        
       
        [DataMember()]
        [OzA_Form("DB")]
        [OzA_List("DB")]
        public OzConf_Database DB { get; set; }

        public Type DBType;

        private static Type[] _knownTypes;

        static OzConf_MessageReporter_Database_Fast()
        {
            loadKnownTypes();
        }

        public OzConf_MessageReporter_Database_Fast()
        {
        }

        protected override void InitLoadedOrCreated(OzCreateAction createAction)
        {
            DB = new OzConf_Database();
            DBType = typeof(OzC_Database_SQLServer);
        }

        private static void loadKnownTypes()
        {
            _knownTypes = OzReflection.FindDerivedTypesInAllAssemblies(typeof(OzDatabaseConnectionStringGenerator), false);
        }

        /// <summary>
        /// The KnownType attribute finds this method by name, so renaming it breaks serialization.
        /// </summary>
        [OzA_DoNotObfuscate()]
        private static Type[] GetKnownTypes()
        {
            return _knownTypes;
        }
    }    
}
