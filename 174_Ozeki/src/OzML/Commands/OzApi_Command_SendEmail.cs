/*
 * Sends an email by queuing an OzMessage from the current user's connection to a fixed email
 * connection name. The email fields are carried as message tags rather than in the message text.
 * Each attachment path becomes a numbered group of path, file name and MIME type tags. The command
 * completes right after queuing and returns the delivery task's ID as EmailId.
 */
using Ozeki.Common;
using System;
using System.Collections.Generic;
using System.IO;

namespace Ozeki.OzML.Commands
{
    [OzA_NiceTypeName("SendEmail")]
    [OzA_Api_CommandResponseType(typeof(OzApi_CommandResult_SendEmail))]
    [OzA_Description("The SendEmail command is used for sending out e-mails to e-mail addresses.",
        Description100 = "The e-mails are originated from an API extension.",
        Description1000 = "You can use it to send out e-mail based receipts. For example a customer pays through an IVR and gets an e-mail receipt. You can also use it to send out a new password for a client as a response to his IVR based request. Or if a client orders a product through IVR, he/she could get the payment details in e-mail.")]
    class OzApi_Command_SendEmail : OzApi_Command_Abstract
    {
        private const string simpleExample =
"<?xml version=\"1.0\"?>\r\n<Response>\r\n    <SendSms Recipient=\"+062554670\">Hello! How are you?</SendSms>\r\n</Response>";
        private const string detailedExample =
"<?xml version=\"1.0\"?>\r\n<Response>\r\n    <Speak>An SMS will be sent to +062554670.</Speak>\r\n    <SendSms Recipient=\"+062554670\">Hello! How are you?</SendSms>\r\n    <Speak>The SMS has been sent.</Speak>\r\n    <Hangup></Hangup>\r\n</Response>";
        private const string usedInNotify = "SendEmail command is used in OzML responses to these Api Extension Control notifications: GoTo, RecordCompleted, DtmfEntered, SMSDeliveryReport, IncomingSMS, IncomingCall, CallConnected.";
        /// <summary>
        /// Attachment paths are separated by semicolons only.
        /// </summary>
        private static readonly char[] _separator = new char[] { ';' };

        [OzA_Api_Param("Sender", "Sender address of the email.", "test@example.com", false, false)]
        public string Sender { get; set; }
        [OzA_Api_Param("Recipient", "Destination address of the email.", "test@example.com", true, false)]
        public string Recipient { get; set; }
        [OzA_Api_Param("Subject", "Subject of the email to send.", "Subject", false, false)]
        public string Subject { get; set; }
        [OzA_Api_Param("Message", "Email text to send.", "Hello world", true, true)]
        public string Message { get; set; }
        [OzA_Api_Param("Attachments", "Absolute file path of one or more email attachment. Multiple attachment paths should be separated by semicolon.", "C:\\example.txt", false, false)]
        public string Attachments { get; set; }

        public override string Name => "SendEmail";
        public override string Description => "Send Email with the specified parameters originating from an API extension. A configured email provider need and proper message rule in dialplan to be set.";
        public override bool RequestSupported => true;
        public override bool ResponseSupported => true;
        public override bool NeedCall => false;
        public override List<OzApi_ResponseCodes> Responses => new List<OzApi_ResponseCodes>() { OzApi_ResponseCodes.EmailNotSent };
        public override OzApi_CommandCategory Category => OzApi_CommandCategory.ThirdPartyCallControl;

        public OzApi_Command_SendEmail()
        {
        }

        public override OzApi_CommandResultStandard OnStarted(OzApi_Context context)
        {
            // Text is left empty; the body travels in the HtmlBody tag added below.
            var message = new OzMessage()
            {
                FromConnection = context.User.ID,
                FromAddress = Sender,
                ToAddress = Recipient,
                ToConnection = "Any_Email_Connection@localhost",
                Text = string.Empty
            };

            message.Tags.AddTag("From", Sender);
            message.Tags.AddTag("To", Recipient);
            message.Tags.AddTag("Subject", Subject);
            message.Tags.AddTag("HtmlBody", Message);

            // Empty entries are dropped before numbering, so tag indexes stay consecutive from 1.
            // For example, "a.txt;;b.pdf" yields Attachment_*_1 for a.txt and Attachment_*_2 for
            // b.pdf. The MIME type comes from the file extension only.
            if (!string.IsNullOrEmpty(Attachments))
            {
                int index = 1;
                foreach (var attachment in Attachments.Split(_separator, StringSplitOptions.RemoveEmptyEntries))
                {
                    var strIndex = index.ToString();
                    message.Tags.AddTag("Attachment_Path_" + strIndex, attachment);
                    message.Tags.AddTag("Attachment_Name_" + strIndex, Path.GetFileName(attachment));
                    message.Tags.AddTag("Attachment_Mime_" + strIndex, OzHTTPContentType.GetMimeType(Path.GetExtension(attachment)));
                    index++;
                }
            }

            OzLogger.Log(context.User.LogSource, LogLevel.Info, context + " - Sending e-mail: " + message);
            // The task wraps the message and provides the ID returned as EmailId.
            var task = new OzMessageDeliveryTask(message);
            context.User.Msg.Out(task);

            // Completion is signalled as soon as the task is queued; the command does not wait for
            // delivery.
            OnCompleted(false);
            return new OzApi_CommandResult_SendEmail(OzApi_ResponseCodes.Success)
            {
                EmailId = task.ID
            };
        }

        public override string GetExampleRequestHeader()
        {
            return "https://127.0.0.1:9508/?command=SendEmail&ApiExtension=9999&Sender=test%40domain.com&Recpipent=abc%40anotherdomain.com&Message=Hello+world&Subject=TestSubject";
        }
    }
}
