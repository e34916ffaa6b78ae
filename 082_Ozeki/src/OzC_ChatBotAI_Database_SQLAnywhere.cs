namespace Ozeki
{
    using Ozeki.Ext.Database.Windows;
    using Ozeki.Ext.Database;
    using System.Runtime.Serialization;
    using Ozeki.Common;
    using System.Xml.Serialization;



    /// <summary>
    /// OzC_ChatBotAI_Database_SQLAnywhere is a subclass of OzC_ChatBotAI_Database. It connects to an SQL Anywhere database.
    /// </summary>
    [OzA_NiceTypeName("SQLAnywhere", ShortName = "SQLAnywhere", LCFrist = "SQLAnywhere")]
    [OzA_Icon("OzDatabaseConnection_SQLAnywhere.svg", Mini16x16 = "OzDatabaseConnection_SQLAnywhereMini.svg")]
    [DataContract(Name = "OzC_ChatBotAI_Database_SQLAnywhere", Namespace = "Ozeki")]
    [OzA_Description(Description = "With the help of this connection you can use human language to execute SQL commands on an SQL Anywhere database.",
        Description100 = "With the help of this connection you can use human language to execute SQL commands on an SQL Anywhere database.",
        DescriptionTitle = "SQL messaging", Order = 57)]
    public class OzC_ChatBotAI_Database_SQLAnywhere : OzC_ChatBotAI_Database
    {
        /// <summary>
        /// Creates a new SQL Anywhere database connection.
        /// </summary>
        public OzC_ChatBotAI_Database_SQLAnywhere()
        {
            // Sets the connection type to SQL Anywhere and pairs it with the SQL Anywhere
            // connection string generator. Both are set in the constructor so a freshly created
            // bot already has matching defaults.
            ConfigOfDBConnection.DB.ConnectionType = OzDatabaseConnectionType.SQLAnywhere;
            ConfigOfDBConnection.DB.ConnectionDetails = new OzDatabaseConnStringGen_SQLAnywhere();
        }

        /// <summary>
        /// Performes the initialization of the Database component.
        /// </summary>
        protected sealed override void PerformInitLoadedOrCreated4(OzCreateAction createAction)
        {
            // Sets the database type on every load or creation, not just the first one, so
            // restored instances carry it too. Sealed so no subclass can change it.
            ConfigOfDBConnection.DBType = typeof(OzC_ChatBotAI_Database_SQLAnywhere);
        }
    }
}
