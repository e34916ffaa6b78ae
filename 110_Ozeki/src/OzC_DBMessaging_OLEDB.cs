/*
 * Sets up the OLEDB version of the database messaging connection. The constructor picks the OLEDB
 * connection type with a fresh OLEDB connection-string generator, and the init hook names
 * OzC_Database_OLEDB as the paired database component type. Unlike the MS Access version, no
 * status-update SQL is set here.
 */
namespace Ozeki
{    
    [OzA_NiceTypeName("OLEDB", ShortName = "OLEDB", LCFrist = "OLEDB")]
    [OzA_Icon("OzDatabaseConnection_OLEDB.svg", Mini16x16 = "OzDatabaseConnection_OLEDBMini.svg")]
    [OzA_Description(Order = 56, Description = "Setup two database tables in your database server: ozekimessageout and ozekimessagein. Ozekimessageout will be use for sending, the other will be used for receiving. Outgoing messages will be automatically picked up from ozekimessageout and will be delivered. Incoming messages will be inserted into ozekimessagein. This allows you to do messaing from your database system.", DescriptionTitle = "SQL messaging", Description100 = "With the help of this connection you can use a OLEDB database server to send and receive messages.")]
    [System.Runtime.Serialization.DataContract(Name = "OzC_DBMessaging_OLEDB", Namespace = "Ozeki")]
    public class OzC_DBMessaging_OLEDB : OzC_DatabaseMessaging
    {
        public OzC_DBMessaging_OLEDB()
        {
            ConfigOfDBConnection.DB.ConnectionType = OzDatabaseConnectionType.OLEDB;
            ConfigOfDBConnection.DB.ConnectionDetails = new OzDatabaseConnStringGen_OLEDB();
        }

        /// <summary>
        /// Sealed, so subclasses cannot change which database component type is paired with this
        /// connection.
        /// </summary>
        protected sealed override void PerformInitLoadedOrCreated4(OzCreateAction createAction)
        {
            ConfigOfDBConnection.DBType = typeof(OzC_Database_OLEDB);
        }
    } //class OzC_DBMessaging_OLEDB
}
