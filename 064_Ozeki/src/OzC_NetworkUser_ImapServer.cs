/*
 * Represents an IMAP user account built on the SMTP server user. When a protocol session connects,
 * the account hands itself to that session if the session is an OzP_EmailImapServer, then
 * continues with the base handling. It ties the account to the OzSrv_Email_Imap service type.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    [Serializable]
    [OzA_NiceTypeName("IMAP user")]
    [OzA_Icon("oz-imap-user-typeicon.svg")]
    [DataContract(Name = "OzC_NetworkUser_ImapServer ", Namespace = OzNameSpaces.Ozeki)]
    [OzA_Description(Description = "This is an IMAP user account. This account can be used to provide IMAP service to a customer. In order to use this account, you must enable the IMAP service. The IMAP service is an email service. It allows e-mail clients, such as Mozilla Thunderbid or Microsoft Mail, to download your messages as if they were e-mail messages", DescriptionTitle = "E-mail servers", Order = 76)]
    [OzA_FormHeader(DescriptionLabel = "This is an IMAP user account. This account can be used to provide IMAP service to a customer.")]
    public class OzC_NetworkUser_ImapServer : OzC_NetworkUser_SmtpServer, IOzSMSApplication, IOzMonitored
    {
        public OzC_NetworkUser_ImapServer() { }

        public OzC_NetworkUser_ImapServer(string userName) : base(userName) { }

        protected override void HandleClientConnected(OzP p)
        {
            // Any other session type passes through unchanged and only gets the base handling.
            OzP_EmailImapServer smtpP = p as OzP_EmailImapServer;
            if (smtpP != null) { smtpP.C = this; }
            // The IMAP session's C is set before base handling, so the session can reach this
            // account during that handling.
            base.HandleClientConnected(p);
        }

        protected override Type correspondingServiceType()
        {
            // Reports the IMAP service as the service this account belongs to.
            return typeof(OzSrv_Email_Imap);
        }
    }
}
