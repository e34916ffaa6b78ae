/*
 * Defines the SQL Express database connection component. Its constructor sets the connection type
 * to SQLEXPRESS and installs a new SQLExpress connection-string generator, and Preferenes returns
 * that generator with its concrete type.
 */
namespace Ozeki
{
    [OzA_NiceTypeName("SQL Express Database", ShortName = "SQLExpress")]
    [OzA_Icon("OzDatabaseConnection_SQLExpress.svg", Mini16x16 = "OzDatabaseConnection_SQLExpressMini.svg")]
    [OzA_Description("The product traces its roots to the Microsoft Database Engine product. It provides many features of the full version of the Microsoft SQL Server.")]
    [System.Runtime.Serialization.DataContract(Name = "OzC_Database_SQLExpress", Namespace = "Ozeki")]
    public class OzC_Database_SQLExpress : OzC_Database
    {
        /// <summary>
        ///  Return the preferences object related to this connection's type
        /// </summary>
        public new OzDatabaseConnStringGen_SQLExpress Preferenes
        {
            // Casts the stored details: this throws InvalidCastException if ConnectionDetails was
            // replaced by a different generator type, and returns null if it is null.
            get { return (OzDatabaseConnStringGen_SQLExpress)ConfigOfDBConnection.DB.ConnectionDetails; }
        }
        
        public OzC_Database_SQLExpress()
        {
            ConfigOfDBConnection.DB.ConnectionType = OzDatabaseConnectionType.SQLEXPRESS;
            ConfigOfDBConnection.DB.ConnectionDetails = new OzDatabaseConnStringGen_SQLExpress();
        }
    }
}
