/*
 * Defines the OLEDB database connection component. Its constructor sets the connection type to
 * OLEDB and installs a new OLEDB connection-string generator, and Preferenes returns that
 * generator with its concrete type.
 */
namespace Ozeki
{
    [OzA_NiceTypeName("OLEDB Database", ShortName = "OLEDB")]
    [OzA_Icon("OzDatabaseConnection_OLEDB.svg", Mini16x16 = "OzDatabaseConnection_OLEDBMini.svg")]
    [OzA_Description("It can access data from a variety of sources. It is an API that provides a set of interfaces used by Microsoft® ActiveX® Data Objects Extensions.")]
    [System.Runtime.Serialization.DataContract(Name = "OzC_Database_OLEDB", Namespace = "Ozeki")]
    public class OzC_Database_OLEDB : OzC_Database
    {
        /// <summary>
        ///  Return the preferences object related to this connection's type
        /// </summary>
        public new OzDatabaseConnStringGen_OLEDB Preferenes
        {
            // Casts the stored details: this throws InvalidCastException if ConnectionDetails was
            // replaced by a different generator type, and returns null if it is null.
            get { return (OzDatabaseConnStringGen_OLEDB)ConfigOfDBConnection.DB.ConnectionDetails; }
        }
        
        public OzC_Database_OLEDB()
        {
            ConfigOfDBConnection.DB.ConnectionType = OzDatabaseConnectionType.OLEDB;
            ConfigOfDBConnection.DB.ConnectionDetails = new OzDatabaseConnStringGen_OLEDB();
        }
    }
}
