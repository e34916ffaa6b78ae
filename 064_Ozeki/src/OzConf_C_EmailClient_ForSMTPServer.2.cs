/*
 * Configuration holder for an e-mail client's outgoing SMTP server details and its status-report
 * settings, both shown on the Delivery reports tab. The constructor fills both sections with new
 * default objects, so a newly constructed instance has them ready for its form.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzConf_C_EmailClient_ForSMTPServer", Namespace = "Ozeki")]
    [OzA_FormHeader(DescriptionLabel = "Please enter the outgoing e-mail (SMTP) server settings.")]
    public class OzConf_C_EmailClient_ForSMTPServer : OzManagedItem
    {
        [DataMember]
        [OzA_Form("SMTPServer", GroupBox = "SMTP Server", TabPage = "Delivery reports", TabpageMode = OzA_Form.DisplayMode.AllowOverride)]
        public virtual OzConf_EmailClient_SMTPServerDetails SMTPServer
        {
            get;
            set;
        }

        [DataMember]
        [OzA_Form("StatusReports", TabpageMode = OzA_Form.DisplayMode.AllowOverride, TabPage = "Delivery reports")]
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
