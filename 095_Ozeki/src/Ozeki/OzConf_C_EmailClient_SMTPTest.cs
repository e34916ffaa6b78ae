/*
 * Extends the SMTP config with a list description and a form field that renders an e-mail test
 * button bound to this config.
 */
using System.Runtime.Serialization;
using Ozeki;

namespace Ozeki
{
    [OzA_FormHeader(DescriptionLabel = "Please enter the outgoing e-mail (SMTP) server settings.")]
    [DataContract(Name = "OzConf_C_EmailClient_SMTPTest", Namespace = "Ozeki")]
    public class OzConf_C_EmailClient_SMTPTest : OzConf_C_EmailClient_SMTP
    {
        [OzA_List("Description")] 
        public override string Description
        {
            get { return "smtp://" + SMTPServer.Host + ":" + SMTPServer.Port; }
        }

        [OzA_Form("EmailTestButton",
            Label = "", 
            Type = typeof(OzGPC_EmailTestButton),
            GroupBox = "SMTP Server",
            TabPage = "General")]
        public virtual OzConf_C_EmailClient_SMTP EmailTestButton => this;
    }
}
