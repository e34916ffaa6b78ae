/*
 * Builds an OLEDB connection string from five serialized settings that can be edited on a form.
 * The constructor fills in defaults for a local SQL Express instance through the SQLOLEDB
 * provider.
 */
using System;
namespace Ozeki
{
    [System.Runtime.Serialization.DataContract()]
    public class OzDatabaseConnStringGen_OLEDB : OzDatabaseConnectionStringGenerator
    {
        [OzA_Form("Provider", Label = "Provider", Type = typeof(OzGPC_TextBox))]
        [System.Runtime.Serialization.DataMember]
        public string Provider { get; set; }

        [OzA_Form("DataSource", Label = "DataSource", Type = typeof(OzGPC_TextBox))]
        [System.Runtime.Serialization.DataMember]
        public string DataSource { get; set; }

        [OzA_Form("Database", Label = "Database", Type = typeof(OzGPC_TextBox))]
        [System.Runtime.Serialization.DataMember]
        public string Database { get; set; }

        [OzA_Form("UserID", Label = "UserID", Type = typeof(OzGPC_TextBox))]
        [System.Runtime.Serialization.DataMember]
        public string UserID { get; set; }

        [OzA_Form("Password")]
        [System.Runtime.Serialization.DataMember]
        public OzPassword Password { get; set; }

        public OzDatabaseConnStringGen_OLEDB() : base()
        {
            Provider = "SQLOLEDB";
            DataSource = @".\SQLEXPRESS";
            UserID = "myUsername";
            // The string is converted explicitly to OzPassword, the type the Password property
            // holds.
            Password = (OzPassword)"myPassword";
            Database = "myDatabase";
        }

        public override string MakeConnectionString()
        {
            // Arguments are positional, so Database comes last because it is {4}. Password is
            // written through its OzPassword string conversion, and a null setting formats as an
            // empty value.
            return string.Format("Provider={0}; Data Source={1}; User ID={2}; password={3}; Database={4};",
                Provider,
                DataSource,
                UserID,
                Password,
                Database);
        }
    }
}
