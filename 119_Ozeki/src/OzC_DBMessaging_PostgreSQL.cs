/*
 * Configures a database-messaging connection for PostgreSQL. The constructor sets the PostgreSQL
 * connection type and its connection-string generator on the inherited configuration. The sealed
 * load-or-create hook records OzC_Database_PostgreSQL as the database class to instantiate.
 */
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Namespace = "Ozeki", Name = "OzC_DBMessaging_PostgreSQL")]
    [OzA_Description(
        DescriptionTitle = "SQL messaging",
        Description = "Setup two database tables in your database server: ozekimessageout and ozekimessagein. " +
            "Ozekimessageout will be use for sending, the other will be used for receiving. " +
            "Outgoing messages will be automatically picked up from ozekimessageout and will be delivered. " +
            "Incoming messages will be inserted into ozekimessagein. " +
            "This allows you to do messaing from your database system.",
        Description100 = "With the help of this connection you can use a PostgreSQL database server to send and receive messages.",
        Order = 54)]
    [OzA_NiceTypeName("PostgreSQL", ShortName = "PostgreSQL", LCFrist = "PostgreSQL")]
    [OzA_Icon("OzDatabaseConnection_PostgreSQL.svg", Mini16x16 = "OzDatabaseConnection_PostgreSQLMini.svg")]
    public class OzC_DBMessaging_PostgreSQL : OzC_DatabaseMessaging
    {
        public OzC_DBMessaging_PostgreSQL()
            : base()
        {
            // These replace the connection type and details that the base constructor prepared on
            // ConfigOfDBConnection.DB.
            this.ConfigOfDBConnection.DB.ConnectionType = OzDatabaseConnectionType.PostgreSQL;
            this.ConfigOfDBConnection.DB.ConnectionDetails = new OzDatabaseConnStringGen_PostgreSQL();
        }

        protected sealed override void PerformInitLoadedOrCreated4(OzCreateAction createAction)
        {
            // This is assigned here as well as in the constructor's scope, because DataContract
            // deserialization does not run constructors.
            this.ConfigOfDBConnection.DBType = typeof(OzC_Database_PostgreSQL);
        }
    }
}
