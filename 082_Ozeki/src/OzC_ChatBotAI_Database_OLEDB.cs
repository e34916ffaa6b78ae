/*
 * Configures a chat bot that runs SQL commands on an OleDB database. The constructor sets the
 * connection type and the connection-string generator on the ConfigOfDBConnection it inherits. The
 * initialization override then records a component type for that connection.
 */
using Ozeki.Ext.Database;
using Ozeki.Ext.Database.Windows;
using System.Runtime.Serialization;
namespace Ozeki
{
    /// <summary>
    /// A class representing a database connection to OleDB.
    /// </summary>
    [OzA_NiceTypeName("OLEDB", ShortName = "OLEDB", LCFrist = "OLEDB")]
    [OzA_Icon("OzDatabaseConnection_OLEDB.svg", Mini16x16 = "OzDatabaseConnection_OLEDBMini.svg")]
    [DataContract(Name = "OzC_ChatBotAI_Database_OLEDB", Namespace = "Ozeki")]
    [OzA_Description(Description = "With the help of this connection you can use human language to execute SQL commands on an OleDB database.",
        Description100 = "With the help of this connection you can use human language to execute SQL commands on an OleDB database.",
        DescriptionTitle = "SQL messaging", Order = 56)]
    public class OzC_ChatBotAI_Database_OLEDB : OzC_ChatBotAI_Database
    {
        /// <summary>
        /// Creates a new OleDB database connection.
        /// </summary>
        public OzC_ChatBotAI_Database_OLEDB()
        {
            // Setting the type in the constructor means every new instance starts as an OleDB
            // connection.
            ConfigOfDBConnection.DB.ConnectionType = OzDatabaseConnectionType.OLEDB;
            // The OleDB generator object supplies the connection details.
            ConfigOfDBConnection.DB.ConnectionDetails = new OzDatabaseConnStringGen_OLEDB();
        }

        /// <summary>
        /// Performes the initialization of the Database component.
        /// </summary>
        protected sealed override void PerformInitLoadedOrCreated4(OzCreateAction createAction)
        {
            // The override is sealed, so subclasses cannot change this choice; it assigns this
            // chat bot class itself as DBType.
            ConfigOfDBConnection.DBType = typeof(OzC_ChatBotAI_Database_OLEDB);
        }
    }
}
