/*
 * Defines two enumerations whose members carry display names through the OzA_NiceTypeName
 * attribute: one for reporting intervals from one minute to a month, and one for kinds of database
 * connection.
 */
namespace Ozeki
{
    /// <summary>
    /// Members are declared in order of increasing length, so their implicit values 0 through 10
    /// rise with the period; inserting a member in the middle shifts every later value.
    /// </summary>
    public enum OzReportingPeriod
    {
        [OzA_NiceTypeName("1 minute")]
        Minute,
        [OzA_NiceTypeName("5 minutes")]
        FiveMinutes,
        [OzA_NiceTypeName("10 minutes")]
        TenMinutes,
        [OzA_NiceTypeName("20 minutes")]
        TwentyMinutes,
        [OzA_NiceTypeName("1 hour")]
        Hour,
        [OzA_NiceTypeName("2 hours")]
        TwoHours,
        [OzA_NiceTypeName("4 hours")]
        FourHours,
        [OzA_NiceTypeName("12 hours")]
        TwelveHours,
        [OzA_NiceTypeName("Day")]
        Day,
        [OzA_NiceTypeName("Week")]
        Week,
        [OzA_NiceTypeName("Month")]
        Month,
    }

    /// <summary>
    /// Backed by sbyte, so every value fits in one signed byte; the members take implicit values 0
    /// through 12, from ODBC to Text.
    /// </summary>
    public enum OzDatabaseConnectionType : sbyte
    {
        [OzA_NiceTypeName("Odbc")]
        ODBC,
        [OzA_NiceTypeName("OleDb")]
        OLEDB,
        [OzA_NiceTypeName("Oracle")]
        ORACLE,
        [OzA_NiceTypeName("SQLServer")]
        SQLServer,
        [OzA_NiceTypeName("SQLExpress")]
        SQLExpress,
        [OzA_NiceTypeName("MySQL")]
        MYSQL,
        [OzA_NiceTypeName("PostgreSQL")]
        PostgreSQL,
        [OzA_NiceTypeName("MSAccess")]
        MSAccess,
        [OzA_NiceTypeName("Informix")]
        Informix,
        [OzA_NiceTypeName("Db2")]
        DB2,
        [OzA_NiceTypeName("SQLAnywhere")]
        SQLAnywhere,
        [OzA_NiceTypeName("SQLite")]
        SQLite,
        [OzA_NiceTypeName("Text")]
        Text,
    }
}
