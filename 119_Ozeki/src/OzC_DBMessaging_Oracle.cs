/*
 * Configures a database-messaging connection for Oracle. The constructor sets the Oracle
 * connection type and a connection-string generator, and it turns on reconnect-on-error. The
 * load-or-create hook records the Oracle database class. The class also overrides how pending
 * update entries are executed: each entry's SQL and message are handed to updateSQLAndSendMessage
 * one at a time.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Namespace = "Ozeki", Name = "OzC_DBMessaging_Oracle")]
    [OzA_Description(
        DescriptionTitle = "SQL messaging",
        Description = "Setup two database tables in your database server: ozekimessageout and ozekimessagein. " +
            "Ozekimessageout will be use for sending, the other will be used for receiving. " +
            "Outgoing messages will be automatically picked up from ozekimessageout and will be delivered. " +
            "Incoming messages will be inserted into ozekimessagein. " +
            "This allows you to do messaing from your database system.",
        Description100 = "With the help of this connection you can use a Oracle database server to send and receive messages.",
        Order = 52)]
    [OzA_NiceTypeName("Oracle", ShortName = "Oracle", LCFrist = "Oracle")]
    [OzA_Icon("OzDatabaseConnection_Oracle.svg", Mini16x16 = "OzDatabaseConnection_OracleMini.svg")]
    public class OzC_DBMessaging_Oracle : OzC_DatabaseMessaging
    {
        public OzC_DBMessaging_Oracle()
            : base()
        {
            this.ConfigOfDBConnection.DB.ConnectionType = OzDatabaseConnectionType.ORACLE;
            this.ConfigOfDBConnection.DB.ConnectionDetails = new OzDatabaseConnStringGen_Oracle();
            // Only this variant sets ReconnectOnError, so the Oracle connection is re-established
            // after an error.
            this.ConfigOfDBConnection.DB.ReconnectOnError = true;
        }

        /// <summary>
        /// Unlike the other variants, this override is not sealed, so a subclass may still change
        /// DBType.
        /// </summary>
        protected override void  PerformInitLoadedOrCreated4(OzCreateAction createAction)
        {
            this.ConfigOfDBConnection.DBType = typeof(OzC_Database_Oracle);
        }

        /// <summary>
        /// Each entry gets its own call with a one-element message array, so every SQL statement
        /// stays paired with exactly its own message. An empty list makes no calls.
        /// </summary>
        protected override void executeUpdateAndSend(List<OzDbMessageUpdateEntry> part)
        {
            foreach (var i in part)
            {
                var sqlstring = i.SQLString;
                OzMessage[] messages = new OzMessage[] { i.Message };
                this.updateSQLAndSendMessage(sqlstring, messages);

            }
        }
    }
}
