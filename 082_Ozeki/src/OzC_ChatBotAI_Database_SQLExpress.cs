using Ozeki.Ext.Database;
using Ozeki.Ext.Database.Windows;
using System.Runtime.Serialization;
using Ozeki.Common;
using System.Xml.Serialization;

namespace Ozeki
{
    /// <summary>
    /// OzC_ChatBotAI_Database_SQLExpress is a subclass of OzC_ChatBotAI_Database. It connects to an SQL Express database.
    /// </summary>
    [OzA_NiceTypeName("MS SQL Express", ShortName = "MS SQL Express", LCFrist = "MS SQL Express")]
    [OzA_Icon("OzDatabaseConnection_SQLExpress.svg", Mini16x16 = "OzDatabaseConnection_SQLExpressMini.svg")]
    [DataContract(Name = "OzC_ChatBotAI_Database_SQLExpress", Namespace = "Ozeki")]
    [OzA_Description(Description = "With the help of this connection you can use human language to execute SQL commands on a Microsoft SQL Express database.",
        Description100 = "With the help of this connection you can use human language to execute SQL commands on a Microsoft SQL Express database.",
        DescriptionTitle = "SQL messaging", Order = 50)]
    public class OzC_ChatBotAI_Database_SQLExpress : OzC_ChatBotAI_Database
    {
        /// <summary>
        /// Creates a new SQL Express database connection. 
        /// </summary>
        public OzC_ChatBotAI_Database_SQLExpress()
        {
            // Sets the SQL Express type together with its own connection string generator, so the
            // connection details that are edited and saved match the selected type from the start.
            ConfigOfDBConnection.DB.ConnectionType = OzDatabaseConnectionType.SQLExpress;
            ConfigOfDBConnection.DB.ConnectionDetails = new OzDatabaseConnStringGen_SQLExpress();
        }

        /// <summary>
        /// Performes the initialization of the Database component.
        /// </summary>
        protected sealed override void PerformInitLoadedOrCreated4(OzCreateAction createAction)
        {
            // Runs for both loaded and newly created components, so the database type is always
            // set no matter how the instance came about. Sealed to keep this class's value.
            ConfigOfDBConnection.DBType = typeof(OzC_ChatBotAI_Database_SQLExpress);
        }
    }
}
