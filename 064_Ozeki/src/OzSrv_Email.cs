/*
 * Declares the E-mail service type, whose display name, description, icon and form header are set
 * by attributes and which uses the base OzSrv behaviour unchanged.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
	[OzA_NiceTypeName("E-mail service", ShortName = "E-mail")]
	[OzA_Description("The SMS service allows you to accept connections from E-mail clients over the Internet.")]
	[OzA_Icon("oz-smsservice-smtp-icon.svg")]
	[OzA_FormHeader(DescriptionLabel = "Please select your E-mail service")]
	[DataContract(Name = "OzSrv_Email", Namespace = "Ozeki")]
	public class OzSrv_Email : OzSrv
	{
		public OzSrv_Email()
			: base()
		{
		}
	}
}
