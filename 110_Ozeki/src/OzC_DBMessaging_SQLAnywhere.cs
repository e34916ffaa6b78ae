/*
 * Sets up the SQLAnywhere version of the database messaging connection. The constructor picks the
 * SQLANYWHERE connection type with a fresh SQLAnywhere connection-string generator, and the init
 * hook names OzC_Database_SQLAnywhere as the paired database component type. Unlike the MS Access
 * version, no status-update SQL is set here.
 */
namespace Ozeki
{    
    [OzA_NiceTypeName("SQLAnywhere", ShortName = "SQLAnywhere", LCFrist = "SQLAnywhere")]
    [OzA_Icon("OzDatabaseConnection_SQLAnywhere.svg", Mini16x16 = "OzDatabaseConnection_SQLAnywhereMini.svg")]
    [OzA_Description(Order = 57, Description = "Setup two database tables in your database server: ozekimessageout and ozekimessagein. Ozekimessageout will be use for sending, the other will be used for receiving. Outgoing messages will be automatically picked up from ozekimessageout and will be delivered. Incoming messages will be inserted into ozekimessagein. This allows you to do messaing from your database system.", DescriptionTitle = "SQL messaging", Description100 = "With the help of this connection you can use a SQLAnywhere database server to send and receive messages.")]
    [System.Runtime.Serialization.DataContract(Name = "OzC_DBMessaging_SQLAnywhere", Namespace = "Ozeki")]
    public class OzC_DBMessaging_SQLAnywhere : OzC_DatabaseMessaging
    {
        public OzC_DBMessaging_SQLAnywhere()
        {
            ConfigOfDBConnection.DB.ConnectionType = OzDatabaseConnectionType.SQLANYWHERE;
            // ConnectionType and ConnectionDetails are set together so both name the same database
            // kind.
            ConfigOfDBConnection.DB.ConnectionDetails = new OzDatabaseConnStringGen_SQLAnywhere();
        }

        /// <summary>
        /// Sealed, so subclasses cannot change which database component type is paired with this
        /// connection.
        /// </summary>
        protected sealed override void PerformInitLoadedOrCreated4(OzCreateAction createAction)
        {
            ConfigOfDBConnection.DBType = typeof(OzC_Database_SQLAnywhere);
        }
    } //class OzC_DBMessaging_SQLAnywhere
}
