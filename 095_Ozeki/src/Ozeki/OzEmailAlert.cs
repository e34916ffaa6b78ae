using System;
using System.Net.Mail;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// Represents an e-mail with the sender, recipients, message and attachments
    /// </summary>
    [DataContract(Name = "OzEmailAlert", Namespace = "Ozeki")]
    [OzA_NiceTypeName("Email alert", ShortName = "E-mail")]
    [OzA_FormHeader(DisplayStyle = OzFormStyle.FullForm, DescriptionLabel = "Please compose your E-mail message. Please provide the addresses, the subject and the message content. Optionally you may attach one or more files to the e-mail.", DescriptionTitle = "Compose E-mail")]
    [OzA_Icon("OzEmailClient.svg", Mini16x16 = "email@_TypeIcon.svg")]
    public class OzEmailAlert:OzManagedItem
    {
        /// <summary>
        /// SMTP server where the email message is submitted
        /// </summary>
        [OzA_Form("SMTPServer", TabPage = "General")]
        [DataMember]
        public virtual OzConf_EmailClient_SMTPServerDetails SMTPServer { get; set; }
        /// <summary>
        /// E-mail message to be sent
        /// </summary>
        [OzA_Form("Email", TabPage = "Message")]
        [DataMember]
        public OzEmailMessageWithToAndFrom Email { get; set; }

        /// <summary>
        /// List column; returns an empty string rather than null when no message has been set.
        /// </summary>
        [OzA_List("To")]
        public string To
        {
            get
            {
                if (Email == null) { return ""; }
                return Email.To;
            }
        }

        [OzA_List("Subject")]
        public virtual string Subject { get 
                => Email == null ? "" : Email.Subject;
            }

        /// <summary>
        /// Sends the current e-mail message to the specified recipients through the smtp server specified in the config.
        /// </summary>
        /// <param name="errorMessage">If any error occurs, this string contains the error message which help clarify what went wrong.</param>
        /// <returns>True if the e-mail was successfully sent. Note that only successful submits are recorded, no e-mail delivery verification is made</returns>
        public bool SendEmail(out string errorMessage)
        {
            MailMessage mailMessage;
            SmtpClient client;
            string message;

            try
            {
                // The sender comes from Email.From; MailAddress throws when it is null or
                // malformed, which is caught here.
                mailMessage = Email.ToMailMessage();
            }
            catch (Exception ex)
            {
                errorMessage = "Could not create email message. " + ex.Message;
                return false;
            }

            client = OzC_EmailClient.SmtpCreateClient(SMTPServer);
            // SmtpCreateClient returns null for an unusable SMTP configuration.
            if (client == null)
            {

                errorMessage = "Could not create SMPT client. Check the SMTP configuration.";
                return false;
            }

            if (!OzC_EmailClient.SmtpSubmitMessage(client, mailMessage, out message))
            {
                errorMessage = "Could not send message." + (string.IsNullOrEmpty(message) ? "" : "\n" + message);
                return false;
            }
            // On success errorMessage carries a status text, not null, so callers must test the
            // return value rather than the string.
            errorMessage = "Email sent successfully";
            return true;
        }
    }
}
