/*
 * Defines the SQL Anywhere database connection component. Its constructor sets the connection type
 * to SQLANYWHERE and installs a new SQLAnywhere connection-string generator, and Preferenes
 * returns that generator with its concrete type.
 */
namespace Ozeki
{
    [OzA_NiceTypeName("SQL Anywhere Database", ShortName = "SQLAnywhere")]
    [OzA_Icon("OzDatabaseConnection_SQLAnywhere.svg", Mini16x16 = "OzDatabaseConnection_SQLAnywhereMini.svg")]
    [OzA_Description("It was created by SAP. Connect to the SQL Anywhere Database server by using an ODBC connection driver installed on your machine.")]
    [System.Runtime.Serialization.DataContract(Name = "OzC_Database_SQLAnywhere", Namespace = "Ozeki")]
    public class OzC_Database_SQLAnywhere : OzC_Database
    {
        /// <summary>
        ///  Return the preferences object related to this connection's type
        /// </summary>
        public new OzDatabaseConnStringGen_SQLAnywhere Preferenes
        {
            // Casts the stored details: this throws InvalidCastException if ConnectionDetails was
            // replaced by a different generator type, and returns null if it is null.
            get { return (OzDatabaseConnStringGen_SQLAnywhere)ConfigOfDBConnection.DB.ConnectionDetails; }
        }
        
        public OzC_Database_SQLAnywhere()
        {
            ConfigOfDBConnection.DB.ConnectionType = OzDatabaseConnectionType.SQLANYWHERE;
            ConfigOfDBConnection.DB.ConnectionDetails = new OzDatabaseConnStringGen_SQLAnywhere();
        }
    }
}
