/*
 * Defines the Microsoft Access database connection component. Its constructor sets the connection
 * type to MSAccess and installs a new MS Access connection-string generator, and Preferenes
 * returns that generator with its concrete type.
 */
namespace Ozeki
{
    [OzA_NiceTypeName("Microsoft Access Database", ShortName = "MSAccess")]
    [OzA_Icon("OzDatabaseConnection_MSAccess.svg", Mini16x16 = "OzDatabaseConnection_MSAccessMini.svg")]
    [OzA_Description("Microsoft Access stores data based on it's own engine. It can also import or link directly to data stored in other applications and databases.")]
    [System.Runtime.Serialization.DataContract(Name = "OzC_Database_MSAccess", Namespace = "Ozeki")]
    public class OzC_Database_MSAccess : OzC_Database
    {
        /// <summary>
        ///  Return the preferences object related to this connection's type
        /// </summary>
        public new OzDatabaseConnStringGen_MSAccess Preferenes
        {
            // Casts the stored details: this throws InvalidCastException if ConnectionDetails was
            // replaced by a different generator type, and returns null if it is null.
            get { return (OzDatabaseConnStringGen_MSAccess)ConfigOfDBConnection.DB.ConnectionDetails; }
        }
        
        public OzC_Database_MSAccess()
        {
            ConfigOfDBConnection.DB.ConnectionType = OzDatabaseConnectionType.MSAccess;
            ConfigOfDBConnection.DB.ConnectionDetails = new OzDatabaseConnStringGen_MSAccess();
        }
    }
}
