/*
 * Sets up the database reporter for MySQL. The constructor fixes the connection type and the
 * connection string generator, and load or create registers the MySQL database class before the
 * base initialization runs. The two SQL builders format datecreated as a yyyy-MM-dd string and
 * compare it as text with fromday and today, with both ends included. GetSampleTable supplies the
 * messagereport schema that these queries read.
 */
using System.Runtime.Serialization;
using MySql.Data.MySqlClient;

namespace Ozeki
{
    [OzA_NiceTypeName("MySQL Reporting", ShortName = "MySQL", LCFrist = "MySQL")]
    [OzA_Icon("OzDatabaseConnection_MySQL.svg", Mini16x16 = "OzDatabaseConnection_MySQLMini.svg")]
    [OzA_Description("The MySQL reporting connection can be used to save a copy of each SMS message that goes through the system into a MySQL database. This information can be used for billing, accounting or other purposes.")]
    [OzA_FormHeader(DescriptionLabel = "Please setup your MySQL connection for reporting")]
    [DataContract(Name = "OzMessageReporter_MySQL", Namespace = "Ozeki")]
    public class OzMessageReporter_MySQL : OzMessageReporter_Database
    {
        /// <summary>
        /// Returns one row per day, with that day's message count, newest first. The where text is
        /// placed between the date range and GROUP BY exactly as given, so it has to start with a
        /// connective such as AND and end with whitespace.
        /// </summary>
        public override string SQL_MessageCount(string fromday, string today, string where)
        {
            return "SELECT date_format(datecreated,'%Y-%m-%d') as day,count(*) as Cnt FROM messagereport WHERE date_format(datecreated,'%Y-%m-%d')>='" + fromday + "' and date_format(datecreated,'%Y-%m-%d')<='" + today + "' " + where + "GROUP BY day ORDER BY day desc";
        }

        /// <summary>
        /// Uses the same date window and where placement, but returns one count per status value.
        /// </summary>
        public override string SQL_DeliveryState(string fromday, string today, string where)
        {
            return "SELECT status,count(*) as Cnt FROM messagereport WHERE date_format(datecreated,'%Y-%m-%d')>='" + fromday + "' and date_format(datecreated,'%Y-%m-%d')<='" + today + "' " + where + "GROUP BY status ORDER BY status desc";
        }

        public OzMessageReporter_MySQL() : base()
        {
            // Every new instance starts with MySQL as its connection type and a MySQL connection
            // string generator.
            Config.DB.ConnectionType = OzDatabaseConnectionType.MYSQL;
            Config.DB.ConnectionDetails = new OzDatabaseConnStringGen_MySQL();
        }

        protected override void InitLoadedOrCreated(OzCreateAction createAction)
        {
            // DBType is assigned before the base call, so the base initialization already sees the
            // MySQL database class.
            Config.DBType = typeof(OzC_Database_MySQL);
            base.InitLoadedOrCreated(createAction);
        }

        protected override string GetSampleTable()
        {
            // Here datecreated is a real datetime column, which date_format turns into the day
            // string; logid numbers itself through auto_increment.
            return
@"
CREATE TABLE messagereport
(
    logid int not null auto_increment primary key,
    messageid varchar(64),
    fromconnection varchar(64),
    fromaddress varchar(64),
    requestedconnection varchar(64),
    toconnection varchar(64),
    toaddress varchar(64),
    messagetext varchar(1024),
    route varchar(64),
    datecreated datetime,
    datedeliverytoconnectionsuccess datetime,
    datedeliverytoconnectionfailed datetime,
    deliverytoconnectionreference varchar(256),
    deliverytoconnectionstatusmessage varchar(1024),
    datedeliverytorecipientsuccess datetime,
    datedeliverytorecipientfailed datetime,
    deliverytorecipientstatusmessage varchar(1024),
    status varchar(64),
    pducount int,
    INDEX(messageid)
) charset = utf8;
";
        }

    }
}
