/*
 * Base data contract for per-user settings, plus a factory that turns a user type into the
 * matching subclass. Create(string) passes its argument to GetType, which upper-cases it and maps
 * it to a UserTypes value. Create(UserTypes) then returns a new, empty instance of the matching
 * subclass. The KnownType list, the enum switch and the string switch each name the same 26
 * subclasses, so a new user type must be added to all three. Unknown names or values throw
 * ArgumentException.
 */
using System;
using System.Runtime.Serialization;

namespace CyvaRix.Config.User
{
    using Types;

    /// <summary>
    /// KnownType lets DataContractSerializer write and read a subclass instance held in a
    /// ConfigUser-typed member; a subclass missing from this list fails serialization when it
    /// appears in that position.
    /// </summary>
    [KnownType(typeof(ConfigUserAsp))]
    [KnownType(typeof(ConfigUserAutoreplyDatabase))]
    [KnownType(typeof(ConfigUserForwarder))]
    [KnownType(typeof(ConfigUserFtp))]
    [KnownType(typeof(ConfigUserMsSql))]
    [KnownType(typeof(ConfigUserOms))]
    [KnownType(typeof(ConfigUserRss))]
    [KnownType(typeof(ConfigUserSmsPdf))]
    [KnownType(typeof(ConfigUserSmsToSnmpTrap))]
    [KnownType(typeof(ConfigUserSmsWall))]
    [KnownType(typeof(ConfigUserSmsWcf))]
    [KnownType(typeof(ConfigUserSnmpAgent))]
    [KnownType(typeof(ConfigUserSnmpQuery))]
    [KnownType(typeof(ConfigUserSnmpTrap))]
    [KnownType(typeof(ConfigUserVoting))]
    [KnownType(typeof(ConfigUserAppstarter))]
    [KnownType(typeof(ConfigUserAutoreply))]
    [KnownType(typeof(ConfigUserAutoreplyEasy))]
    [KnownType(typeof(ConfigUserColourSms))]
    [KnownType(typeof(ConfigUserEmail))]
    [KnownType(typeof(ConfigUserFile))]
    [KnownType(typeof(ConfigUserHttpClient))]
    [KnownType(typeof(ConfigUserHttpServer))]
    [KnownType(typeof(ConfigUserSmpp))]
    [KnownType(typeof(ConfigUserSql))]
    [KnownType(typeof(ConfigUserStandard))]
    [DataContract(Namespace = "http://www.ozekisms.com")]
    public class ConfigUser
    {
        /// <summary>
        /// Create does not fill this field; it stays null on a new instance unless it is set
        /// elsewhere.
        /// </summary>
        [DataMember]
        [ConfigName("Type")]
        public string    Type;

        [DataMember]
        [ConfigName("Username")]
        public string    Username;

        [DataMember]
        [ConfigName("Password")]
        public string    Password;

        [DataMember]
        [ConfigName("LogMessages")]
        public bool      LogMessages;

        [DataMember]
        [ConfigName("LogCommunication")]
        public bool      LogCommunication;

        [DataMember]
        [ConfigName("Accounting")]
        public bool      Accounting;

        [DataMember]
        [ConfigName("AllowRouteOverride")]
        public bool      AllowRouteOverride;

        [DataMember]
        [ConfigName("Connected")]
        public bool      Connected;

        [DataMember]
        [ConfigName("PhoneNumber")]
        public string    PhoneNumber;

        [DataMember]
        [ConfigName("IdOverride")]
        public bool      IdOverride;

        [DataMember]
        [ConfigName("Autoconnect")]
        public bool      Autoconnect;

        [DataMember]
        [ConfigName("GUIAccess")]
        public bool      GUIAccess;

        /// <summary>
        /// A new instance holds this type's default value until the field is set.
        /// </summary>
        [DataMember]
        [ConfigName("AddressbookType")]
        public Addressbook AddressbookType;

