/*
 * Configures a chat bot that runs SQL commands on an MS Access database. The constructor sets the
 * connection type and the connection-string generator on the ConfigOfDBConnection it inherits. The
 * initialization override then records the database component type that the connection should use.
 */
using Ozeki.Ext.Database;
using Ozeki.Ext.Database.Windows;
using System.Runtime.Serialization;
using System.Xml.Serialization;
namespace Ozeki
{
    /// <summary>
    /// A class representing a database connection to Microsoft Access.
    /// </summary>
    [OzA_NiceTypeName("MS Access", ShortName = "MS Access", LCFrist = "MS Access")]
    [OzA_Icon("OzDatabaseConnection_MSAccess.svg", Mini16x16 = "OzDatabaseConnection_MSAccessMini.svg")]
    [DataContract(Name = "OzC_ChatBotAI_Database_MSAccess", Namespace = "Ozeki")]
    [OzA_Description(Description = "With the help of this connection you can use human language to execute SQL commands on an MS Access database.",
        Description100 = "With the help of this connection you can use human language to execute SQL commands on an MS Access database.",
        DescriptionTitle = "SQL messaging", Order = 51)]
    public class OzC_ChatBotAI_Database_MSAccess : OzC_ChatBotAI_Database
    {
        /// <summary>
        /// Creates a new MS Access database connection.
        /// </summary>
        public OzC_ChatBotAI_Database_MSAccess()
        {
            // Setting the type in the constructor means every new instance starts as an MS Access
            // connection.
            ConfigOfDBConnection.DB.ConnectionType = OzDatabaseConnectionType.MSAccess;
            // The MS Access generator object supplies the connection details.
            ConfigOfDBConnection.DB.ConnectionDetails = new OzDatabaseConnStringGen_MSAccess();
        }

        /// <summary>
        /// Performes the initialization of the Database component.
        /// </summary>
        protected sealed override void PerformInitLoadedOrCreated4(OzCreateAction createAction)
        {
            // The override is sealed, so subclasses cannot change this choice; it assigns the
            // OzC_Database_MSAccess type as DBType.
            ConfigOfDBConnection.DBType = typeof(OzC_Database_MSAccess);
        }
    }
}
