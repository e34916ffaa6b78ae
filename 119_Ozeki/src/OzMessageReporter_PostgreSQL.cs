/*
 * Sets up the database reporter for PostgreSQL. The constructor fixes the connection type and
 * string generator, and load or create sets the PostgreSQL database class before the base
 * initialization. In the sample schema datecreated is varchar(30), so both queries cast it to
 * timestamp before to_char builds the YYYY-MM-DD day string. That string is then compared as text
 * with the inclusive fromday–today range.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("PostgreSQL Reporting", ShortName = "PostgreSQL", LCFrist = "PostgreSQL")]
    [OzA_Icon("OzDatabaseConnection_PostgreSQL.svg", Mini16x16 = "OzDatabaseConnection_PostgreSQLMini.svg")]
    [OzA_Description("The PostgreSQL reporting connection can be used to save a copy of each SMS message that goes through the system. This information can be used for billing, accounting or other purposes.")]
    [OzA_FormHeader(DescriptionLabel = "Please setup your PostgreSQL connection for reporting")]
    [DataContract(Name = "OzSMSReporter_PostgreSQL", Namespace = "Ozeki")]
    public class OzMessageReporter_PostgreSQL : OzMessageReporter_Database
    {
        public override string SQL_MessageCount(string fromday, string today, string where)
        {
            // PostgreSQL accepts the output alias in GROUP BY, so the query groups by day and
            // returns one count per day, newest first. If a stored datecreated cannot be cast to
            // timestamp, the whole query fails instead of skipping that row.
            return "SELECT to_char(CAST(datecreated AS timestamp),'YYYY-MM-DD') as day,count(*) as Cnt FROM messagereport WHERE to_char(CAST(datecreated AS timestamp),'YYYY-MM-DD')>='" + fromday + "' and to_char(CAST(datecreated AS timestamp),'YYYY-MM-DD')<='" + today + "' " + where + "GROUP BY day ORDER BY day desc";
        }

        public override string SQL_DeliveryState(string fromday, string today, string where)
        {
            // Uses the same cast and date window and returns one count per status value. The where
            // text sits right before GROUP BY, so it needs a leading connective and trailing
            // whitespace.
            return "SELECT status,count(*) as Cnt FROM messagereport WHERE to_char(CAST(datecreated AS timestamp),'YYYY-MM-DD')>='" + fromday + "' and to_char(CAST(datecreated AS timestamp),'YYYY-MM-DD')<='" + today + "' " + where + "GROUP BY status ORDER BY status desc";
        }


        public OzMessageReporter_PostgreSQL() : base()
        {
            // Every new instance starts configured for PostgreSQL, with a matching connection
            // string generator.
            Config.DB.ConnectionType = OzDatabaseConnectionType.PostgreSQL;
            Config.DB.ConnectionDetails = new OzDatabaseConnStringGen_PostgreSQL();
        }

        protected override void InitLoadedOrCreated(OzCreateAction createAction)
        {
            // This is set before the base call, so the base initialization uses the PostgreSQL
            // database class.
            Config.DBType = typeof(OzC_Database_PostgreSQL);
            base.InitLoadedOrCreated(createAction);
        }

        protected override string GetSampleTable()
        {
            // logid is serial, so PostgreSQL numbers rows itself. The date columns are text and
            // must hold values that cast to timestamp for the reporting queries to work.
            return
@"
CREATE TABLE messagereport
(
    logid serial,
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
