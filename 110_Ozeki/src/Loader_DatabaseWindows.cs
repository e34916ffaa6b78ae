/*
 * Registers the Windows database back-ends with the framework. CreateTypes first adds the concrete
 * connection, messaging and reporter classes to the type selectors of their base types. It then
 * maps each OzDatabaseConnectionType value to an ADO.NET connection class and a command class. The
 * CreateFeatures and CreateApps hooks are empty.
 */
using Ozeki.Ext.Database;

namespace Ozeki
{
    public class Loader_DatabaseWindows : OzLoader
    {
        /// <summary>
        /// Runs all five registration helpers in order and does not use the context argument.
        /// </summary>
        public override void CreateTypes(object context)
        {
            addTypeSelectorConn();
            addTypeSelectorMessaging();
            addTypeSelectorReporting();
            registeringConn();
            registeringCommand();
        }

        /// <summary>
        /// Empty, so this loader contributes no features; CreateApps below is empty in the same
        /// way.
        /// </summary>
        public override void CreateFeatures(object context)
        {
            
        }

        public override void CreateApps(object context)
        {

        }

        void addTypeSelectorConn()
        {
            // Five connection subtypes are registered under OzC_Database. The same five back-ends
            // (SQL Server, SQL Express, Access, OLEDB, SQL Anywhere) recur in every helper below.
            OzTypeSelector_Reg<OzC_Database>.RegisterType(typeof(OzC_Database_SQLServer));
            OzTypeSelector_Reg<OzC_Database>.RegisterType(typeof(OzC_Database_SQLExpress));
            OzTypeSelector_Reg<OzC_Database>.RegisterType(typeof(OzC_Database_MSAccess));
            OzTypeSelector_Reg<OzC_Database>.RegisterType(typeof(OzC_Database_OLEDB));
            OzTypeSelector_Reg<OzC_Database>.RegisterType(typeof(OzC_Database_SQLAnywhere));
        }
        void addTypeSelectorMessaging()
        {
            OzTypeSelector_Reg<OzC_DatabaseMessaging>.RegisterType(typeof(OzC_DBMessaging_SQLServer));
            OzTypeSelector_Reg<OzC_DatabaseMessaging>.RegisterType(typeof(OzC_DBMessaging_SQLExpress));
            OzTypeSelector_Reg<OzC_DatabaseMessaging>.RegisterType(typeof(OzC_DBMessaging_MSAccess));
            OzTypeSelector_Reg<OzC_DatabaseMessaging>.RegisterType(typeof(OzC_DBMessaging_OLEDB));
            OzTypeSelector_Reg<OzC_DatabaseMessaging>.RegisterType(typeof(OzC_DBMessaging_SQLAnywhere));
        }
        void addTypeSelectorReporting()
        {
            // This helper registers six reporter types, while the others register five. The extra
            // one is OzMessageReporter_SQLServer_Fast, a second SQL Server reporter with no
            // connection type of its own here.
            OzTypeSelector_Reg<OzMessageReporter>.RegisterType(typeof(OzMessageReporter_SQLServer));
            OzTypeSelector_Reg<OzMessageReporter>.RegisterType(typeof(OzMessageReporter_SQLExpress));
            OzTypeSelector_Reg<OzMessageReporter>.RegisterType(typeof(OzMessageReporter_SQLServer_Fast));
            OzTypeSelector_Reg<OzMessageReporter>.RegisterType(typeof(OzMessageReporter_MSAccess));
            OzTypeSelector_Reg<OzMessageReporter>.RegisterType(typeof(OzMessageReporter_SQLAnywhere));
            OzTypeSelector_Reg<OzMessageReporter>.RegisterType(typeof(OzMessageReporter_OLEDB));
        }
        void registeringConn()
        {
            // Several connection types share a provider: SQLServer and SQLExpress both use
            // SqlConnection, MSAccess and OLEDB both use OleDbConnection, and SQLAnywhere goes
            // through ODBC.
            OzDatabase_Provider.RegisterConnectionProvider(OzDatabaseConnectionType.SQLServer, typeof(System.Data.SqlClient.SqlConnection));
            OzDatabase_Provider.RegisterConnectionProvider(OzDatabaseConnectionType.SQLExpress, typeof(System.Data.SqlClient.SqlConnection));
            OzDatabase_Provider.RegisterConnectionProvider(OzDatabaseConnectionType.MSAccess, typeof(System.Data.OleDb.OleDbConnection));
            OzDatabase_Provider.RegisterConnectionProvider(OzDatabaseConnectionType.OLEDB, typeof(System.Data.OleDb.OleDbConnection));
            OzDatabase_Provider.RegisterConnectionProvider(OzDatabaseConnectionType.SQLAnywhere, typeof(System.Data.Odbc.OdbcConnection));            
        }
        void registeringCommand()
        {
            // Each connection type is given the command class from the same ADO.NET provider that
            // registeringConn gave it. When adding a back-end, keep these two methods in step.
            OzDatabase_Provider.RegisterMessagingProvider(OzDatabaseConnectionType.SQLServer, typeof(System.Data.SqlClient.SqlCommand));
            OzDatabase_Provider.RegisterMessagingProvider(OzDatabaseConnectionType.SQLExpress, typeof(System.Data.SqlClient.SqlCommand));
            OzDatabase_Provider.RegisterMessagingProvider(OzDatabaseConnectionType.MSAccess, typeof(System.Data.OleDb.OleDbCommand));
            OzDatabase_Provider.RegisterMessagingProvider(OzDatabaseConnectionType.OLEDB, typeof(System.Data.OleDb.OleDbCommand));
            OzDatabase_Provider.RegisterMessagingProvider(OzDatabaseConnectionType.SQLAnywhere, typeof(System.Data.Odbc.OdbcCommand));
        }
    }
}
