/*
 * Defines the PostgreSQL variant of the database calls extension: the constructor selects the
 * PostgreSQL connection type and attaches a fresh PostgreSQL connection string generator, and the
 * init hook binds the PostgreSQL database class that runs the queries.
 */
using System.Runtime.Serialization;
using Ozeki;

namespace Ozeki
{
    [OzA_NiceTypeName("PostgreSQL Calls", ShortName="PostgreSQL", LCFrist="PostgreSQL")]
    [OzA_Icon("OzDatabaseConnection_PostgreSQL.svg", Mini16x16="OzDatabaseConnection_PostgreSQLMini.svg")]
    [DataContract(Name="OzC_DBCalls_PostgreSQL", Namespace="Ozeki")]
    [OzA_Description(
        Description="Setup two database tables in your database server: ozekicallsout and ozekicallsin. Ozekicallsout will be use for making automated calls, the other will be used for receiving calls. To make a call, insert an OZML script into the ozekicallsout table, the phone system will be pick it up and make the call according to the script. When an incoming call comes in Ozeki will look for a script in the ozekicallsin table.",
        Description100="With the help of this connection you can use your database server to make and receive phone calls",
        DescriptionTitle="SQL messaging",
        Order=54
        )]

    public class OzC_DBCalls_PostgreSQL :
    OzC_DatabaseCalls
    {
        /// <summary>
        /// No server or login defaults are set; the new generator's own initial values apply until
        /// edited.
        /// </summary>
        public OzC_DBCalls_PostgreSQL()
        {            
            this.ConfigOfDBConnection.DB.ConnectionType = OzDatabaseConnectionType.PostgreSQL;
            this.ConfigOfDBConnection.DB.ConnectionDetails = new OzDatabaseConnStringGen_PostgreSQL();
        }

        /// <summary>
        /// Ignores createAction, so each call binds the same class; sealed keeps subclasses from
        /// changing it.
        /// </summary>
        protected sealed override void PerformInitLoadedOrCreated5(OzCreateAction createAction)
        {
            this.ConfigOfDBConnection.DBType = typeof(OzC_Database_PostgreSQL);
        }
    }

}
