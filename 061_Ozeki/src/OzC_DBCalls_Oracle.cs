/*
 * Defines the Oracle variant of the database calls extension: the constructor selects the Oracle
 * connection type with a fresh Oracle connection string generator, and the init hook binds the
 * Oracle database class.
 */
using System.Runtime.Serialization;
using Ozeki;

namespace Ozeki
{
    [OzA_NiceTypeName("Oracle Calls", ShortName="Oracle", LCFrist="Oracle")]
    [OzA_Icon("OzDatabaseConnection_Oracle.svg", Mini16x16="OzDatabaseConnection_OracleMini.svg")]
    [DataContract(Name="OzC_DBCalls_Oracle", Namespace="Ozeki")]
    [OzA_Description(
        Description="Setup two database tables in your database server: ozekicallsout and ozekicallsin. Ozekicallsout will be use for making automated calls, the other will be used for receiving calls. To make a call, insert an OZML script into the ozekicallsout table, the phone system will be pick it up and make the call according to the script. When an incoming call comes in Ozeki will look for a script in the ozekicallsin table.",
        Description100="With the help of this connection you can use your database server to make and receive phone calls",
        DescriptionTitle="SQL messaging",
        Order=52
        )]

    public class OzC_DBCalls_Oracle :
    OzC_DatabaseCalls
    {
        /// <summary>
        /// No connection defaults are set here; the new generator's initial values apply.
        /// </summary>
        public OzC_DBCalls_Oracle()
        {            
            this.ConfigOfDBConnection.DB.ConnectionType = OzDatabaseConnectionType.ORACLE;
            this.ConfigOfDBConnection.DB.ConnectionDetails = new OzDatabaseConnStringGen_Oracle();
        }

        /// <summary>
        /// Unlike its sibling database call types, this override is not sealed, so a derived class
        /// may replace it; createAction is ignored.
        /// </summary>
        protected override void PerformInitLoadedOrCreated5(OzCreateAction createAction)
        {
            this.ConfigOfDBConnection.DBType = typeof(OzC_Database_Oracle);
        }
    }

}
