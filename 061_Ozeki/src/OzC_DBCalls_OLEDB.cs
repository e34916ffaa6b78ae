/*
 * Defines the OLEDB variant of the database calls extension, which also implements
 * PBX.IOzPbxExtensionWithNumber: the constructor points the shared connection settings at OLEDB
 * with a fresh connection string generator, and the init hook binds the OLEDB database class.
 */
using System.Runtime.Serialization;
using Ozeki;
using System.Web;

namespace Ozeki
{
    [OzA_NiceTypeName("OLEDB Calls", ShortName="OLEDB", LCFrist="OLEDB")]
    [OzA_Icon("OzDatabaseConnection_OLEDB.svg", Mini16x16="OzDatabaseConnection_OLEDBMini.svg")]
    [DataContract(Name="OzC_DBCalls_OLEDB", Namespace="Ozeki")]
    [OzA_Description(
        Description="Setup two database tables in your database server: ozekicallsout and ozekicallsin. Ozekicallsout will be use for making automated calls, the other will be used for receiving calls. To make a call, insert an OZML script into the ozekicallsout table, the phone system will be pick it up and make the call according to the script. When an incoming call comes in Ozeki will look for a script in the ozekicallsin table.",
        Description100="With the help of this connection you can use your database server to make and receive phone calls",
        DescriptionTitle="SQL messaging",
        Order=56
        )]

    public class OzC_DBCalls_OLEDB :
    OzC_DatabaseCalls,
    PBX.IOzPbxExtensionWithNumber
    {
        /// <summary>
        /// The fresh generator carries no server or login defaults; those come from the generator's
        /// own initial state.
        /// </summary>
        public OzC_DBCalls_OLEDB()
        {            
            this.ConfigOfDBConnection.DB.ConnectionType = OzDatabaseConnectionType.OLEDB;
            this.ConfigOfDBConnection.DB.ConnectionDetails = new OzDatabaseConnStringGen_OLEDB();
        }

        /// <summary>
        /// createAction is ignored, so every call binds the same database class; sealed stops
        /// subclasses from changing it.
        /// </summary>
        protected sealed override void PerformInitLoadedOrCreated5(OzCreateAction createAction)
        {
            this.ConfigOfDBConnection.DBType = typeof(OzC_Database_OLEDB);
        }
    }

}
