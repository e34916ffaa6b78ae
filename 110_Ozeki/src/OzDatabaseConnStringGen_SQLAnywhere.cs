/*
 * Builds a SQL Anywhere connection string from seven serialized settings shown on a form, with
 * Server checked as non-empty and Port checked by a port validator. The constructor sets defaults
 * for every setting, and MakeConnectionString writes all seven in a fixed order.
 */
using System;
namespace Ozeki
{
    [System.Runtime.Serialization.DataContract()]
    public class OzDatabaseConnStringGen_SQLAnywhere : OzDatabaseConnectionStringGenerator
    {
        [OzA_Form("Driver", Label = "Driver", Type = typeof(OzGPC_TextBox))]
        [System.Runtime.Serialization.DataMember]
        public string Driver { get; set; }

        [OzA_Form("Host", Label = "Host", Type = typeof(OzGPC_TextBox))]
        [System.Runtime.Serialization.DataMember]
        public string Host { get; set; }

        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        [OzA_Form("Server", Label = "Server", Type = typeof(OzGPC_TextBox))]
        [System.Runtime.Serialization.DataMember]
        public string Server { get; set; }

        [OzA_Validator(typeof(OzValidator_Port))]
        [OzA_Form("Port", Type = typeof(OzGPC_PortEditor), Label = "Port")]
        [System.Runtime.Serialization.DataMember]
        public int Port { get; set; }

        [OzA_Form("Database", Label = "Database", Type = typeof(OzGPC_TextBox))]
        [System.Runtime.Serialization.DataMember]
        public string Database { get; set; }

        [OzA_Form("UserID", Label = "User ID", Type = typeof(OzGPC_TextBox))]
        [System.Runtime.Serialization.DataMember]
        public string UserID { get; set; }

        [OzA_Form("Password", Type = typeof(OzGPC_PasswordBoxSimple), Label = "Password")]
        [System.Runtime.Serialization.DataMember]
        public string Password { get; set; }

        public OzDatabaseConnStringGen_SQLAnywhere() : base()
        {
            // The braces belong to the driver value and pass through string.Format untouched,
            // because they sit in an argument rather than in the format text.
            Driver = "{SQL Anywhere 17}";
            Host = "1.1.1.1:1000";
            Server = "localhost";
            Port = 2683;
            Database = "myDatabase";
            UserID = "myUserID";
            Password = "myPassword";
        }

        public override string MakeConnectionString()
        {
            // Host is written, and so are Server and port. With the defaults, Port 2683 appears as
            // "port=2683" and Database as "db=myDatabase".
            return string.Format("Driver={0}; Host={1}; Server={2}; port={3}; db={4}; uid={5}; pwd={6};",
                Driver,
                Host,
                Server,
                Port,
                Database,
                UserID,
                Password);
        }
    }
}
