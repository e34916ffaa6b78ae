/*
 * Stores the system-wide choice between XML and SQL persistence, plus an SQL connection id, as a
 * form-editable config item. GetPersistenceType turns what a manager supports into the storage
 * type it should actually use, reading the configured Type only when the manager accepts either.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
	/// <summary>
	/// This class is used to configure the system data directory
	/// </summary>
    [Serializable]
    [DataContract(Name = "OzConf_PersistenceMain", Namespace="Ozeki")]
    [OzA_NiceTypeName("Persistence settings")]
    [OzA_Icon("persistence_64.svg")]
    [OzA_FormHeader(DescriptionLabel = "You can setup a system database to store the files you would normally store in your data directory.")]
    public class OzConf_PersistenceMain : OzConf
    {
        public const string ConfigurationName = "Persistence";

        public enum OzManagerPersistenceType : byte
        {
            [OzA_NiceTypeName("XML")] XML = 0,
            [OzA_NiceTypeName("XML or SQL")] XMLorSQL = 1
        }

        public enum OzPersistenceType : byte
        {
            [OzA_NiceTypeName("XML")] XML = 0,
            [OzA_NiceTypeName("SQL")] SQL = 1
        }

        public OzPersistenceType GetPersistenceType(OzManagerPersistenceType type)
        {
            switch (type)
            {
                case OzManagerPersistenceType.XML:
                    return OzPersistenceType.XML;
                case OzManagerPersistenceType.XMLorSQL:
                    // A manager that accepts both storage kinds follows whatever Type is
                    // configured here.
                    return Type;
            }
         
            // Reached only for byte values outside the declared members, for example
            // (OzManagerPersistenceType)2, which then falls back to XML.
            return OzPersistenceType.XML;
        }

        [DataMember]
        [OzA_Form("Type",
	        Type = typeof (OzGPC_ComboBox_Enum<OzPersistenceType>), Label = "Type")]
        public OzPersistenceType Type { get; set; }

        /// <summary>
        ///     SQL connection id
        /// </summary>
        [DataMember]
        public string ConnectionID { get; set; }

        /// <summary>
        /// New configs start as XML, so every manager resolves to XML until Type is changed.
        /// </summary>
        public OzConf_PersistenceMain() { Type = OzPersistenceType.XML; }
    }
}
