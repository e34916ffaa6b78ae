/*
 * Holds the SMTP settings of the e-mail client: sender, recipient, subject rules and server. Each
 * of these is serialized as a data member and shown as a form section.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_FormHeader(DescriptionLabel = "Please enter the outgoing e-mail (SMTP) server settings.")]
    [DataContract(Name = "OzConf_C_EmailClient_SMTP", Namespace = "Ozeki")]
    public class OzConf_C_EmailClient_SMTP : OzConf_C
    {
        [DataMember]
        [OzA_Form("SMTPAddressFrom")]
        public virtual OzConf_EmailClient_AddressFrom AddressFrom { get; set; }

        /// <summary>
        /// Reads AddressFrom directly, so it throws if AddressFrom has been set to null.
        /// </summary>
        public virtual string GetFromEmail()
        {
            return AddressFrom.FromEmail;
        }

        [DataMember]
        [OzA_Form("SMTPAddressTo")]
        public virtual OzConf_EmailClient_AddressTo AddressTo { get; set; }

        [DataMember]
        [OzA_Form("EmailSubject")]
        public virtual OzConf_EmailClient_EmailSubject EmailSubject { get; set; }

        [DataMember]
        [OzA_Form("SMTPServer")]
        public virtual OzConf_EmailClient_SMTPServerDetails SMTPServer { get; set; }
        
        /// <summary>
        /// EmailSubject is not created here, so it can be null, and createEmailSubject checks for
        /// that case.
        /// </summary>
        public OzConf_C_EmailClient_SMTP()
        {
            SMTPServer = new OzConf_EmailClient_SMTPServerDetails();
            AddressFrom = new OzConf_EmailClient_AddressFrom();
            AddressTo = new OzConf_EmailClient_AddressTo();
        }
    }
}
