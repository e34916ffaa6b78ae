/*
 * Defines the PostgreSQL connection type and its settings. The constructor tags the configuration
 * as PostgreSQL and installs an OzDatabaseConnStringGen_PostgreSQL, which Preferenes casts back
 * to. The server, port, database and credential fields on that object are declared with form
 * attributes, and MakeConnectionString joins them into one connection string.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Postgre SQL Database", ShortName = "PostgreSQL")]
    [OzA_Icon("OzDatabaseConnection_PostgreSQL.svg", Mini16x16 = "OzDatabaseConnection_PostgreSQLMini.svg")]
    [DataContract(Name = "OzC_Database_PostgreSQL", Namespace = "Ozeki")]
    [OzA_Description("PostgreSQL is a powerful, open source object-relational database system. It has earned it's reliability with over 30 years of development.")]
    public class OzC_Database_PostgreSQL : OzC_Database
    {
        /// <summary>
        /// Throws InvalidCastException if ConnectionDetails has been replaced by another generator
        /// type.
        /// </summary>
        public OzDatabaseConnStringGen_PostgreSQL Preferenes => (OzDatabaseConnStringGen_PostgreSQL)this.ConfigOfDBConnection.DB.ConnectionDetails;

        public OzC_Database_PostgreSQL()
        {
            this.ConfigOfDBConnection.DB.ConnectionType = OzDatabaseConnectionType.PostgreSQL;
            this.ConfigOfDBConnection.DB.ConnectionDetails = new OzDatabaseConnStringGen_PostgreSQL();
        }
    }

    [DataContract]
    public class OzDatabaseConnStringGen_PostgreSQL : OzDatabaseConnectionStringGenerator
    {
        [DataMember()]
        [OzA_Form("Server", Label = "Server", Type = typeof(OzGPC_TextBox))]
        public string Server { get; set; }

        /// <summary>
        /// Carries the OzValidator_Port validator and the port editor control, and defaults to 5432
        /// in the constructor.
        /// </summary>
        [DataMember()]
        [OzA_Validator(typeof(OzValidator_Port))]
        [OzA_Form("Port", Type = typeof(OzGPC_PortEditor), Label = "Port")]
        public int Port { get; set; }

        [DataMember()]
        [OzA_Form("Database", Label = "Database", Type = typeof(OzGPC_TextBox))]
        public string Database { get; set; }

        [DataMember()]
        [OzA_Form("UserID", Label = "User ID", Type = typeof(OzGPC_TextBox))]
        public string UserID { get; set; }

        [DataMember()]
        [OzA_Form("Password", Type = typeof(OzGPC_PasswordBoxSimple), Label = "Password")]
        public string Password { get; set; }

        public OzDatabaseConnStringGen_PostgreSQL()
        {
            Server = "localhost";
            Port = 5432;
            Database = "myDataBase";
            UserID = "myUsername";
            Password = "myPassword";
        }

        public override string MakeConnectionString()
        {
            // With the defaults this gives "Server=localhost; Port=5432; Database=myDataBase; User
            // ID=myUsername; Password=myPassword;". Port is an int and is written as digits, while
            // null strings come out empty.
            return string.Format("Server={0}; Port={1}; Database={2}; User ID={3}; Password={4};", new object[]
            {
        this.Server,
        this.Port,
        this.Database,
        this.UserID,
        this.Password
            });
        }
    }

}
