/*
 * Defines the SQL Anywhere variant of the database calls extension, which also implements
 * PBX.IOzPbxExtensionWithNumber: the constructor selects the SQLAnywhere connection type with a
 * fresh connection string generator, and the init hook binds the matching database class.
 */
using System.Runtime.Serialization;
using Ozeki;

namespace Ozeki
{
    [OzA_NiceTypeName("SQLAnywhere Calls", ShortName="SQLAnywhere", LCFrist="SQLAnywhere")]
    [OzA_Icon("OzDatabaseConnection_SQLAnywhere.svg", Mini16x16="OzDatabaseConnection_SQLAnywhereMini.svg")]
    [DataContract(Name="OzC_DBCalls_SQLAnywhere", Namespace="Ozeki")]
    [OzA_Description(
        Description="Setup two database tables in your database server: ozekicallsout and ozekicallsin. Ozekicallsout will be use for making automated calls, the other will be used for receiving calls. To make a call, insert an OZML script into the ozekicallsout table, the phone system will be pick it up and make the call according to the script. When an incoming call comes in Ozeki will look for a script in the ozekicallsin table.",
        Description100="With the help of this connection you can use your database server to make and receive phone calls",
        DescriptionTitle="SQL messaging",
        Order=57
        )]

    public class OzC_DBCalls_SQLAnywhere :
    OzC_DatabaseCalls,
    PBX.IOzPbxExtensionWithNumber
    {
        /// <summary>
        /// The fresh generator supplies whatever initial values it has; no server or login defaults
        /// are written here.
        /// </summary>
        public OzC_DBCalls_SQLAnywhere()
        {            
            this.ConfigOfDBConnection.DB.ConnectionType = OzDatabaseConnectionType.SQLAnywhere;
            this.ConfigOfDBConnection.DB.ConnectionDetails = new OzDatabaseConnStringGen_SQLAnywhere();
        }

        /// <summary>
        /// Ignores createAction, so every call binds the same database class; being sealed, no
        /// subclass can swap it.
        /// </summary>
        protected sealed override void PerformInitLoadedOrCreated5(OzCreateAction createAction)
        {
            this.ConfigOfDBConnection.DBType = typeof(OzC_Database_SQLAnywhere);
        }
    }
}
