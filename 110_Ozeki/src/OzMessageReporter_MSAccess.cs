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
    [OzA_NiceTypeName("MSAccess Reporting", ShortName = "MSAccess", LCFrist = "MSAccess")]
    [OzA_Icon("OzDatabaseConnection_MSAccess.svg", Mini16x16 = "OzDatabaseConnection_MSAccessMini.svg")]
    [OzA_Description("The MSAccess reporting connection can be used to save a copy of each SMS message that goes through the system. This information can be used for billing, accounting or other purposes.")]
    [OzA_FormHeader(DescriptionLabel = "Please setup your MSAccess connection for reporting")]
    [System.Runtime.Serialization.DataContract(Name = "OzSMSReporter_MSAccess", Namespace = "Ozeki")]
    public class OzMessageReporter_MSAccess : OzMessageReporter_Database
    {
        /// <summary>
        /// Uses Access and its own generator in place of the base defaults.
        /// </summary>
        public OzMessageReporter_MSAccess()
        {
            Config.DB.ConnectionType = OzDatabaseConnectionType.MSAccess;
            Config.DB.ConnectionDetails = new OzDatabaseConnStringGen_MSAccess();
        }

        /// <summary>
        /// DBType is set before the base initialisation so that step sees the Access type.
        /// </summary>
        protected override void InitLoadedOrCreated(OzCreateAction createAction)
        {
            Config.DBType = typeof(OzC_Database_MSAccess);

            base.InitLoadedOrCreated(createAction);
        }
        protected override string GetSampleTable()
        {
            // Access has no varchar, so the layout uses TEXT(n) and AUTOINCREMENT with the same
            // column names as the other layouts.
            return @"
CREATE TABLE messagereport
(
    logid AUTOINCREMENT,
    messageid TEXT(64),
    fromconnection TEXT(64),
    fromaddress TEXT(64),
    requestedconnection TEXT(64),
    toconnection TEXT(64),
    toaddress TEXT(64),
    messagetext TEXT(1024),
    route TEXT(64),
    datecreated TEXT(30),
    datedeliverytoconnectionsuccess TEXT(30),
    datedeliverytoconnectionfailed TEXT(30),
    deliverytoconnectionreference TEXT(256),
    deliverytoconnectionstatusmessage TEXT(1024),
    datedeliverytorecipientsuccess TEXT(30),
    datedeliverytorecipientfailed TEXT(30),
    deliverytorecipientstatusmessage TEXT(1024),
    status TEXT(64),
    pducount int
) 
";
        }
    }
}
