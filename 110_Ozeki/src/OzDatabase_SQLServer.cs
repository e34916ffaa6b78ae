/*
 * Provides the Microsoft SQL Server database connection and the form-backed generator that builds
 * its connection string. The connection's constructor installs a fresh generator in
 * ConfigOfDBConnection.DB.ConnectionDetails, and Preferenes reads that same object back. The
 * generator's serialized properties are edited through form controls, and MakeConnectionString
 * joins them into one string.
 */
using System;
using System.Runtime.Serialization;
using System.Text;
using System.Runtime.CompilerServices;

using Ozeki;
using Ozeki.Common;


namespace Ozeki
{
    [OzA_NiceTypeName("MS SQL Server", ShortName = "MS SQL", LCFrist="MS SQL", Plural ="MS SQL")]
    [OzA_Icon("OzDatabaseConnection_SQLExpress.svg", Mini16x16 = "OzDatabaseConnection_SQLExpressMini.svg")]
    [DataContract(Namespace = "Ozeki", Name="OzC_Database_SQLServer")]
    [OzA_Description("This is a connection to Microsoft SQL Server.")]
    public class OzC_Database_SQLServer : OzC_Database
    {
        /// <summary>
        /// Casts whatever ConnectionDetails holds at the moment of the call. If another generator
        /// type has been stored there, the cast throws InvalidCastException.
        /// </summary>
        public OzDatabaseConnStringGen_SQLServer Preferenes
        {
            get { return ((OzDatabaseConnStringGen_SQLServer)ConfigOfDBConnection.DB.ConnectionDetails); }
        }

        public OzC_Database_SQLServer()
        {
            ConfigOfDBConnection.DB.ConnectionType = OzDatabaseConnectionType.SQLServer;
            ConfigOfDBConnection.DB.ConnectionDetails = new OzDatabaseConnStringGen_SQLServer();
        }
    }


    [DataContract]
    public class OzDatabaseConnStringGen_SQLServer : OzDatabaseConnectionStringGenerator
    {
        [DataMember]
        [OzA_Form("Server", Label = "Server", Type = typeof(OzGPC_TextBox))]
        public string Server { get; set; }

        [DataMember]
        [OzA_Form("Port", Type = typeof(OzGPC_PortEditor), Label = "Port")]
        public string Port { get; set; }

        [DataMember]
        [OzA_Form("Database", Label = "Database", Type = typeof(OzGPC_TextBox))]
        public string Database { get; set; }

        [DataMember]
        [OzA_Form("UserID", Label = "UserID", Type = typeof(OzGPC_TextBox))]
        public string UserID { get; set; }

        [DataMember]
        [OzA_Form("Password", Type = typeof(OzGPC_PasswordBoxSimple), Label = "Password")]
        public string Password { get; set; }

        [DataMember]
        [OzA_Form("TrustedConnection", Type = typeof(OzGPC_CheckBox), Label = "", After = "Trusted connection")]
        public bool TrustedConnection { get; set; }

        /// <summary>
        /// These are placeholder values to be edited in the form. Port is kept as a string, and an
        /// empty string drops it from the connection string.
        /// </summary>
        public OzDatabaseConnStringGen_SQLServer()
        {
            Server = @"myServerName\myInstanceName";
            Port = "1433";
            Database = "master";
            UserID = "myUsername";
            Password = "myPassword";
        }

        /// <summary>
        /// Builds the string from semicolon-separated key=value pairs, each ending in "; ". Server
        /// and Database are always written. Port, User Id and Password are written only when
        /// non-empty, and Trusted_Connection only when the box is checked. Example: Server "host1",
        /// Port "1433", Database "app", UserID "u", empty Password, not trusted gives
        /// "Server=host1,1433; Database=app; User Id=u; ".
        /// </summary>
        override public string MakeConnectionString()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("Server=" + Server);
            if (!string.IsNullOrEmpty(Port))
            {
                // Port follows Server after a comma, not as a key of its own.
                sb.Append("," + Port);
            }
            sb.Append("; ");
            sb.Append("Database=" + Database + "; ");
            if (!string.IsNullOrEmpty(UserID))
            {
                sb.Append("User Id=" + UserID + "; ");
            }

            if (!string.IsNullOrEmpty(Password))
            {
                sb.Append("Password=" + Password + "; ");
            }

            if (TrustedConnection)
            {
                sb.Append("Trusted_Connection=True; ");
            }
            return (sb.ToString());
        }
    }
}
