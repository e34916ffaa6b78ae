/*
 * Builds a SQL Server connection string for an SQL Express instance from six serialized settings
 * on a form. The constructor defaults to the local SQLEXPRESS instance, the master database and a
 * trusted Windows login with no user name or password. MakeConnectionString assembles the string
 * piece by piece and leaves out any part whose setting is empty.
 */
using System;
using System.Text;

namespace Ozeki
{
    [System.Runtime.Serialization.DataContract]
    public class OzDatabaseConnStringGen_SQLExpress : OzDatabaseConnectionStringGenerator
    {
        [OzA_Form("Server", Label = "Server", Type = typeof(OzGPC_TextBox))]
        [System.Runtime.Serialization.DataMember]
        public string Server { get; set; }

        [OzA_Form(
            "Port",
            Type = typeof(OzGPC_TextBox),
            CSSStyle = "width:60",
            Label = "Port",
            Popup = "Fill in this value if you intend to connect using a TCP/IP socket. The default port number is 1433. Leave empty if you wish to used named pipes (default)."
        )]
        [System.Runtime.Serialization.DataMember]
        public string Port { get; set; }

        [OzA_Form("Database", Label = "Database", Type = typeof(OzGPC_TextBox))]
        [System.Runtime.Serialization.DataMember]
        public string Database { get; set; }

        [OzA_Form("UserID", Label = "UserID", Type = typeof(OzGPC_TextBox))]
        [System.Runtime.Serialization.DataMember]
        public string UserID { get; set; }

        [OzA_Form("Password", Type = typeof(OzGPC_PasswordBoxSimple), Label = "Password")]
        [System.Runtime.Serialization.DataMember]
        public string Password { get; set; }

        [OzA_Form("TrustedConnection", Type = typeof(OzGPC_CheckBox), Label = "", After = "Trusted connection")]
        [System.Runtime.Serialization.DataMember]
        public bool TrustedConnection { get; set; }

        public OzDatabaseConnStringGen_SQLExpress() : base()
        {
            Server = "localhost\\SQLEXPRESS";
            Port = "";
            Database = "master";            
            UserID = "";
            Password = "";
            TrustedConnection = true;
        }

        public override string MakeConnectionString()
        {
            StringBuilder strConnectionString = new StringBuilder();

            strConnectionString.Append("Server=" + Server);

            // A non-empty Port is joined to the server with a comma, the SQL Server form for host
            // and port: Server "S" with Port "1433" gives "Server=S,1433; ". An empty Port leaves
            // the server name alone.
            if (!string.IsNullOrEmpty(Port))
            {
                strConnectionString.Append("," + Port);
            }

            strConnectionString.Append("; ");
            strConnectionString.Append("Database=" + Database + "; ");

            // User Id and Password are each added only when non-empty, so the trusted-login
            // defaults produce neither key.
            if (!string.IsNullOrEmpty(UserID))
            {
                strConnectionString.Append("User Id=" + UserID + "; ");
            }

            if (!string.IsNullOrEmpty(Password))
            {
                strConnectionString.Append("Password=" + Password + "; ");
            }

            // Trusted_Connection is always written. The defaults give
            // "Server=localhost\SQLEXPRESS; Database=master; Trusted_Connection=True; ".
            strConnectionString.Append("Trusted_Connection=" + (TrustedConnection ? "True" : "False") + "; ");

            return strConnectionString.ToString();
        }
    }
}
