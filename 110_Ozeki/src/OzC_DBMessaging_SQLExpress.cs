/*
 * Sets up the MS SQL Express version of the database messaging connection. The constructor picks
 * the SQLEXPRESS connection type with a fresh SQLExpress connection-string generator, and the init
 * hook names OzC_Database_SQLExpress as the paired database component type. Unlike the MS Access
 * version, no status-update SQL is set here.
 */
namespace Ozeki
{    
    [OzA_NiceTypeName("MS SQL Express", ShortName = "MS SQL Express", LCFrist = "MS SQL Express")]
    [OzA_Icon("OzDatabaseConnection_SQLExpress.svg", Mini16x16 = "OzDatabaseConnection_SQLExpressMini.svg")]
    [OzA_Description(Order = 50, Description = "Setup two database tables in your database server: ozekimessageout and ozekimessagein. Ozekimessageout will be use for sending, the other will be used for receiving. Outgoing messages will be automatically picked up from ozekimessageout and will be delivered. Incoming messages will be inserted into ozekimessagein. This allows you to do messaing from your database system.", DescriptionTitle = "SQL messaging", Description100 = "With the help of this connection you can use a SQLExpress database server to send and receive messages.")]
    [System.Runtime.Serialization.DataContract(Name = "OzC_DBMessaging_SQLExpress", Namespace = "Ozeki")]
    public class OzC_DBMessaging_SQLExpress : OzC_DatabaseMessaging
    {
        public OzC_DBMessaging_SQLExpress()
        {
            ConfigOfDBConnection.DB.ConnectionType = OzDatabaseConnectionType.SQLEXPRESS;
            // ConnectionType and ConnectionDetails are set together so both name the same database
            // kind.
            ConfigOfDBConnection.DB.ConnectionDetails = new OzDatabaseConnStringGen_SQLExpress();
        }

        /// <summary>
        /// Sealed, so subclasses cannot change which database component type is paired with this
        /// connection.
        /// </summary>
        protected sealed override void PerformInitLoadedOrCreated4(OzCreateAction createAction)
        {
            ConfigOfDBConnection.DBType = typeof(OzC_Database_SQLExpress);
        }
    } //class OzC_DBMessaging_SQLExpress
}
