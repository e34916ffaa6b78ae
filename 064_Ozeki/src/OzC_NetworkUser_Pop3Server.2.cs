/*
 * Defines the POP3 user account type. It gets all of the SMTP user's login, password and
 * delivery-report handling by inheritance. It differs only in the service type it pairs with, and
 * in binding itself to each POP3 protocol layer that connects so that layer can reach this user's
 * inbox.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzC_NetworkUser_Pop3Server ", Namespace = "Ozeki")]
    [OzA_NiceTypeName("POP3 user")]
    [OzA_Icon("oz-pop3-user-typeicon.svg")]
    [OzA_Description(
        DescriptionTitle = "E-mail servers",
        Description = "This is an POP3 user account. This account can be used to provide POP3 service to a customer. In order to use this account, you must enable the POP3 service. The POP3 service is an email service. It allows e-mail clients, such as Mozilla Thunderbid or Microsoft Mail, to download your messages as if they were e-mail messages",
        Order = 75)]
    [OzA_FormHeader(DescriptionLabel = "This is an POP3 user account. This account can be used to provide POP3 service to a customer.")]
    [Serializable]
    public class OzC_NetworkUser_Pop3Server : OzC_NetworkUser_SmtpServer, IOzSMSApplication, IOzMonitored
    {
        public OzC_NetworkUser_Pop3Server()
        {
        }

        public OzC_NetworkUser_Pop3Server(string userName)
            : base(userName)
        {
        }

        protected override void HandleClientConnected(OzP p)
        {
            (p as OzP_EmailPop3Server).C = this;
            // The base handler then links a service only when the layer's owner is an SMTP
            // service.
            base.HandleClientConnected(p);
        }

        protected override Type correspondingServiceType()
        {
            return typeof(OzSrv_Email_POP3);
        }
    }
}
