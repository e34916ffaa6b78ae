/*
 * Sends e-mail over SMTP for message delivery tasks, either routed in through In or built from an
 * OzEmailMessage by the public Send overloads. Every path ends in the private list-based Send. It
 * makes one SmtpClient from the SMTPServer settings, then has sendTask build each MailMessage:
 * body, subject and attachments come from message tags and text, and sender and recipient come
 * from the config and the message. Success and failure are reported to the task's callbacks
 * through Msg, and In also records an OzSubmitReport on the message. All settings are read through
 * ConfigOfEmailClient, so Config must be an OzConf_C_EmailClient_SMTP.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Runtime.Serialization;
using Ozeki;

namespace Ozeki;

[OzA_NiceTypeName("E-mail client", ShortName = "E-mail")]
[OzA_Icon("OzEmailClient.svg", Mini16x16 = "email@_TypeIcon.svg")]
[DataContract(Name = "OzC_EmailClient", Namespace = "Ozeki")]
[OzA_Description(DescriptionTitle = "Application interfaces", Order = 30,
    Description =
        "Create an e-mail connection. Connect to an e-mail server using SMTP or setup a Gmail connection to send e-mail messages.")]
public class OzC_EmailClient : OzC_Messaging_Email, IOzHumanMessaging_Send, IOzChat, IOzChatFriendListMember,
    IOzTestFormProvider, IOzNotificationTarget
{
    public override string CreateName(Type t)
    {
        return OzManagedItem_NameMaker.CreateNameByType(t, this);
    }

    [OzA_List("Description", Type = typeof(OzGPC_Container))]
    public override OzGPC Description
    {
        // The list entry shows the configured SMTP host and port joined by a colon.
        get { return new OzGPC_Label(ConfigOfEmailClient.SMTPServer.Host + ":" + ConfigOfEmailClient.SMTPServer.Port); }
    }

    /// <summary>
    /// Copies the attachments that processAttachments resolved onto the outgoing mail. A null
    /// result means no tags or no task, and nothing is added.
    /// </summary>
    private void addAttachments(OzMessageDeliveryTask task, MailMessage message)
    {
        var attachments = processAttachments(task);
        if (attachments == null)
            return;

        foreach (var attachment in attachments)
            message.Attachments.Add(attachment);
    }

    /// <summary>
    /// Reads every tag whose key starts with "Attachment_Path_" as a file path. For example, tags
    /// Attachment_Path_1 and Attachment_Path_2 give two candidate attachments. Paths that cannot be
    /// turned into an Attachment are skipped, so the list can be shorter than the tag count.
    /// </summary>
    private List<Attachment> processAttachments(OzMessageDeliveryTask task)
    {
        if (task == null)
            return null;
        var attachments = task.Message.Tags.GetTagsCopy().Where(x => x.Key.StartsWith("Attachment_Path_"))
            .ToDictionary(x => x.Key, x => x.Value);
        // No matching tags returns null rather than an empty list; addAttachments treats both the
        // same.
        if (attachments == null || attachments.Count == 0)
            return null;

        var toReturn = new List<Attachment>();
        foreach (var attachmentPath in attachments.Values)
        {
            var attachment = getAttachment(attachmentPath);
            if (attachment != null)
                toReturn.Add(attachment);
        }

        return toReturn;
    }

    /// <summary>
    /// Failure is logged as a warning and returns null, so one bad path does not stop the rest of
    /// the mail from being built.
    /// </summary>
    private Attachment getAttachment(string attachmentPath)
    {
        Attachment attachment;
        if (!OzEmailMessage.CreateAttachment(attachmentPath, out attachment, out var err))
        {
            OzLogger.Log(M.LogSource, LogLevel.Warning, err);
            return null;
        }

        return attachment;
    }

    /// <summary>
    /// Chooses the sender. The configured From e-mail and name are the default. When
    /// FromEmailOverride is on, the order is: a valid "From" tag, which also becomes the name; then
    /// a "FromName" tag, which replaces only the name; then the message's FromAddress if the tag
    /// gave no address. Example: override on, no From tag, FromName "Sales" and a valid FromAddress
    /// give that address with the name "Sales".
    /// </summary>
    protected virtual MailAddress CreateSenderAddress(OzMessage message, out string err)
    {
        err = "";
        var from = ConfigOfEmailClient.GetFromEmail();
        var name = ConfigOfEmailClient.AddressFrom.FromName ?? "";
        if (ConfigOfEmailClient.AddressFrom.FromEmailOverride)
        {
            var fromEmailIsSet = false;
            var fromNameIsSet = false;
            var fromEmail = message.Tags.GetTag("From");
            if (!string.IsNullOrEmpty(fromEmail) && CyneTraStrings.IsEmail2(fromEmail))
            {
                from = fromEmail;
                name = fromEmail;
                fromEmailIsSet = true;
            }

            var fromName = message.Tags.GetTag("FromName");
            if (!string.IsNullOrEmpty(fromName))
            {
                name = fromName;
                fromNameIsSet = true;
            }

            if (!fromEmailIsSet && CyneTraStrings.IsEmail2(message.FromAddress))
            {
                from = message.FromAddress;
                if (!fromNameIsSet)
                    name = from;
            }
        }

        // MailAddress throws on an empty or malformed address. The exception text is returned in
        // err together with a null result, which sendTask treats as failure.
        MailAddress senderAddress = null;
        try
        {
            senderAddress = new MailAddress(from, name);
        }
        catch (Exception ex)
        {
            err = "Cannot set from address. " + ex.Message;
        }

        return senderAddress;
    }

    /// <summary>
    /// Same rules as CreateSenderAddress, applied to the "To" and "ToName" tags, message.ToAddress
    /// and the AddressTo config. ToEmailOverride defaults to true in OzConf_EmailClient_AddressTo.
    /// </summary>
    private MailAddress CreateRecipientAddress(OzMessage message, out string err)
    {
        err = "";
        var to = ConfigOfEmailClient.AddressTo.ToEmail;
        var name = ConfigOfEmailClient.AddressTo.ToName;
        if (ConfigOfEmailClient.AddressTo.ToEmailOverride)
        {
            var toEmailIsSet = false;
            var toNameIsSet = false;

            var toEmail = message.Tags.GetTag("To");
            if (!string.IsNullOrEmpty(toEmail) && CyneTraStrings.IsEmail2(toEmail))
            {
                to = toEmail;
                name = toEmail;
                toEmailIsSet = true;
            }

            var toName = message.Tags.GetTag("ToName");
            if (!string.IsNullOrEmpty(toName))
            {
                name = toName;
                toNameIsSet = true;
            }

            if (!toEmailIsSet && CyneTraStrings.IsEmail2(message.ToAddress))
            {
                to = message.ToAddress;
                if (!toNameIsSet)
                    name = to;
            }
        }

        MailAddress recipientAddress = null;
        try
        {
            recipientAddress = new MailAddress(to, name);
        }
        catch (Exception ex)
        {
            err = "Cannot set to address. " + ex.Message;
        }

        return recipientAddress;
    }

    /// <summary>
    /// Builds the subject, body and attachments of the mail. Sender and recipient are set later in
    /// sendTask. Any exception becomes err with a null result.
    /// </summary>
    private MailMessage CreateEmailBody(OzMessageDeliveryTask task, out string err)
    {
        err = "";
        try
        {
            // The HtmlBody tag takes precedence. The plain message text is used only when that tag
            // is empty.
            var body = task.Message.Tags.GetTag("HtmlBody");
            if (string.IsNullOrEmpty(body))
                body = task.Message.Text;
            // The subject is worked out before the signature is appended, so a subject taken from
            // the body never contains the signature.
            var subject = createEmailSubject(task, body);

            // The Signature tag is appended after two HTML line breaks, and only when there is a
            // body to append it to.
            if (!string.IsNullOrEmpty(body))
            {
                var htmlSignature = task.Message.Tags.GetTag("Signature");
                if (!string.IsNullOrEmpty(htmlSignature))
                    body += "<br><br>" + htmlSignature;
            }

            var message = new MailMessage
            {
                Subject = subject,
                IsBodyHtml = true
            };
            // The body is always marked as HTML, and AddHtmlAndTextBody is handed the same body
            // string for the message.
            OzEmailMessage.AddHtmlAndTextBody(message, body, false);
            addAttachments(task, message);

            return message;
        }
        catch (Exception ex)
        {
            err = ex.Message;
            return null;
        }
    }

    /// <summary>
    /// With ReplaceSubjectToFromAddress on and a non-empty task.From, the subject is SubjectPrefix,
    /// one space, then task.From. Because the default prefix "From: " already ends in a space, the
    /// result has two spaces before the address. An empty prefix gives task.From alone. Otherwise
    /// the Subject tag is used.
    /// </summary>
    private string createEmailSubject(OzMessageDeliveryTask task, string body)
    {
        if (ConfigOfEmailClient.EmailSubject != null &&
            ConfigOfEmailClient.EmailSubject.ReplaceSubjectToFromAddress && !string.IsNullOrEmpty(task.From))
        {
            return !string.IsNullOrEmpty(ConfigOfEmailClient.EmailSubject.SubjectPrefix)
                ? ConfigOfEmailClient.EmailSubject.SubjectPrefix + " " + task.From
                : task.From;
        }

        var subject = task.Message.Tags.GetTag("Subject");
        // Without a Subject tag, the subject is taken from at most the first 2000 characters of
        // the body. These are made single-line and then passed to GetFrontWithDots with a limit of
        // 1024.
        if (string.IsNullOrEmpty(subject))
            subject = CyneTraStrings.GetFrontWithDots(
                CyneTraStrings.ToSingleLine(body.Substring(0, body.Length > 2000 ? 2000 : body.Length)), 1024);
        return subject;
    }

    /// <summary>
    /// A direct cast, so a Config of any other type throws InvalidCastException wherever settings
    /// are read.
    /// </summary>
    private OzConf_C_EmailClient_SMTP ConfigOfEmailClient => (OzConf_C_EmailClient_SMTP)Config;

    /// <summary>
    /// The default config is the Test subclass, which adds the description text and the test-button
    /// form field.
    /// </summary>
    protected override void CreateDefaultConfig()
    {
        Config = new OzConf_C_EmailClient_SMTPTest();
    }

    public override OzConnectionMode ConnectionMode => OzConnectionMode.Out;

    public override bool IsToAddressRequired()
    {
        return true;
    }

    /// <summary>
    /// Entry point for routed messages. System messages are ignored. An invalid or empty recipient
    /// is replaced by the configured To e-mail when that one is valid; otherwise the task is
    /// rejected with a failed submit report.
    /// </summary>
    public override OzProcResult In(OzMessageDeliveryTask task)
    {
        if (task.Message.IsSystemMessage())
            return OzProcResult.Ignored;

        var to = task.Message.ToAddress;
        if (string.IsNullOrEmpty(to) || !CyneTraStrings.IsEmail2(to))
        {
            if (ConfigOfEmailClient != null && ConfigOfEmailClient.AddressTo != null &&
                !string.IsNullOrEmpty(ConfigOfEmailClient.AddressTo.ToEmail))
            {
                to = ConfigOfEmailClient.AddressTo.ToEmail;
            }

            // `to` is tested again because the configured ToEmail may itself be empty or not an
            // e-mail. In that case `to` is still the invalid original and the task fails.
            if (CyneTraStrings.IsEmail2(to))
            {
                Msg.LogMessageEvent(task,
                    "Invalid or empty recipient address was found in the message at " + ID + ". " +
                    $"It was replaced to the recipient address configured in the e-mail client ('{to}').");
            }
            else
            {
                return AttachSubmitFailedReport(task,
                    "Invalid recipient address in the message. " +
                    "The recipient address '" + task.To + "' does not seem like an e-mail address. " +
                    "You may use a processing chain in the routing table to convert the recipient address into e-mail.");
            }
        }

        // Writing the resolved address back lets the forked task in Send(OzMessageDeliveryTask)
        // and CreateRecipientAddress see it.
        task.Message.ToAddress = to;

        return SubmitContent(task);
    }

    /// <summary>
    /// Reports progress 0, sends, then turns the bool result into an accepted or failed submit
    /// report. The accepted report carries an empty reference.
    /// </summary>
    public OzProcResult SubmitContent(OzMessageDeliveryTask task)
    {
        Msg.CallOnSubmitProgress(task, 0);
        if (Send(task, out var err))
            return AttachSubmitAcceptedReport(task, "");
        return AttachSubmitFailedReport(task, err);
    }

    /// <summary>
    /// Records a Submitted report naming the connection the routing result went through, logs the
    /// event, and returns Accepted.
    /// </summary>
    public OzProcResult AttachSubmitAcceptedReport(OzMessageDeliveryTask task, string submitReference)
    {
        var submitReport = new OzSubmitReport
        {
            SubmitStatus = OzSubmitReport.SubmitStatusType.Submitted,
            SubmittedToConnection = task.RoutingResult.ThroughConnectionID,
            SubmitReference = submitReference
        };
        task.Message.AddSubmitReport(submitReport);

        Msg.LogMessageEvent(task,
            "Successfully submitted/processed by " + ID + ". Reference: " + submitReference);

        return OzProcResult.Accepted;
    }

    /// <summary>
    /// Records a Rejected report with the error text and returns Failed. In uses it for bad
    /// recipients and SubmitContent for send errors.
    /// </summary>
    public OzProcResult AttachSubmitFailedReport(OzMessageDeliveryTask task, string errorMessage)
    {
        var submitReport = new OzSubmitReport
        {
            SubmitStatus = OzSubmitReport.SubmitStatusType.Rejected,
            StatusMessage = errorMessage
        };

        task.Message.AddSubmitReport(submitReport);
        Msg.LogMessageEvent(task,
            "Error while processing message at " + ID + ". " + errorMessage);
        return OzProcResult.Failed;
    }

    public bool Send(OzEmailMessageWithTo msg, out string err)
    {
        return Send(msg, msg.To, out err);
    }

    public bool Send(OzEmailMessage msg, string recipients, out string err)
    {
        return Send(msg, new List<string> { recipients }, out err);
    }

    /// <summary>
    /// Makes one delivery task per recipient, with the configured From e-mail as sender, and sends
    /// them all on one SMTP client. The first empty recipient returns false before anything is
    /// sent. For example, ["a", "", "b"] sends none of the three.
    /// </summary>
    public bool Send(OzEmailMessage msg, List<string> recipients, out string err)
    {
        var tasks = new List<OzMessageDeliveryTask>();
        foreach (var recipient in recipients)
        {
            if (string.IsNullOrEmpty(recipient))
            {
                OzLogger.Log(M.LogSource, LogLevel.Error, "Could not send e-mail, because the 'To:' address is empty");
                err = "To: address is empty";
                return false;
            }

            var ozMessage = msg.ToMessage(ConfigOfEmailClient.GetFromEmail(), recipient);
            var task = new OzMessageDeliveryTask(ozMessage);
            tasks.Add(task);
        }

        return Send(tasks, out err);
    }

    /// <summary>
    /// Wraps the Fork result of the task's message in a new task and copies ToAddress over, so the
    /// recipient resolved in In is the one used.
    /// </summary>
    public bool Send(OzMessageDeliveryTask job, out string err)
    {
        var tasks = new List<OzMessageDeliveryTask>();
        var task = new OzMessageDeliveryTask(job.Message.M.Fork<OzMessage>());
        task.Message.ToAddress = job.Message.ToAddress;
        tasks.Add(task);
        return Send(tasks, out err);
    }

    /// <summary>
    /// One SMTP client is shared by all tasks. result becomes false when any task fails, and the
    /// error of the last failed task is returned.
    /// </summary>
    private bool Send(List<OzMessageDeliveryTask> tasks, out string error)
    {
        var result = true;
        error = "";
        try
        {
            // A null client means the failure was already logged and reported to the tasks, so
            // this method only returns false.
            var sendClient = createSmtpClientForSend(tasks, out error);
            if (sendClient == null)
                return false;

            // The loop keeps going after a failed task, so later tasks are still attempted. Each
            // failed task has already been reported to its own callbacks inside sendTask.
            foreach (var task in tasks)
            {
                if (!sendTask(sendClient, task, out var taskError))
                {
                    result = false;
                    error = taskError;
                }
            }

            if (!result)
                OzLogger.Log(M.LogSource, LogLevel.Error, error);
            return result;
        }
        catch (Exception ex)
        {
            // An exception from client creation or from the loop marks every task in the list as
            // failed, including tasks that were already sent successfully.
            Msg.CallOnSubmitFailed(tasks, "Could not send messages.\n " + ex.Message);
            error = "Could not send messages.\n " + ex.Message;
            OzLogger.Log(M.LogSource, LogLevel.Error, error);
            return false;
        }
    }

    /// <summary>
    /// Wraps SmtpCreateClient. When it returns null, the failure is logged and the tasks are
    /// notified once as a list and once each.
    /// </summary>
    private SmtpClient createSmtpClientForSend(List<OzMessageDeliveryTask> tasks, out string error)
    {
        error = "";
        var client = SmtpCreateClient(ConfigOfEmailClient.SMTPServer);
        if (client == null)
        {
            Msg.CallOnSubmitFailed(tasks, "Could not create SMTP client.");
            error = "Could not create SMTP client. " + ConfigOfEmailClient;
            OzLogger.Log(M.LogSource, LogLevel.Error, error);
            foreach (var task in tasks)
            {
                Msg.CallOnSubmitFailed(task, error);
            }

            return null;
        }

        return client;
    }

    /// <summary>
    /// Sends one task: builds the body, sets the sender, sets the one recipient, submits, then
    /// reports progress 100 and success. Each failed step reports to the task and returns false
    /// with the reason.
    /// </summary>
    private bool sendTask(SmtpClient client, OzMessageDeliveryTask task, out string error)
    {
        // `using` disposes the MailMessage, and with it its attachments, on every return path.
        using var mail = CreateEmailBody(task, out var err);
        if (mail == null)
        {
            Msg.CallOnSubmitFailed(task, "Could not create email message.\n " + err);
            error = "Could not create email message.\n " + err;
            return false;
        }

        // The subject, cut to 160 characters, is the short text passed to the success and failure
        // callbacks.
        var msg = CyneTraStrings.Substring(mail.Subject, 160);

        // add from
        var from = CreateSenderAddress(task.Message, out err);
        if (from == null)
        {
            error = "Could not create sender address for email message." +
                    (string.IsNullOrEmpty(err) ? "" : "\n" + err);
            Msg.CallOnSubmitFailed(task, error, msg);
            return false;
        }

        mail.From = from;

        // add to
        var to = CreateRecipientAddress(task.Message, out err);
        if (to == null)
        {
            error = "Could not create recipient address for email message." +
                    (string.IsNullOrEmpty(err) ? "" : "\n" + err);
            Msg.CallOnSubmitFailed(task, error, msg);
            return false;
        }

        // Clearing the list first means the mail always goes to exactly one address.
        mail.To.Clear();
        mail.To.Add(to);

        OzLogger.Log(M.LogSource, LogLevel.Debug,
            "Sending e-mail... " + "'" + mail.To + "', " + CyneTraStrings.GetFrontWithDots(mail.Subject, 40));

        if (!SmtpSubmitMessage(client, mail, out err))
        {
            error = "Could not send message." + (string.IsNullOrEmpty(err) ? "" : "\n" + err);
            OzLogger.Log(M.LogSource, LogLevel.Debug,
                error + mail.To + "', " + CyneTraStrings.GetFrontWithDots(mail.Subject, 40));
            Msg.CallOnSubmitFailed(task, error, msg);
            return false;
        }

        OzLogger.Log(M.LogSource, LogLevel.Debug,
            "Message successfully sent. " + "'" + mail.To + "', " + CyneTraStrings.GetFrontWithDots(mail.Subject, 40));
        Msg.CallOnSubmitProgress(task, 100);
        Msg.CallOnSubmitSuccess(task, msg);

        error = "";
        return true;
    }

    protected override void CreatePowers()
    {
        base.CreatePowers();
        CreatePower(typeof(OzPowerFolderListNice));
        CreatePower(typeof(OzPowerEventLog));
        CreatePower(typeof(OzPowerUninstall));
    }

    /// <summary>
    /// On failure, the inner exception's message replaces the outer one when there is an inner
    /// exception.
    /// </summary>
    public static bool SmtpSubmitMessage(SmtpClient client, MailMessage message, out string error)
    {
        try
        {
            client.Send(message);
            error = "";
            return true;
        }
        catch (Exception ex)
        {
            error = ex.Message;
            if (ex.InnerException != null)
                error = ex.InnerException.Message;
            return false;
        }
    }

    /// <summary>
    /// Makes a network-delivery client that never uses default Windows credentials. A username and
    /// password are attached only for WithPassword authentication. The Ssl security setting turns
    /// on EnableSsl, and None leaves it off. Port 587 with STARTTLS therefore needs Ssl selected as
    /// well.
    /// </summary>
    public static SmtpClient SmtpCreateClient(OzConf_EmailClient_SMTPServerDetails conf)
    {
        var smtp = new SmtpClient
        {
            Host = conf.Host,
            Port = conf.Port,
            DeliveryMethod = SmtpDeliveryMethod.Network,
            UseDefaultCredentials = false
        };
        if (conf.Authentication == OzConf_EmailClient_SMTPServerDetails.AuthenticationType.WithPassword)
            smtp.Credentials = new NetworkCredential(conf.Username, conf.Password);
        if (conf.Security == OzConf_EmailClient_SMTPServerDetails.SecurityType.None)
            smtp.EnableSsl = false;
        else
            smtp.EnableSsl = true;

        return smtp;
    }

    /// <summary>
    /// The parameterless constructor falls back to the default Test config.
    /// </summary>
    public OzC_EmailClient()
    {
        CreateDefaultConfig();
    }

    /// <summary>
    /// Uses the given config as is, with no null or type check here.
    /// </summary>
    public OzC_EmailClient(OzConf_C_EmailClient_SMTP config)
    {
        Config = config;
    }
}
