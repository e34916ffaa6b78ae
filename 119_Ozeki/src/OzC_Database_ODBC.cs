/*
 * Defines the ODBC connection type and its settings. The constructor tags the configuration as
 * ODBC and installs an OzDatabaseConnStringGen_ODBC, which Preferenes casts back to. The five text
 * fields of that settings object feed MakeConnectionString.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("ODBC Database", ShortName = "ODBC")]
    [OzA_Icon("OzDatabaseConnection_ODBC.svg", Mini16x16 = "OzDatabaseConnection_ODBCMini.svg")]
    [DataContract(Name = "OzC_Database_ODBC", Namespace = "Ozeki")]
    [OzA_Description("It is an interface (API) designed for use with the C programming language for accessing SQL database management systems.")]
    public class OzC_Database_ODBC : OzC_Database
    {
        /// <summary>
        /// Throws InvalidCastException if ConnectionDetails no longer holds an
        /// OzDatabaseConnStringGen_ODBC, such as the one the constructor installs.
        /// </summary>
        public OzDatabaseConnStringGen_ODBC Preferenes => (OzDatabaseConnStringGen_ODBC)this.ConfigOfDBConnection.DB.ConnectionDetails;

        public OzC_Database_ODBC()
        {
            this.ConfigOfDBConnection.DB.ConnectionType = OzDatabaseConnectionType.ODBC;
            this.ConfigOfDBConnection.DB.ConnectionDetails = new OzDatabaseConnStringGen_ODBC();
        }
    }

    [DataContract]
    public class OzDatabaseConnStringGen_ODBC : OzDatabaseConnectionStringGenerator
    {
        [DataMember()]
        [OzA_Form("Driver", Label = "Driver", Type = typeof(OzGPC_TextBox))]
        public string Driver { get; set; }

        [DataMember()]
        [OzA_Form("Server", Label = "Server", Type = typeof(OzGPC_TextBox))]
        public string Server { get; set; }

        [DataMember()]
        [OzA_Form("Database", Label = "Database", Type = typeof(OzGPC_TextBox))]
        public string Database { get; set; }

        [DataMember()]
        [OzA_Form("User", Label = "User", Type = typeof(OzGPC_TextBox))]
        public string User { get; set; }

        [DataMember()]
        [OzA_Form("Password", Type = typeof(OzGPC_PasswordBoxSimple), Label = "Password")]
        public string Password { get; set; }

        /// <summary>
        /// Placeholder values that leave every field non-null. A connection saved without edits
        /// carries them into its connection string.
        /// </summary>
        public OzDatabaseConnStringGen_ODBC()
        {
            this.Driver = "{SQL Server}";
            this.Server = ".\\SQLEXPRESS";
            this.User = "myUsername";
            this.Password = "myPassword";
            this.Database = "myDatabase";
        }

        public override string MakeConnectionString()
        {
            // Plain concatenation, so a null field leaves an empty value instead of throwing. The
            // result lists Driver, Server, User, password and Database pairs in that order, each
            // ending with a semicolon, and the driver value's braces are kept as typed.
            return "Driver=" + this.Driver + "; Server=" + this.Server + "; User=" + this.User + "; password=" + this.Password + "; Database=" + this.Database + ";";
        }
    }
}
