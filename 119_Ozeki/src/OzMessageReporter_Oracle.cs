/*
 * Sets up the database reporter for Oracle, in the same way as the other reporters: the
 * constructor fixes the connection type and string generator, and load or create sets the Oracle
 * database class before the base initialization. The queries turn datecreated into YYYY-MM-DD with
 * to_char and compare the result as text with the inclusive fromday–today range. The sample schema
 * stores the date columns as varchar(30), and a sequence with a trigger numbers logid.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Oracle Reporting", ShortName = "Oracle", LCFrist = "oracle")]
    [OzA_Icon("OzDatabaseConnection_Oracle.svg", Mini16x16 = "OzDatabaseConnection_OracleMini.svg")]
    [OzA_Description("The Oracle reporting connection can be used to save a copy of each message that goes through the system into an Oracle database. This information can be used for billing, accounting or other purposes.")]
    [OzA_FormHeader(DescriptionLabel = "Please setup your Oracle connection for reporting")]
    [DataContract(Name = "OzSMSReporter_Oracle", Namespace = "Ozeki")]
    public class OzMessageReporter_Oracle :  OzMessageReporter_Database
    {
        public override string SQL_MessageCount(string fromday, string today, string where)
        {
            // Oracle does not accept a select alias in GROUP BY, so the to_char expression is
            // repeated there, while ORDER BY can use the day alias. The where text goes in
            // unchanged just before GROUP BY, so it needs a leading connective and trailing
            // whitespace.
            return "SELECT to_char(datecreated,'YYYY-MM-DD') as day,count(*) as Cnt FROM messagereport WHERE to_char(datecreated,'YYYY-MM-DD')>='" + fromday + "' and to_char(datecreated,'YYYY-MM-DD')<='" + today + "' " + where + "GROUP BY to_char(datecreated,'YYYY-MM-DD') ORDER BY day desc";
        }

        public override string SQL_DeliveryState(string fromday, string today, string where)
        {
            // Returns one count per status value within the same inclusive day range.
            return "SELECT status,count(*) as Cnt FROM messagereport WHERE to_char(datecreated,'YYYY-MM-DD')>='" + fromday + "' and to_char(datecreated,'YYYY-MM-DD')<='" + today + "' " + where + "GROUP BY status ORDER BY status desc";
        }


        public OzMessageReporter_Oracle() : base()
        {
            // Every new instance starts configured for Oracle, with a matching connection string
            // generator.
            Config.DB.ConnectionType = OzDatabaseConnectionType.ORACLE;
            Config.DB.ConnectionDetails = new OzDatabaseConnStringGen_Oracle();
        }

        protected override void InitLoadedOrCreated(OzCreateAction createAction)
        {
            // This is set before the base call, so the base initialization uses the Oracle
            // database class.
            Config.DBType = typeof(OzC_Database_Oracle);
            base.InitLoadedOrCreated(createAction);
        }

        protected override string GetSampleTable()
        {
            // The trigger fills logid from messagereportsequence only when an insert leaves it
            // null, so an explicitly given logid is kept. The date columns are text, so the day
            // strings depend on how those values were written.
            return
@"
CREATE TABLE messagereport
(
    logid int,
    messageid varchar(64) default NULL,
    fromconnection varchar(64) default NULL,
    fromaddress varchar(64) default NULL,
    requestedconnection varchar(64) default NULL,
    toconnection varchar(64) default NULL,
    toaddress varchar(64) default NULL,
    messagetext varchar(1024) default NULL,
    route varchar(64) default NULL,
    datecreated varchar(30) default NULL,
    datedeliverytoconnectionsuccess  varchar(30) default NULL,
    datedeliverytoconnectionfailed  varchar(30) default NULL,
    deliverytoconnectionreference varchar(256) default NULL,
    deliverytoconnectionstatusmessage varchar(1024) default NULL,
    datedeliverytorecipientsuccess  varchar(30) default NULL,
    datedeliverytorecipientfailed  varchar(30) default NULL,
    deliverytorecipientstatusmessage varchar(1024) default NULL,
    status varchar(64),
    pducount int
) 

CREATE index index_id1_msgid ON messagereport(messageid)
 
CREATE SEQUENCE messagereportsequence
 
CREATE TRIGGER messagereport_auto BEFORE INSERT on messagereport
for each row
when (new.logid is null)
begin
   SELECT messagereportsequence.nextval INTO :new.logid FROM DUAL;
end
";
        }

    }
}
