// Stand-in for folder 095's OzEmailAlert, the e-mail an alert sends, until the e-mail part (095)
// joins the Server: 095's class needs its e-mail connection (OzC_EmailClient, OzEmailMessage and
// their settings), which is brought in separately. It holds only what the cluster's alerts
// (128) call: the message (To, MessageText) and SendEmail, which submits it over SMTP.
// When 095 is built, drop this file and its line in Server/Server.csproj.
using System;
using System.Net.Mail;
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzEmailAlert", Namespace = "Ozeki")]
    [OzA_NiceTypeName("Email alert", ShortName = "E-mail")]
    public class OzEmailAlert : OzManagedItem
    {
        [DataContract(Name = "OzEmailAlertMessage", Namespace = "Ozeki")]
        public class Message
        {
            [DataMember] public string From { get; set; }
            [DataMember] public string To { get; set; }
            [DataMember] public string Subject { get; set; }
            [DataMember] public string MessageText { get; set; }
        }

        [OzA_Form("SMTPHost", Type = typeof(OzGPC_TextBox), Label = "SMTP server", TabPage = "General")]
        [DataMember] public string SMTPHost { get; set; }

        [OzA_Form("SMTPPort", Type = typeof(OzGPC_TextBox), Label = "SMTP port", TabPage = "General")]
        [DataMember] public int SMTPPort { get; set; } = 25;

        [DataMember] public Message Email { get; set; } = new Message();

        [OzA_List("To")]
        public string To
        {
            get { return Email == null ? "" : Email.To; }
        }

        public bool SendEmail(out string errorMessage)
        {
            try
            {
                using (SmtpClient client = new SmtpClient(SMTPHost, SMTPPort))
                using (MailMessage mail = new MailMessage(Email.From, Email.To, Email.Subject ?? "", Email.MessageText ?? ""))
                {
                    client.Send(mail);
                }
                errorMessage = "";
                return true;
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                return false;
            }
        }
    }
}
