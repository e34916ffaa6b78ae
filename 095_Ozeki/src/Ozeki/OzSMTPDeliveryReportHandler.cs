/*
 * Sends status e-mails over SMTP about a message's submit and delivery outcome. Each public
 * Process method returns early unless the SMTP server has a host and a non-zero port and its own
 * report flag is set. It then builds a subject from a fixed prefix plus the message flattened to
 * one line, and a body with a header line, a details block and the submit or delivery report when
 * one exists. submitEmail creates the SMTP client and MailMessage and logs failures instead of
 * throwing. By default the report goes back the way the message came: From is the message's
 * ToAddress and To is its FromAddress, and subclasses can override both as well as IsConfigured.
 */
using System;
using System.Net.Mail;
using System.Text;

namespace Ozeki
{
    public class OzSMTPDeliveryReportHandler
    {
        protected readonly OzLogSource LogSource;
        private readonly OzConf_EmailClient_SMTPServerDetails _smtpService;
        private readonly OzConf_EmailClient_StatusReports _reportConfig;

        public OzSMTPDeliveryReportHandler(OzConf_EmailClient_SMTPServerDetails smtpService, OzConf_EmailClient_StatusReports reportConfig, OzLogSource logSource)
        {
            LogSource = logSource;
            _smtpService = smtpService;
            _reportConfig = reportConfig;
        }

        protected virtual bool IsConfigured()
        {
            if (String.IsNullOrEmpty(_smtpService.Host))
            {
                return false;
            }

            if (_smtpService.Port == 0)
            {
                return false;
            }

            return true;
        }

        public void ProcessSubmitAccepted(OzMessageDeliveryTask task)
        {
            if (!IsConfigured())
            {
                return;
            }

            if (!_reportConfig.ReportSubmitAccepted)
            {
                return;
            }

            var subject = "[OZEKI] Submit accepted. " + createSingleLineSubject(task.Message.ToString());

            StringBuilder body = new StringBuilder();
            body.AppendLine("Message successfully submitted.");
            appendMessageDetails(body, task);

            if (task.Message.SubmitReport != null)
            {
                body.AppendLine(task.Message.SubmitReport.ToString());
            }

            submitEmail(task, subject, body.ToString());
        }

        public void ProcessSubmitRejected(OzMessageDeliveryTask task)
        {
            if (!IsConfigured())
            {
                return;
            }

            if (!_reportConfig.ReportSubmitRejected)
            {
                return;
            }

            var subject = "[OZEKI] Submit rejected. " + createSingleLineSubject(task.Message.ToString());

            StringBuilder body = new StringBuilder();
            body.AppendLine("Message submit rejected.");
            appendMessageDetails(body, task);

            if (task.Message.SubmitReport != null)
            {
                body.AppendLine(task.Message.SubmitReport.ToString());
            }

            submitEmail(task, subject, body.ToString());
        }

        public void ProcessDelivered(OzMessageDeliveryTask task)
        {
            if (!IsConfigured())
            {
                return;
            }

            if (!_reportConfig.ReportDelivered)
            {
                return;
            }

            var subject = "[OZEKI] Delivered. " + createSingleLineSubject(task.Message.ToString());

            StringBuilder body = new StringBuilder();
            body.AppendLine("Message delivered.");
            appendMessageDetails(body, task);

            if (task.Message.DeliveryReport != null)
            {
                body.AppendLine(task.Message.DeliveryReport.ToString());
            }

            submitEmail(task, subject, body.ToString());
        }

        public void ProcessUndelivered(OzMessageDeliveryTask task)
        {
            if (!IsConfigured())
            {
                return;
            }

            if (!_reportConfig.ReportDeliveryError)
            {
                return;
            }

            var subject = "[OZEKI] Delivery failed. " + createSingleLineSubject(task.Message.ToString());

            StringBuilder body = new StringBuilder();
            body.AppendLine("Message delivery failed.");
            appendMessageDetails(body, task);

            if (task.Message.DeliveryReport != null)
            {
                body.AppendLine(task.Message.DeliveryReport.ToString());
            }

            submitEmail(task, subject, body.ToString());
        }

        /// <summary>
        /// CR characters are removed and each LF becomes a space, so "a\r\nb" becomes "a b", before
        /// GetFrontWithDots applies the 1000 limit.
        /// </summary>
        private string createSingleLineSubject(string text)
        {
            return CyneTraStrings.GetFrontWithDots(text.Replace("\r", "").Replace("\n", " "), 1000);
        }

        private void appendMessageDetails(StringBuilder body, OzMessageDeliveryTask task)
        {
            body.AppendLine("-------------------------------");
            body.AppendLine("From: " + task.Message.FromAddress);
            body.AppendLine("To: " + task.Message.ToAddress);
            body.AppendLine("Date: " + task.Message.CreateDate.ToString());
            body.AppendLine("Text: " + task.Message.Text);
            body.AppendLine("-------------------------------");
        }

        private void submitEmail(OzMessageDeliveryTask task, string subject, string body)
        {
            try
            {
                // Exceptions from building the client or the message, such as a MailAddress that
                // cannot be parsed from the task's addresses, land in the catch below and are only
                // logged.
                SmtpClient client = OzC_EmailClient.SmtpCreateClient(_smtpService);
                MailMessage message = createEmail(task, subject, body);

                if (!OzC_EmailClient.SmtpSubmitMessage(client, message, out string logMessage))
                {
                    // To[0] is the single recipient that createEmail adds, so the log names the
                    // one report target.
                    OzLogger.Log(LogSource, LogLevel.Error,
                        $@"Could not send e-mail from '{message.From.Address}' to '{message.To[0].Address}'. " +
                        $@"Subject: '{subject}'. Error: {logMessage}");
                }
            }
            catch (Exception ex)
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Email submit failed. " + ex.Message);
            }
        }

        private MailMessage createEmail(OzMessageDeliveryTask task, string subject, string body)
        {
            MailMessage message = new MailMessage
            {
                From = GetFromAddress(task),
                To = { GetToAddress(task) },
                Subject = subject
            };

            OzEmailMessage.AddHtmlAndTextBody(message, body, true);
            return message;
        }

        protected virtual MailAddress GetFromAddress(OzMessageDeliveryTask task)
        {
            return new MailAddress(task.Message.ToAddress);
        }

        protected virtual MailAddress GetToAddress(OzMessageDeliveryTask task)
        {
            return new MailAddress(task.Message.FromAddress);
        }
    }
}
