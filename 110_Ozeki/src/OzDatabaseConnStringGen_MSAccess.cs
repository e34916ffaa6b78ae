/*
 * Builds an OLE DB connection string for a Microsoft Access file from two serialized values that
 * can be edited on a form: the provider name and the data source path. The constructor sets
 * defaults for both.
 */
using System;
namespace Ozeki
{
    [System.Runtime.Serialization.DataContract()]
    public class OzDatabaseConnStringGen_MSAccess : OzDatabaseConnectionStringGenerator
    {
        public OzDatabaseConnStringGen_MSAccess() : base()
        {
            Provider = "Microsoft.ACE.OLEDB.12.0";                        
            DataSource = "C:\\myFolder\\myAccessFile.accdb";
        }

        [OzA_Form("Provider", Label = "Provider", Type = typeof(OzGPC_TextBox))]
        [System.Runtime.Serialization.DataMember]
        public string Provider { get; set; }

        [OzA_Form("DataSource", Label = "Data source", Type = typeof(OzGPC_TextBox))]
        [System.Runtime.Serialization.DataMember]
        public string DataSource { get; set; }

        public override string MakeConnectionString()
        {
            // Values are inserted as given: with Provider P and DataSource D the result is
            // "Provider=P; Data Source=D; Persist Security Info=False;".
            return string.Format("Provider={0}; Data Source={1}; Persist Security Info=False;",
                Provider,
                DataSource);
        }
    }
}
