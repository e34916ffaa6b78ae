/*
 * Configures a database message reporter for SQL Server Express. The constructor and load hook
 * pick the SQLExpress connection type, the connection-string generator and the database link
 * class. The overrides supply the messagereport table definition and two statistics queries. Both
 * queries group rows by creation day, and callers pass the inclusive day bounds as text plus an
 * extra filter fragment.
 */
using System.Runtime.Serialization;
using Ozeki;

namespace Ozeki;

[OzA_NiceTypeName(
    "SQLExpress Reporting", 
    ShortName = "SQLExpress",
    LCFrist = "SQLExpress",
    Plural = "SQLExpress")]
[OzA_Icon("OzDatabaseConnection_SQLExpress.svg", Mini16x16 = "OzDatabaseConnection_SQLExpressMini.svg")]
[OzA_Description("The SQLExpress reporting connection can be used to save a copy of each SMS message that goes through the system. This information can be used for billing, accounting or other purposes.")]
[OzA_FormHeader(
    DescriptionLabel = "Please setup your SQLExpress connection for reporting")]
[DataContract(
    Name = "OzSMSReporter_SQLExpress",
    Namespace = "Ozeki")]
public class OzMessageReporter_SQLExpress : OzMessageReporter_Database
{
    #region Constructors

    /// <summary>
    /// Sets the connection type and generator on the config at construction, so a new instance
    /// already carries SQLExpress settings before it is loaded or created.
    /// </summary>
    public OzMessageReporter_SQLExpress()
    {
        Config.DB.ConnectionType = OzDatabaseConnectionType.SQLExpress_2017;
        Config.DB.ConnectionDetails = new OzDatabaseConnStringGen_SQLExpress();
    }

    protected override void InitLoadedOrCreated(OzCreateAction createAction)
    {
        // DBType is set before the base call so it is already in place when the inherited
        // initialization runs, for loaded and newly created instances alike.
        Config.DBType = typeof(OzC_Database_SQLExpress);
        base.InitLoadedOrCreated(createAction);
    }

    #endregion

    #region Override database handling

    protected override string GetSampleTable()
    {
        // datecreated and the other date columns are text (varchar(30)), which is why both
        // statistics queries convert datecreated to date before comparing it.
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

    public override string SQL_MessageCount(
        string fromday, 
        string today, 
        string where)
    {
        // Style 23 renders a date as yyyy-mm-dd, so comparing that text against fromday and today
        // is chronological and both bounds are inclusive; fromday and today must use the same
        // yyyy-mm-dd form. The result is one row per day with its count, newest day first.
        return "SELECT "+
               "convert(varchar,convert(date,"+
               "datecreated), 23) as day,"+
               "count(*) as Cnt " +
               "FROM messagereport " +
               "WHERE convert(varchar,convert(date,datecreated), 23)>='" +
               quoteLiteral(fromday) + 
               "' and convert(varchar,convert(date,datecreated), 23)<='" +
               quoteLiteral(today) + 
               "' " + where + "" +
               "GROUP BY convert(varchar,convert(date,"+
               "datecreated), 23) "+
               "ORDER BY convert(varchar,convert(date,datecreated), 23) desc";
    }

    public override string SQL_DeliveryState(
        string fromday, 
        string today, 
        string where)
    {
        // Counts rows per status value within the same inclusive day range, with statuses in
        // descending order.
        return "SELECT status,"+
               "count(*) as Cnt " +
               "FROM messagereport " +
               "WHERE convert(varchar,convert(date,datecreated), 23)>='" +
               quoteLiteral(fromday) + 
               "' and convert(varchar,convert(date,datecreated), 23)<='" +
               quoteLiteral(today) + 
               "' " + where + "" +
               "GROUP BY status " +
               "ORDER BY status desc";
    }

    /// <summary>
    /// Doubles each single quote so the value stays one SQL string literal, e.g. O'Neil becomes
    /// O''Neil; null passes through, and string concatenation then inserts nothing.
    /// </summary>
    private static string quoteLiteral(string value)
    {
        return value == null ? null : value.Replace("'", "''");
    }
    #endregion
}
