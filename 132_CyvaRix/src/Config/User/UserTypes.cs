/*
 * Names the 26 user kinds, valued 0 to 25, that UserCreate accepts and that serve as the values of
 * the UserGetInstalled dictionary; inserting a member renumbers every later one.
 */
namespace CyvaRix.Config.User
{
    public enum UserTypes
    {
        Asp,
        AutoreplyDatabase,
        Forwarder,
        Ftp,
        MsSql,
        Oms,
        Rss,
        SmsPdf,
        SmsToSnmpTrap,
        SmsWall,
        SmsWcf,
        SnmpAgent,
        SnmpQuery,
        SnmpTrap,
        Voting,
        Appstarter,
        Autoreply,
        AutoreplyEasy,
        ColourSms,
        Email,
        File,
        HttpClient,
        HttpServer,
        Smpp,
        Sql,
        Standard
    }
}
