/*
 * Sets up the MS Access version of the database messaging connection. The constructor picks the MS
 * Access connection type and a new MS Access connection-string generator, and fills in the
 * status-update SQL that is run against ozekimessageout. The init hook names OzC_Database_MSAccess
 * as the database component type to use.
 */
namespace Ozeki
{    
    [OzA_NiceTypeName("MS Access", ShortName = "MS Access", LCFrist = "MS Access")]
    [OzA_Icon("OzDatabaseConnection_MSAccess.svg", Mini16x16 = "OzDatabaseConnection_MSAccessMini.svg")]
    [OzA_Description(Order = 51, Description = "Setup two database tables in your database server: ozekimessageout and ozekimessagein. Ozekimessageout will be use for sending, the other will be used for receiving. Outgoing messages will be automatically picked up from ozekimessageout and will be delivered. Incoming messages will be inserted into ozekimessagein. This allows you to do messaing from your database system.", DescriptionTitle = "SQL messaging", Description100 = "With the help of this connection you can use a MSAccess database server to send and receive messages.")]
    [System.Runtime.Serialization.DataContract(Name = "OzC_DBMessaging_MSAccess", Namespace = "Ozeki")]
    public class OzC_DBMessaging_MSAccess : OzC_DatabaseMessaging
    {
        public OzC_DBMessaging_MSAccess()
        {
            ConfigOfDBConnection.DB.ConnectionType = OzDatabaseConnectionType.MSAccess;
            ConfigOfDBConnection.DB.ConnectionDetails = new OzDatabaseConnStringGen_MSAccess();
            // Each template moves one outgoing row through its status: 'sending' once polled, then
            // 'sent' or 'notsent' on submit, then 'delivered' or 'undelivered'. $senttime is
            // quoted in the SQL and $id is not, so the id goes in as a bare value.
            ConfigOfDBConnection.SQLUpdateOnPollingWasSuccessful = "UPDATE ozekimessageout SET status='sending' WHERE id=$id";
            ConfigOfDBConnection.SQLUpdateOnSubmitAccepted = "UPDATE ozekimessageout SET status='sent', senttime='$senttime' WHERE id=$id";
            ConfigOfDBConnection.SQLUpdateOnSubmitRejected = "UPDATE ozekimessageout SET status='notsent' WHERE id=$id";
            ConfigOfDBConnection.SQLUpdateOnSuccessfulDelivery = "UPDATE ozekimessageout SET status='delivered' WHERE id=$id";
            ConfigOfDBConnection.SQLUpdateOnDeliveryFailure = "UPDATE ozekimessageout SET status='undelivered' WHERE id=$id";
        }

        /// <summary>
        /// Sealed, so a further subclass cannot swap the database component type set here.
        /// </summary>
        protected sealed override void PerformInitLoadedOrCreated4(OzCreateAction createAction)
        {
            ConfigOfDBConnection.DBType = typeof(OzC_Database_MSAccess);
        }
    } //class OzC_DBMessaging_MSAccess
}
