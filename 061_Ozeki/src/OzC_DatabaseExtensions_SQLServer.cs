/*
 * Defines two Microsoft SQL variants of the database calls extension, SQL Express and full SQL
 * Server, each implementing PBX.IOzPbxExtensionWithNumber. Both follow one pattern: the
 * constructor sets the connection type and a fresh connection string generator, and the sealed
 * init hook binds the matching database class. They share icons and Order 50, and differ in type
 * names, contract names and the classes they bind.
 */
using System.Runtime.Serialization;
using Ozeki;

namespace Ozeki
{
    /// <summary>
    /// The DataContract name matches the class name, keeping its serialized contract apart from the
    /// SQL Server type's, although both show the same icons in lists.
    /// </summary>
    [OzA_NiceTypeName("MS SQL Express Calls", ShortName="MS SQL Express", LCFrist="MS SQL Express")]
    [OzA_Icon("OzDatabaseConnection_SQLExpress.svg", Mini16x16="OzDatabaseConnection_SQLExpressMini.svg")]
    [DataContract(Name="OzC_DBCalls_SQLExpress", Namespace="Ozeki")]
    [OzA_Description(
        Description="Setup two database tables in your database server: ozekicallsout and ozekicallsin. Ozekicallsout will be use for making automated calls, the other will be used for receiving calls. To make a call, insert an OZML script into the ozekicallsout table, the phone system will be pick it up and make the call according to the script. When an incoming call comes in Ozeki will look for a script in the ozekicallsin table.",
        Description100="With the help of this connection you can use your database server to make and receive phone calls",
        DescriptionTitle="SQL messaging",
        Order=50
        )]

    public class OzC_DBCalls_SQLExpress :
    OzC_DatabaseCalls, 
    PBX.IOzPbxExtensionWithNumber
    {
        /// <summary>
        /// No server or login defaults are written; the SQL Express generator's own initial values
        /// apply.
        /// </summary>
        public OzC_DBCalls_SQLExpress()
        {            
            this.ConfigOfDBConnection.DB.ConnectionType = OzDatabaseConnectionType.SQLExpress;
            this.ConfigOfDBConnection.DB.ConnectionDetails = new OzDatabaseConnStringGen_SQLExpress();
        }

        protected sealed override void PerformInitLoadedOrCreated5(OzCreateAction createAction)
        {
            this.ConfigOfDBConnection.DBType = typeof(OzC_Database_SQLExpress);
        }

    }
    
    /// <summary>
    /// Unlike the Express type, this nice type name sets no LCFrist value.
    /// </summary>
    [OzA_NiceTypeName("MS SQL Server Calls", ShortName="MS SQL")]
    [OzA_Icon("OzDatabaseConnection_SQLExpress.svg", Mini16x16="OzDatabaseConnection_SQLExpressMini.svg")]
    [DataContract(Name="OzC_DBCalls_SQLServer", Namespace="Ozeki")]
    [OzA_Description(
        Description="Setup two database tables in your database server: ozekicallsout and ozekicallsin. Ozekicallsout will be use for making automated calls, the other will be used for receiving calls. To make a call, insert an OZML script into the ozekicallsout table, the phone system will be pick it up and make the call according to the script. When an incoming call comes in Ozeki will look for a script in the ozekicallsin table.",
        Description100="With the help of this connection you can use your database server to make and receive phone calls",
        DescriptionTitle="SQL messaging",
        Order=50
        )]
    public class OzC_DBCalls_SQLServer :
    OzC_DatabaseCalls,
    PBX.IOzPbxExtensionWithNumber
    {
        public OzC_DBCalls_SQLServer()
        {            
            this.ConfigOfDBConnection.DB.ConnectionType = OzDatabaseConnectionType.SQLServer;
            this.ConfigOfDBConnection.DB.ConnectionDetails = new OzDatabaseConnStringGen_SQLServer();
        }

        /// <summary>
        /// Ignores createAction and, on every call, binds the full SQL Server database class rather
        /// than the Express one.
        /// </summary>
        protected sealed override void PerformInitLoadedOrCreated5(OzCreateAction createAction)
        {
            this.ConfigOfDBConnection.DBType = typeof(OzC_Database_SQLServer);
        }
    }

}
