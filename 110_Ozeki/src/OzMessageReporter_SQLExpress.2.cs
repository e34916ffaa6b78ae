/*
 * Builds the SQL Server Express variant of the database message reporter. Instances are bound to
 * an SQLExpress connection and to OzC_Database_SQLExpress. The class supplies the two statistics
 * queries: messages per day, and messages per status in a date range. It also supplies the sample
 * layout of the messagereport table. Both queries group on datecreated converted to a day string.
 */
using System;
using System.Runtime.Serialization;

using Ozeki;
using Ozeki.Common;

namespace Ozeki
{
    [OzA_NiceTypeName("SQLExpress Reporting", ShortName = "SQLExpress", LCFrist = "SQLExpress", Plural="SQLExpress")]
    [OzA_Icon("OzDatabaseConnection_SQLExpress.svg", Mini16x16 = "OzDatabaseConnection_SQLExpressMini.svg")]
    [OzA_Description("The SQLExpress reporting connection can be used to save a copy of each SMS message that goes through the system. This information can be used for billing, accounting or other purposes.")]
    [OzA_FormHeader(DescriptionLabel="Please setup your SQLExpress connection for reporting")]
    [DataContract(Namespace="Ozeki", Name = "OzSMSReporter_SQLExpress")]
    public class OzMessageReporter_SQLExpress : OzMessageReporter_Database
    {
        /// <summary>
        /// Style 23 turns the date into yyyy-mm-dd, so the string comparisons with fromday and
        /// today order by calendar day. Both bounds are inclusive. The where text is inserted
        /// verbatim just before GROUP BY. It must therefore be empty or start with a connector such
        /// as AND and end with a space. Rows come newest day first.
        /// </summary>
        public override string SQL_MessageCount(string fromday, string today, string where)
        {
            return "SELECT convert(varchar,convert(date,datecreated), 23) as day,count(*) as Cnt" +
                    " FROM messagereport" +
                    " WHERE convert(varchar,convert(date,datecreated), 23)>='" + escapeSQLValue(fromday) + "' and convert(varchar,convert(date,datecreated), 23)<='" + escapeSQLValue(today) + "' " + where +
                    "GROUP BY convert(varchar,convert(date,datecreated), 23)" +
                    " ORDER BY convert(varchar,convert(date,datecreated), 23) desc";
        }

        /// <summary>
        /// Uses the same inclusive day range and where rule as SQL_MessageCount, but counts rows
        /// for each status value, in descending status order.
        /// </summary>
        public override string SQL_DeliveryState(string fromday, string today, string where)
        {
            return "SELECT status,count(*) as Cnt" +
                    " FROM messagereport" +
                    " WHERE convert(varchar,convert(date,datecreated), 23)>='" + escapeSQLValue(fromday) + "' and convert(varchar,convert(date,datecreated), 23)<='" + escapeSQLValue(today) + "' " + where +
                    "GROUP BY status" +
                    " ORDER BY status desc";
        }

        /// <summary>
        /// Doubles every single quote so the value stays inside its quoted literal, for example
        /// O'Neil becomes O''Neil. Null passes through as null.
        /// </summary>
        static string escapeSQLValue(string value)
        {
            if (value == null)
            {
                return null;
            }
            return value.Replace("'", "''");
        }

        public OzMessageReporter_SQLExpress()
        {
            Config.DB.ConnectionType = OzDatabaseConnectionType.SQLExpress;
            Config.DB.ConnectionDetails = new OzDatabaseConnStringGen_SQLExpress();
        }

        /// <summary>
        /// DBType is set before the base initialisation runs, so that step already sees the
        /// SQLExpress database class.
        /// </summary>
        override protected void InitLoadedOrCreated(OzCreateAction createAction)
        {
            Config.DBType = typeof(OzC_Database_SQLExpress);
            base.InitLoadedOrCreated(createAction);
        }

        /// <summary>
        /// Returns the column layout of messagereport as CREATE TABLE text with CRLF line breaks.
        /// logid is an identity column, and the date columns are varchar(30).
        /// </summary>
        override protected string GetSampleTable()
        {
            return "\r\nCREATE TABLE messagereport\r\n(\r\n    logid int IDENTITY (1,1),\r\n    messageid varchar(64),\r\n    fromconnection varchar(64),\r\n    fromaddress varchar(64),\r\n    requestedconnection varchar(64),\r\n    toconnection varchar(64),\r\n    toaddress varchar(64),\r\n    messagetext varchar(1024),\r\n    route varchar(64),\r\n    datecreated varchar(30),\r\n    datedeliverytoconnectionsuccess varchar(30),\r\n    datedeliverytoconnectionfailed varchar(30),\r\n    deliverytoconnectionreference varchar(256),\r\n    deliverytoconnectionstatusmessage varchar(1024),\r\n    datedeliverytorecipientsuccess varchar(30),\r\n    datedeliverytorecipientfailed varchar(30),\r\n    deliverytorecipientstatusmessage varchar(1024),\r\n    status varchar(64),\r\n    pducount int\r\n) \r\n";
        }
    }
}
