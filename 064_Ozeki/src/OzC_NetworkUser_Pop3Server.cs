/*
 * A POP3 user account built on the SMTP user account. It changes only how a client connection is
 * bound to the account and which service type the account belongs to. Both constructors pass
 * straight to the base class.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
	[Serializable]
	[OzA_NiceTypeName("POP3 user")]
	[OzA_Icon(OzIcon_EmailServer.Pop3User)]
	[DataContract(Name = "OzC_NetworkUser_Pop3Server ", Namespace = "Ozeki")]
	[OzA_Description(Description = "This is an POP3 user account. This account can be used to provide POP3 service to a customer. In order to use this account, you must enable the POP3 service. The POP3 service is an email service. It allows e-mail clients, such as Mozilla Thunderbid or Microsoft Mail, to download your messages as if they were e-mail messages",
	DescriptionTitle = "E-mail servers", Order = 75)]
	[OzA_FormHeader(DescriptionLabel = "This is an POP3 user account. This account can be used to provide POP3 service to a customer.")]
	public class OzC_NetworkUser_Pop3Server : OzC_NetworkUser_SmtpServer, IOzSMSApplication, IOzMonitored
	{
		public OzC_NetworkUser_Pop3Server()
			: base()
		{
		}

		public OzC_NetworkUser_Pop3Server(string userName)
			: base(userName)
		{
		}

		protected override void HandleClientConnected(OzP p)
		{
			(p as OzP_EmailPop3Server).C = this;
			base.HandleClientConnected(p);
		}

		protected override Type? correspondingServiceType()
		{
			return typeof(OzSrv_Email_POP3);
		}
	}
}
