/*
 * Turns the generic database message reporter into an MS SQL Server one. The constructor picks the
 * SQL Server connection type and generator, initialisation names OzC_Database_SQLServer as the
 * database component type, and the overrides supply SQL Server syntax for daily message counts,
 * per-status counts and the sample messagereport table. Both report queries get the day from the
 * text datecreated column with convert(..., 23), which yields yyyy-mm-dd, and compare it as text
 * with the given bounds.
 */
using Ozeki.Media.MessageBank;
using System;

namespace Ozeki
{
    /// <summary>
    /// This Message Reporter class can create a custom local database file, where
    /// the system can record all events (SMSdelivery, sent, recieve) if it is configured that way.
    /// The user can use this database file for billing purposes so that the user 
    /// can see how many SMS was sent and received in a day. This file can also be used 
    /// for various statistics.
    /// </summary>
    [OzA_NiceTypeName("MS SQL Reporting", ShortName = "MS SQL", LCFrist = "MS SQL", Plural = "MS SQL")]
    [OzA_Icon("OzDatabaseConnection_SQLExpress.svg", Mini16x16 = "OzDatabaseConnection_SQLExpressMini.svg")]
    [OzA_Description("The MS SQL reporting connection can be used to save a copy of each SMS message that goes through the system. This information can be used for billing, accounting or other purposes.")]
    [OzA_FormHeader(DescriptionLabel = "Please setup your MS SQL connection for reporting")]
    [System.Runtime.Serialization.DataContract(Name = "OzMessageReporter_SQLServer", Namespace = "Ozeki")]
    public class OzMessageReporter_SQLServer : OzMessageReporter_Database
    {
        /// <summary>
        /// Returns one row per day with its message count, newest day first. fromday and today must
        /// be yyyy-mm-dd strings so that the text comparison follows day order. where is inserted
        /// verbatim after the date filter, so it must start with a connector such as AND and end
        /// with whitespace before GROUP BY.
        /// </summary>
        public override string SQL_MessageCount(string fromday, string today, string where)
        {
            return "SELECT convert(varchar,convert(date,datecreated), 23) as day,count(*) as Cnt " +
                "FROM messagereport WHERE convert(varchar,convert(date,datecreated), 23)>='" + EscapeSqlLiteral(fromday) +
                "' and convert(varchar,convert(date,datecreated), 23)<='" + EscapeSqlLiteral(today) + "' " + where +
                "GROUP BY convert(varchar,convert(date,datecreated), 23) ORDER BY convert(varchar,convert(date,datecreated), 23) desc";
        }

        public override string SQL_DeliveryState(string fromday, string today, string where)
        {
            return "SELECT status,count(*) as Cnt FROM messagereport WHERE " +
                "convert(varchar,convert(date,datecreated), 23)>='" + EscapeSqlLiteral(fromday) +
                "' and convert(varchar,convert(date,datecreated), 23)<='" + EscapeSqlLiteral(today) + "' " + where +
                "GROUP BY status ORDER BY status desc";
        }

        /// <summary>
        /// Doubles each single quote so a bound stays inside its literal: a'b becomes a''b. Null
        /// stays null, and concatenating null adds nothing, which gives an empty bound.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        public OzMessageReporter_SQLServer()
        {
            this.Config.DB.ConnectionType = OzDatabaseConnectionType.SQLSERVER;
            this.Config.DB.ConnectionDetails = new OzDatabaseConnStringGen_SQLServer();
        }

        protected override void InitLoadedOrCreated(OzCreateAction createAction)
        {
            // Set before the base call, so DBType is already in place while base initialisation
            // runs.
            Config.DBType = typeof(OzC_Database_SQLServer);

            base.InitLoadedOrCreated(createAction);
        }

        protected override string GetSampleTable()
        {
            return @"
CREATE TABLE messagereport
(
    logid int IDENTITY (1,1),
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
