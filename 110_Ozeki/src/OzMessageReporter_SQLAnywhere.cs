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
    [OzA_NiceTypeName("SQLAnywhere Reporting", ShortName = "SQLAnywhere", LCFrist = "SQLAnywhere")]
    [OzA_Icon("OzDatabaseConnection_SQLAnywhere.svg", Mini16x16 = "OzDatabaseConnection_SQLAnywhereMini.svg")]
    [OzA_Description("The SQLAnywhere reporting connection can be used to save a copy of each SMS message that goes through the system. This information can be used for billing, accounting or other purposes.")]
    [OzA_FormHeader(DescriptionLabel = "Please setup your SQLAnywhere connection for reporting")]
    [System.Runtime.Serialization.DataContract(Name = "OzSMSReporter_SQLAnywhere", Namespace = "Ozeki")]
    public class OzMessageReporter_SQLAnywhere : OzMessageReporter_Database
    {
        /// <summary>
        /// Uses SQL Anywhere and its own generator in place of the base defaults.
        /// </summary>
        public OzMessageReporter_SQLAnywhere()
        {
            Config.DB.ConnectionType = OzDatabaseConnectionType.SQLANYWHERE;
            Config.DB.ConnectionDetails = new OzDatabaseConnStringGen_SQLAnywhere();
        }

        /// <summary>
        /// DBType is set before the base initialisation so that step sees the SQL Anywhere type.
        /// </summary>
        protected override void InitLoadedOrCreated(OzCreateAction createAction)
        {
            Config.DBType = typeof(OzC_Database_SQLAnywhere);

            base.InitLoadedOrCreated(createAction);
        }

        protected override string GetSampleTable()
        {
            // Same columns as the SQL Server layout. Only the auto-increment syntax for logid
            // differs.
            return @"
CREATE TABLE messagereport
(
    logid INTEGER DEFAULT AUTOINCREMENT,
    messageid varchar(64),
    fromconnection varchar(64),
    fromaddress varchar(64),
    requestedconnection varchar(64),
    toconnection varchar(64),
    toaddress varchar(64),
    messagetext varchar(1024),
    route varchar(64),
    datecreated varchar(30),
    datedeliverytoconnectionsuccess varchar(30),
    datedeliverytoconnectionfailed varchar(30),
    deliverytoconnectionreference varchar(256),
    deliverytoconnectionstatusmessage varchar(1024),
    datedeliverytorecipientsuccess varchar(30),
    datedeliverytorecipientfailed varchar(30),
    deliverytorecipientstatusmessage varchar(1024),
    status varchar(64),
    pducount int
) 
";
        }
    }
}
