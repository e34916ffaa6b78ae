/*
 * Defines the ODBC variant of the database calls extension: the constructor switches the shared
 * connection settings to ODBC with a fresh ODBC connection string generator, and the init hook
 * binds the ODBC database class that runs the queries.
 */
using System.Runtime.Serialization;
using Ozeki;

namespace Ozeki
{
    [OzA_NiceTypeName("ODBC Calls", ShortName="ODBC", LCFrist="ODBC")]
    [OzA_Icon("OzDatabaseConnection_ODBC.svg", Mini16x16="OzDatabaseConnection_ODBCMini.svg")]
    [DataContract(Name="OzC_DBCalls_ODBC", Namespace="Ozeki")]
    [OzA_Description(
        Description="Setup two database tables in your database server: ozekicallsout and ozekicallsin. Ozekicallsout will be use for making automated calls, the other will be used for receiving calls. To make a call, insert an OZML script into the ozekicallsout table, the phone system will be pick it up and make the call according to the script. When an incoming call comes in Ozeki will look for a script in the ozekicallsin table.",
        Description100="With the help of this connection you can use your database server to make and receive phone calls",
        DescriptionTitle="SQL messaging",
        Order=55
        )]

    public class OzC_DBCalls_ODBC :
    OzC_DatabaseCalls
    {
        /// <summary>
        /// Unlike the MySQL variant, no server or login defaults are filled in; the generator keeps
        /// its own initial values until edited.
        /// </summary>
        public OzC_DBCalls_ODBC()
        {            
            this.ConfigOfDBConnection.DB.ConnectionType = OzDatabaseConnectionType.ODBC;
            this.ConfigOfDBConnection.DB.ConnectionDetails = new OzDatabaseConnStringGen_ODBC();
        }

        /// <summary>
        /// Sealed, and ignores createAction, so each call binds the same database class.
        /// </summary>
        protected sealed override void PerformInitLoadedOrCreated5(OzCreateAction createAction)
        {
            this.ConfigOfDBConnection.DBType = typeof(OzC_Database_ODBC);
        }
    }

}