        /// <summary>
        /// Returns a new instance with every field at its default; no base field, Type included, is
        /// set. A value outside the listed cases, such as an integer cast to UserTypes, reaches
        /// default and throws.
        /// </summary>
        public static ConfigUser Create(UserTypes type)
        {
            switch (type)
            {
                case UserTypes.Asp:
                    return new ConfigUserAsp();

                case UserTypes.AutoreplyDatabase:
                    return new ConfigUserAutoreplyDatabase();

                case UserTypes.Forwarder:
                    return new ConfigUserForwarder();

                case UserTypes.Ftp:
                    return new ConfigUserFtp();

                case UserTypes.MsSql:
                    return new ConfigUserMsSql();

                case UserTypes.Oms:
                    return new ConfigUserOms();

                case UserTypes.Rss:
                    return new ConfigUserRss();

                case UserTypes.SmsPdf:
                    return new ConfigUserSmsPdf();

                case UserTypes.SmsToSnmpTrap:
                    return new ConfigUserSmsToSnmpTrap();

                case UserTypes.SmsWall:
                    return new ConfigUserSmsWall();

                case UserTypes.SmsWcf:
                    return new ConfigUserSmsWcf();

                case UserTypes.SnmpAgent:
                    return new ConfigUserSnmpAgent();

                case UserTypes.SnmpQuery:
                    return new ConfigUserSnmpQuery();

                case UserTypes.SnmpTrap:
                    return new ConfigUserSnmpTrap();

                case UserTypes.Voting:
                    return new ConfigUserVoting();

                case UserTypes.Appstarter:
                    return new ConfigUserAppstarter();

                case UserTypes.Autoreply:
                    return new ConfigUserAutoreply();

                case UserTypes.AutoreplyEasy:
                    return new ConfigUserAutoreplyEasy();

                case UserTypes.ColourSms:
                    return new ConfigUserColourSms();

                case UserTypes.Email:
                    return new ConfigUserEmail();

                case UserTypes.File:
                    return new ConfigUserFile();

                case UserTypes.HttpClient:
                    return new ConfigUserHttpClient();

                case UserTypes.HttpServer:
                    return new ConfigUserHttpServer();

                case UserTypes.Smpp:
                    return new ConfigUserSmpp();

                case UserTypes.Sql:
                    return new ConfigUserSql();

                case UserTypes.Standard:
                    return new ConfigUserStandard();

                default:
                    // The exception carries no message or parameter name, so callers see only its
                    // type.
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// Example: "smsPdf" is upper-cased to "SMSPDF", GetType returns UserTypes.SmsPdf, and
        /// Create returns a new ConfigUserSmsPdf. A null argument throws NullReferenceException
        /// from ToUpperInvariant before any switch runs.
        /// </summary>
        public static ConfigUser Create(string type)
        {
            return Create(GetType(type));
        }

        /// <summary>
        /// Matching ignores case through invariant upper-casing but is otherwise exact, with no
        /// trimming, so " sql" or "SMS_PDF" falls to default and throws. Because this static method
        /// takes a string, it overloads object.GetType() rather than replacing it.
        /// </summary>
        internal static UserTypes GetType(string type)
        {
            switch (type.ToUpperInvariant())
            {
                case "ASP":
                    return UserTypes.Asp;

                case "AUTOREPLYDATABASE":
                    return UserTypes.AutoreplyDatabase;

                case "FORWARDER":
                    return UserTypes.Forwarder;

                case "FTP":
                    return UserTypes.Ftp;

                case "MSSQL":
                    return UserTypes.MsSql;

                case "OMS":
                    return UserTypes.Oms;

                case "RSS":
                    return UserTypes.Rss;

                case "SMSPDF":
                    return UserTypes.SmsPdf;

                case "SMSTOSNMPTRAP":
                    return UserTypes.SmsToSnmpTrap;

                case "SMSWALL":
                    return UserTypes.SmsWall;

                case "SMSWCF":
                    return UserTypes.SmsWcf;

                case "SNMPAGENT":
                    return UserTypes.SnmpAgent;

                case "SNMPQUERY":
                    return UserTypes.SnmpQuery;

                case "SNMPTRAP":
                    return UserTypes.SnmpTrap;

                case "VOTING":
                    return UserTypes.Voting;

                case "APPSTARTER":
                    return UserTypes.Appstarter;

                case "AUTOREPLY":
                    return UserTypes.Autoreply;

                case "AUTOREPLYEASY":
                    return UserTypes.AutoreplyEasy;

                case "COLOURSMS":
                    return UserTypes.ColourSms;

                case "EMAIL":
                    return UserTypes.Email;

                case "FILE":
                    return UserTypes.File;

                case "HTTPCLIENT":
                    return UserTypes.HttpClient;

                case "HTTPSERVER":
                    return UserTypes.HttpServer;

                case "SMPP":
                    return UserTypes.Smpp;

                case "SQL":
                    return UserTypes.Sql;

                case "STANDARD":
                    return UserTypes.Standard;

                default:
                    throw new ArgumentException();
            }
        }
    }
}
