/*
 * Defines the MySQL connection type and its settings object. The connection constructor marks its
 * configuration as MYSQL and installs a new OzDatabaseConnStringGen_MySQL as the connection
 * details. Preferenes casts those details back to that type. The settings object holds the server,
 * port, database, credentials and two flags, and MakeConnectionString joins them into one
 * connection string.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("MySQL Database", ShortName = "MySQL")]
    [OzA_Icon("OzDatabaseConnection_MySQL.svg", Mini16x16 = "OzDatabaseConnection_MySQLMini.svg")]
    [DataContract(Name = "OzC_Database_MySQL", Namespace = "Ozeki")]
    [OzA_Description("MySQL is a great relational database system that works reliably on both Windows and Linux.")]
    public class OzC_Database_MySQL : OzC_Database
    {
        /// <summary>
        /// Casts ConnectionDetails back to the MySQL settings type. This works for the object the
        /// constructor installs, but throws InvalidCastException if ConnectionDetails is later
        /// replaced by another generator type.
        /// </summary>
        public OzDatabaseConnStringGen_MySQL Preferenes => (OzDatabaseConnStringGen_MySQL)this.ConfigOfDBConnection.DB.ConnectionDetails;

        public OzC_Database_MySQL()
        {
            this.ConfigOfDBConnection.DB.ConnectionType = OzDatabaseConnectionType.MYSQL;
            // Each new connection gets its own settings object, carrying the defaults set in
            // OzDatabaseConnStringGen_MySQL's constructor.
            this.ConfigOfDBConnection.DB.ConnectionDetails = new OzDatabaseConnStringGen_MySQL();
        }
    }

    [DataContract]
    public class OzDatabaseConnStringGen_MySQL : OzDatabaseConnectionStringGenerator
    {
        [DataMember()]
        [OzA_Form("Server", Label = "Server")]
        public string Server { get; set; }

        [DataMember()]
        [OzA_Validator(typeof(OzValidator_Port))]
        [OzA_Form("Port", Type = typeof(OzGPC_PortEditor), Label = "Port")]
        public int Port { get; set; }

        [DataMember()]
        [OzA_Form("Database", Label = "Database")]
        public string Database { get; set; }

        [DataMember()]
        [OzA_Form("UserID", Label = "UserID")]
        public string UserID { get; set; }

        [DataMember()]
        [OzA_Form("Password", Type = typeof(OzGPC_PasswordBoxSimple), Label = "Password")]
        public string Password { get; set; }

        [DataMember()]
        [OzA_Form("SSL", Label = "SSL", Popup = "If this checkbox is enabled, SSL connection will be used. Older mysql database servers do not support SSL. If unsure, leave it unchecked")]
        public bool SSL { get; set; }

        [DataMember()]
        [OzA_Form("UTF8", Label = "UTF8", Popup = "If this checkbox is enabled, UTF8 will be used. Newer mysql database servers do not support this option.")]
        public bool UTF8 { get; set; }

        /// <summary>
        /// UTF8 is not assigned here, so like SSL it starts as false.
        /// </summary>
        public OzDatabaseConnStringGen_MySQL()
        {
            this.Server = "localhost";
            this.Port = 3306;
            this.UserID = "myUsername";
            this.Password = "myPassword";
            this.Database = "myDatabase";
            this.SSL = false;
        }

        public override string MakeConnectionString()
        {
            // With the constructor defaults this yields "Server=localhost; Port=3306;
            // Database=myDatabase; Uid=myUsername; Pwd=myPassword;". A null string property
            // formats as empty text.
            string result = string.Format(
                "Server={0}; Port={1}; Database={2}; Uid={3}; Pwd={4};",
                new object[]
                {
                    this.Server,
                    this.Port,
                    this.Database,
                    this.UserID,
                    this.Password
                });

            // The UTF8 and SSL suffixes are independent of each other. With both set, the
            // characterset part comes before the SSL Mode part.
            if (this.UTF8)
            {
                result = CyneTraStrings.Append(result, " characterset=utf8;");
            }

            if (this.SSL)
            {
                result = CyneTraStrings.Append(result, " SSL Mode=Required;");
            }

            // This suffix is added whatever the two flags hold.
            result = CyneTraStrings.Append(result, "convert zero datetime=True;");

            return result;
        }

        /// <summary>
        /// Combines the base hash with Server, Port, Database, UserID and Password. SSL and UTF8
        /// take no part, so settings that differ only in those flags hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return CyneTraStrings.CombineHashCodes(new[] { base.GetHashCode(), this.Server.GetHashCode(), this.Port.GetHashCode(), this.Database.GetHashCode(), this.UserID.GetHashCode(), this.Password.GetHashCode() });
        }
    }
}
