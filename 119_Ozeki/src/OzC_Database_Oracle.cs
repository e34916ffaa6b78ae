/*
 * Defines the Oracle connection type. Its constructor tags the configuration as ORACLE and
 * installs an OzDatabaseConnStringGen_Oracle, whose data source, user id and password make up the
 * connection string.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Oracle Database", ShortName = "Oracle")]
    [OzA_Icon("OzDatabaseConnection_Oracle.svg", Mini16x16 = "OzDatabaseConnection_OracleMini.svg")]
    [DataContract(Name = "OzC_Database_Oracle", Namespace = "Ozeki")]
    [OzA_Description("Oracle is the world's most popular database for processing online transactions, data warehousing and mixed database workloads.")]
    public class OzC_Database_Oracle : OzC_Database
    {
        /// <summary>
        /// Throws InvalidCastException if ConnectionDetails has been replaced with a different
        /// generator type.
        /// </summary>
        public OzDatabaseConnStringGen_Oracle Preferenes => (OzDatabaseConnStringGen_Oracle)this.ConfigOfDBConnection.DB.ConnectionDetails;

        public OzC_Database_Oracle()
        {
            this.ConfigOfDBConnection.DB.ConnectionType = OzDatabaseConnectionType.ORACLE;
            this.ConfigOfDBConnection.DB.ConnectionDetails = new OzDatabaseConnStringGen_Oracle();
        }
    }

    [DataContract]
    public class OzDatabaseConnStringGen_Oracle : OzDatabaseConnectionStringGenerator
    {
        [DataMember]
        [OzA_Form("DataSource", Label = "Data source", Type = typeof(OzGPC_TextBox))]
        public string DataSource { get; set; }
        [DataMember]
        [OzA_Form("UserID", Label = "User id", Type = typeof(OzGPC_TextBox))]
        public string UserID { get; set; }
        [DataMember]
        [OzA_Form("Password", Type = typeof(OzGPC_PasswordBoxSimple), Label = "Password")]
        public string Password { get; set; }

        /// <summary>
        /// Placeholder values that keep every field non-null until edited.
        /// </summary>
        public OzDatabaseConnStringGen_Oracle()
        {
            DataSource = "MyOracleDB";
            UserID = "myUsername";
            Password = "myPassword";
        }

        public override string MakeConnectionString()
        {
            // With the defaults this gives "Data Source=MyOracleDB; User Id=myUsername;
            // Password=myPassword;". A null property formats as empty text.
            return string.Format("Data Source={0}; User Id={1}; Password={2};", DataSource, UserID, Password);
        }
    }

}
