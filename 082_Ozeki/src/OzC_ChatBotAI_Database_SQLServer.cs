using Ozeki.Ext.Database;
using Ozeki.Ext.Database.Windows;
using System.Runtime.Serialization;
using Ozeki.Common;
using System.Xml.Serialization;
namespace Ozeki
{
    #region SQLServer
    /// <summary>
    /// A class representing a connection to a MS sql server database.
    /// </summary>
    [OzA_NiceTypeName("MS SQL Server", ShortName = "MS SQL")]
    [OzA_Icon("OzDatabaseConnection_SQLExpress.svg", Mini16x16 = "OzDatabaseConnection_SQLExpressMini.svg")]
    [DataContract(Name = "OzC_ChatBotAI_Database_SQLServer", Namespace = "Ozeki")]
    [OzA_Description(Description = "With the help of this connection you can use human language to execute SQL commands on a Microsoft SQL Server database.",
        Description100 = "With the help of this connection you can use human language to execute SQL commands on a Microsoft SQL Server database.",
        DescriptionTitle = "SQL messaging", Order = 50)]
    public class OzC_ChatBotAI_Database_SQLServer : OzC_ChatBotAI_Database
    {
        /// <summary>
        /// Creates a new SQL Server database connection.
        /// </summary>
        public OzC_ChatBotAI_Database_SQLServer()
        {
            // Sets the SQL Server type and its generator together. This class shares its icon and
            // its Order of 50 with SQL Express, so only the names tell the two apart in the type
            // list.
            ConfigOfDBConnection.DB.ConnectionType = OzDatabaseConnectionType.SQLServer;
            ConfigOfDBConnection.DB.ConnectionDetails = new OzDatabaseConnStringGen_SQLServer();
        }

        /// <summary>
        /// Performes the initialization of the Database component.
        /// </summary>
        protected sealed override void PerformInitLoadedOrCreated4(OzCreateAction createAction)
        {
            // Runs on load as well as on creation, so a saved configuration gets this database
            // type again. Sealed so subclasses keep it.
            ConfigOfDBConnection.DBType = typeof(OzC_ChatBotAI_Database_SQLServer);
        }
    }
    #endregion
}
