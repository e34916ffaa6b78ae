/*
 * Holds an e-mail client's outgoing SMTP server settings: the server details and the status-report
 * options, both shown on the "Delivery reports" form tab. The constructor creates both objects, so
 * a new instance starts with neither property null.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
	[OzA_FormHeader(DescriptionLabel = "Please enter the outgoing e-mail (SMTP) server settings.")]
	[DataContract(Name = "OzConf_C_EmailClient_ForSMTPServer", Namespace = "Ozeki")]
	public class OzConf_C_EmailClient_ForSMTPServer : OzManagedItem
	{
		[DataMember]
		[OzA_Form("SMTPServer", TabPage = "Delivery reports", GroupBox = "SMTP Server", TabpageMode = OzA_Form.DisplayMode.AllowOverride)]
		public virtual OzConf_EmailClient_SMTPServerDetails SMTPServer
		{
			get;
			set;
		}

		[DataMember]
		[OzA_Form("StatusReports", TabPage = "Delivery reports", TabpageMode = OzA_Form.DisplayMode.AllowOverride)]
		public virtual OzConf_EmailClient_StatusReports StatusReports
		{
			get;
			set;
		}

		public OzConf_C_EmailClient_ForSMTPServer()
		{
			SMTPServer = new OzConf_EmailClient_SMTPServerDetails();
			StatusReports = new OzConf_EmailClient_StatusReports();
		}
	}
}
