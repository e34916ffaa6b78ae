/*
 * Configures a database messaging connection for Microsoft SQL Server. The constructor fills in
 * the connection type and an SQL Server connection-string generator. After loading or creation,
 * the class names the database class to use for the link.
 */
using System.Runtime.Serialization;
using System.Runtime.CompilerServices;

using Ozeki;
using Ozeki.Common;

namespace Ozeki
{
    [OzA_NiceTypeName("MS SQL Server", ShortName = "MS SQL")]
    [OzA_Icon("OzDatabaseConnection_SQLExpress.svg", Mini16x16 = "OzDatabaseConnection_SQLExpressMini.svg")]
    [DataContract(Namespace = "Ozeki", Name="OzC_DBMessaging_SQLServer")]
    [OzA_Description(DescriptionTitle = "SQL messaging", Order = 50, Description = "Setup two database tables in your database server: ozekimessageout and ozekimessagein. Ozekimessageout will be use for sending, the other will be used for receiving. Outgoing messages will be automatically picked up from ozekimessageout and will be delivered. Incoming messages will be inserted into ozekimessagein. This allows you to do messaing from your database system.", Description100 = "With the help of this connection you can use a Microsoft SQL Server database server to send and receive messages.")]
    public class OzC_DBMessaging_SQLServer : OzC_DatabaseMessaging
    {
        public OzC_DBMessaging_SQLServer()
        {
            // These two settings are made together, so a new instance always starts with a
            // matching type and an SQL Server connection-string editor.
            ConfigOfDBConnection.DB.ConnectionType = OzDatabaseConnectionType.SQLServer;
            ConfigOfDBConnection.DB.ConnectionDetails = new OzDatabaseConnStringGen_SQLServer();
        }

        sealed override protected void PerformInitLoadedOrCreated4(OzCreateAction createAction)
        {
            // Runs after the instance is loaded or created, so even a restored configuration ends
            // up pointing at OzC_Database_SQLServer.
            ConfigOfDBConnection.DBType = typeof(OzC_Database_SQLServer);
        }
    }
}
