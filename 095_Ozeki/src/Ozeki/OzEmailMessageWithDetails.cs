/*
 * Adds address fields on top of the base e-mail message: OzEmailMessageWithTo holds one or more
 * recipients in To, and OzEmailMessageWithToAndFrom adds a sender in From. Each ToMailMessage
 * override first calls the base conversion for subject, body and attachments, then adds its own
 * addresses, so the From-and-To type yields a complete MailMessage.
 */
using System.Net.Mail;
using System.Linq;
using System.Runtime.Serialization;
using Ozeki.DI;
using System;

namespace Ozeki
{
    [DataContract(Name = "OzEmailMessageWithToAndFrom", Namespace = "Ozeki")]
    [OzA_FormHeader(DescriptionLabel = "Please create an e-mail message by providing the sender, the recipient, the subject and the message body.", ButtonType = OzButtonSet.None)]

    public class OzEmailMessageWithToAndFrom : OzEmailMessageWithTo
    {
        [OzA_Form("From", Type = typeof(OzGPC_TextBox),GroupBox = "Address", TabPage = "General", LabelPosition = OzA.LabelPosition.Before, InitParameters = new Object[] { "", "", "from@testmail.com" }, CSSStyle = "width:300px", Label = "From", Order = 1)]
        [DataMember]
        public string From { get; set; }
        //sender e-mail address

        #region Constructors -------------------------------



        /// <summary>
        /// Converts the email message to a MailMessage
        /// </summary>
        /// <returns>A Mail Message</returns>
        public override MailMessage ToMailMessage()
        {
            var email = base.ToMailMessage();
            // MailAddress throws for a null, empty or malformed From; the exception leaves this
            // method, and OzEmailAlert.SendEmail catches it as a failure to create the message.
            var sender = new MailAddress(From);
            email.From = sender;
            return email;
        }

        #endregion
    }



    [DataContract(Name = "OzEmailMessageWithTo", Namespace = "Ozeki")]
    [OzA_FormHeader(DescriptionLabel = "Please create an e-mail message by providing the recipient, the subject and the message body.", ButtonType = OzButtonSet.None)]
    public class OzEmailMessageWithTo : OzEmailMessage
    {
        [OzA_Form("To", Type = typeof(OzGPC_TextBox), GroupBox = "Address", TabPage = "General", LabelPosition = OzA.LabelPosition.Before, Popup = "To send to multiple recipients, separate addresses with a semicolon (;)", InitParameters = new Object[] { "", "", "to@testmail.com" }, CSSStyle = "width:300px", Label = "To", Order = 2)]
        [DataMember]
        public string To { get; set; }
        //recipient e-mail address - or a bunch of e-mails separated with a semi-colon (;)

        #region Constructors -------------------------------



        private string[] GetTo() {
            // To must not be null. Without a semicolon the whole value is one entry; otherwise
            // Split keeps empty parts and spaces, e.g. "a@x;b@y;" gives "a@x", "b@y" and an empty
            // string.
            if(!To.Contains(";")) { return new[] { To }; }
            return To.Split(';');
        }
        /// <summary>
        /// Converts the email message to a MailMessage
        /// </summary>
        /// <returns>A Mail Message</returns>
        public override MailMessage ToMailMessage()
        {
            var email = base.ToMailMessage();
            string[] recepients = GetTo();
            
            foreach (var item in recepients)
            {
                // Adding receiver's address
                if (CyneTraStrings.IsEmail2(item))
                {
                    var reciever = new MailAddress(item);
                    email.To.Add(reciever);
                }
            }
            return email;
        }
        #endregion
    }

}
