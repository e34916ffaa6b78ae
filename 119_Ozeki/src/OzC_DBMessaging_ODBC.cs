/*
 * Configures a database-messaging connection for ODBC sources. The constructor puts the ODBC
 * connection type and an ODBC connection-string generator on the inherited configuration. The
 * sealed load-or-create hook records OzC_Database_ODBC as the database class. Unlike the MySQL
 * variant, it does not override GetSampleTable.
 */
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Namespace = "Ozeki", Name = "OzC_DBMessaging_ODBC")]
    [OzA_Description(
        DescriptionTitle = "SQL messaging",
        Description = "Setup two database tables in your database server: ozekimessageout and ozekimessagein. " +
            "Ozekimessageout will be use for sending, the other will be used for receiving. " +
            "Outgoing messages will be automatically picked up from ozekimessageout and will be delivered. " +
            "Incoming messages will be inserted into ozekimessagein. " +
            "This allows you to do messaing from your database system.",
        Description100 = "With the help of this connection you can use a ODBC database server to send and receive messages.",
        Order = 55)]
    [OzA_NiceTypeName("ODBC", ShortName = "ODBC", LCFrist = "ODBC")]
    [OzA_Icon("OzDatabaseConnection_ODBC.svg", Mini16x16 = "OzDatabaseConnection_ODBCMini.svg")]
    public class OzC_DBMessaging_ODBC : OzC_DatabaseMessaging
    {
        public OzC_DBMessaging_ODBC()
            : base()
        {
            // These override the connection type and connection details that the base constructor
            // set up on ConfigOfDBConnection.DB.
            this.ConfigOfDBConnection.DB.ConnectionType = OzDatabaseConnectionType.ODBC;
            this.ConfigOfDBConnection.DB.ConnectionDetails = new OzDatabaseConnStringGen_ODBC();
        }

        protected sealed override void PerformInitLoadedOrCreated4(OzCreateAction createAction)
        {
            // DBType is set in this hook because DataContract deserialization skips the
            // constructor.
            this.ConfigOfDBConnection.DBType = typeof(OzC_Database_ODBC);
        }
    }
}
