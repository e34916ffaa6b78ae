/*
 * Icon file-name constants for e-mail server users and services; Pop3User, SmtpUser and Pop3Srv
 * equal the names in the matching classes' OzA_Icon attributes.
 */
namespace Ozeki
{
    internal class OzIcon_EmailServer
    {
        public const string ImapUser = "oz-imap-user-typeicon.svg";

        public const string Pop3User = "oz-pop3-user-typeicon.svg";

        public const string SmtpUser = "oz-smtp-user-typeicon.svg";

        public const string ImapSrv = "oz-smsservice-imap-icon.svg";

        public const string Pop3Srv = "oz-smsservice-pop3-icon.svg";

        public const string EmailServiceSMTP = "oz-smsservice-smtp-icon.svg";
    }
}
