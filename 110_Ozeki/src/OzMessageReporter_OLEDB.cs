using Ozeki.Media.MessageBank;

namespace Ozeki
{
    /// <summary>
    /// This Message Reporter class can create a custom local database file, where
    /// the system can record all events (SMSdelivery, sent, recieve) if it is configured that way.
    /// The user can use this database file for billing purposes so that the user 
    /// can see how many SMS was sent and received in a day. This file can also be used 
    /// for various statistics.
    /// </summary>
    [OzA_NiceTypeName("OLEDB Reporting", ShortName = "OLEDB", LCFrist = "OLEDB")]
    [OzA_Icon("OzDatabaseConnection_OLEDB.svg", Mini16x16 = "OzDatabaseConnection_OLEDBMini.svg")]
    [OzA_Description("The OLEDB reporting connection can be used to save a copy of each SMS message that goes through the system. This information can be used for billing, accounting or other purposes.")]
    [OzA_FormHeader(DescriptionLabel = "Please setup your OLEDB connection for reporting")]
    [System.Runtime.Serialization.DataContract(Name = "OzSMSReporter_OLEDB", Namespace = "Ozeki")]
    public class OzMessageReporter_OLEDB : OzMessageReporter_Database
    {
        /// <summary>
        /// Uses OLE DB and its own generator in place of the base defaults.
        /// </summary>
        public OzMessageReporter_OLEDB()
        {
            this.Config.DB.ConnectionType = OzDatabaseConnectionType.OLEDB;
            this.Config.DB.ConnectionDetails = new OzDatabaseConnStringGen_OLEDB();
        }

        /// <summary>
        /// DBType is set before the base initialisation so that step sees the OLE DB type. No
        /// sample table is given here, so the base one applies.
        /// </summary>
        protected override void InitLoadedOrCreated(OzCreateAction createAction)
        {
            Config.DBType = typeof(OzC_Database_OLEDB);

            base.InitLoadedOrCreated(createAction);
        }
    }
}
