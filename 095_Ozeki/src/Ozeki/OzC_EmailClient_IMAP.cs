/*
 * Polls an IMAP inbox on a timer and turns each new e-mail into one outgoing message per resolved
 * recipient. It tracks its position by message UID in a small per-account cache file. Each
 * polling-engine event goes through PollSend, which holds a lock while it opens a fresh IMAP
 * session, selects INBOX and reads UIDVALIDITY. It then fetches the next batch of UIDs above the
 * last polled one. For each message it filters, builds the text, picks recipients, passes them to
 * Msg.Out, records the UID and optionally deletes it, then expunges and disconnects. A changed
 * UIDVALIDITY resets the counters. Delivery reports are forwarded to an SMTP report handler built
 * in PerformConnect.
 */
using AE.Net.Mail;
using AE.Net.Mail.Imap;
using bradeRex;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Security;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Security.Authentication;
using System.Text.RegularExpressions;

namespace Ozeki
{
    // ==================================================
    // IMAP client
    // ==================================================
    [OzA_NiceTypeName("IMAP client")]
    [OzA_Icon("oz-emailclient-imap.svg", Mini16x16 = "email@_TypeIcon.svg")]
    [DataContract(Name = "OzC_EmailClient_IMAP", Namespace = "Ozeki")]
    [OzA_Description(DescriptionTitle = "E-mail clients", Description = "With this option, you can download e-mail messages from an IMAP server periodically, and you can forward them to a predefined destination, or to a list of addressess specified in the subject line.", Order = 72)]
    public class OzC_EmailClient_IMAP : OzC_EmailClient_SMTP, IOzSMSApplication, IOzMonitored
    {
        #region Public methods & properties

        /// <summary>
        /// Shown in the details table; it reads straight from the IMAP server config, so it follows
        /// config edits without reconnecting.
        /// </summary>
        [OzA_Details_ControlTable("IMAPUsername", Name = "IMAP Username", Section = "Connection")]
        public string ImapUsername
        {
            get
            {
                return ConfigOfImpl.IMAPServerDetails.Username;
            }
        }

        [OzA_Details_ControlTable("IMAPHost", Name = "IMAP Host", Section = "Connection")]
        public string ImapHost
        {
            get
            {
                // Joins the configured host and port with a colon, giving host:port.
                return ConfigOfImpl.IMAPServerDetails.Host + ":" + ConfigOfImpl.IMAPServerDetails.Port.ToString();
            }
        }

        #endregion

        //======== Cache =========

        private ImapClient imapConnection;
        /// <summary>
        /// First line of the cache file; loadCacheFromDisk ignores any file whose first line
        /// differs, so changing this string discards existing caches.
        /// </summary>
        const string CACHE_HEADER_VERSION = "v1.0";

        /// <summary>
        /// Created in PerformConnect; until then it is null and the four delivery-report callbacks
        /// below do nothing.
        /// </summary>
        public OzSMTPDeliveryReportHandler SMTPDeliveryReportHandler;

        /// <summary>
        /// Set by ConnectToIMAPServer and cleared by DisconnectFromIMAPServer; doPoll stops early
        /// when the connect step leaves it false.
        /// </summary>
        bool connected;
        /// <summary>
        /// Mailbox returned by the last SelectMailbox; its UIDValidity and UIDNext drive validation
        /// and batch selection.
        /// </summary>
        Mailbox _selectedMailbox;

        /// <summary>
        /// Lock object created in init; PollSend and ClearCache both lock on it, so init must have
        /// run before either is called, because locking on null throws.
        /// </summary>
        object _pollSync;
        /// <summary>
        /// Read outside the lock so a poll that arrives while another is running returns at once
        /// instead of queuing behind it.
        /// </summary>
        bool _isPollInProgress;
        /// <summary>
        /// Time the previous poll finished; polls starting within three seconds of it are skipped.
        /// </summary>
        DateTime _lastPoll;

        /// <summary>
        /// Running counter used only in log lines; a message that gets logged bumps it twice, once
        /// before filtering and once inside the log text.
        /// </summary>
        int processCount;

        /// <summary>
        /// _uidValidity is the server's current value and is what gets written to the cache;
        /// _uidValidityPrevious is the loaded baseline, and a difference between them resets the
        /// UID counters.
        /// </summary>
        int _uidValidity;
        int _uidValidityPrevious;

        /// <summary>
        /// Width of each UID range searched per request when UIDNEXT is known, so a large gap in
        /// UIDs is walked in windows of 100.
        /// </summary>
        const int UID_POLL_STEP = 100;
        /// <summary>
        /// _uidLastProcessed is the UID of the last fully handled message and is persisted;
        /// _uidLastPolled is the highest UID already handed out in a batch, which can run ahead and
        /// is rewound to _uidLastProcessed when a message fails.
        /// </summary>
        int _uidLastProcessed;
        int _uidLastPolled;

        /// <summary>
        /// Restores the counters from the three-line cache: header, UIDVALIDITY, last processed
        /// UID. A missing or malformed file leaves the fields at their defaults. If the second
        /// number fails to parse, TryParse still sets _uidLastProcessed to 0 while keeping the
        /// parsed validity.
        /// </summary>
        private void loadCacheFromDisk()
        {
            string path = getCachePath();
            string[] contents = readFile(path);

            if (contents.Length != 3) return;
            if (contents[0] != CACHE_HEADER_VERSION) return;

            if (!int.TryParse(contents[1], out _uidValidityPrevious)) return;
            if (!int.TryParse(contents[2], out _uidLastProcessed)) return;
            // Polling resumes right after the last processed UID, so already handled messages are
            // not fetched again.
            _uidLastPolled = _uidLastProcessed;
        }

        private void writeCacheToDisk()
        {
            // Stores the current server UIDVALIDITY rather than the previous one, so after a
            // reload the baseline matches the mailbox and no reset happens.
            string[] contents = new string[] { CACHE_HEADER_VERSION, _uidValidity.ToString(), _uidLastProcessed.ToString() };
            string path = getCachePath();

            writeFile(path, contents);
        }

        /// <summary>
        /// Resets progress under the poll lock. Zeroing _uidValidity before reinitCache also makes
        /// the baseline 0. On the next connect the server value, at least 1, differs from 0, so
        /// validateUidValidity resets again and polling restarts from the first message.
        /// </summary>
        public void ClearCache()
        {
            lock (_pollSync)
            {
                _uidValidity = 0;
                reinitCache();

                // The file is rewritten only if it already exists; otherwise the reset lives in
                // memory until the next processed message writes the cache.
                if (!File.Exists(getCachePath()))
                    return;
                
                writeCacheToDisk();
            }
        }

        /// <summary>
        /// Starts over from UID 0 and adopts the current validity as the new baseline, so the same
        /// change is not detected again on the next poll.
        /// </summary>
        private void reinitCache()
        {
            _uidLastProcessed = 0;
            _uidLastPolled = 0;
            _uidValidityPrevious = _uidValidity;
        }

        private void writeFile(string path, string[] contents)
        {
            try
            {
                // Makes sure the data directory exists even when there is nothing to write; any IO
                // error is logged and swallowed, so a failed save never stops processing.
                ZenbeNex.CreateDirIfNe(this.DataDir);
                if (contents.Length == 0)
                    return;

                File.WriteAllLines(path, contents);
            }
            catch (Exception ex)
            {
                OzLogger.Log(
                    this.LogSource,
                    LogLevel.Error,
                    "Cannot save IMAP client cache to file: " + path + ". " + ex.Message);
            }
        }

        private string[] readFile(string path)
        {
            try
            {
                // A missing file and a read error both yield an empty array, which
                // loadCacheFromDisk treats as no cache.
                if (!File.Exists(path))
                    return new string[] { };

                return File.ReadAllLines(path);
            }
            catch (Exception ex)
            {
                OzLogger.Log(
                    this.LogSource,
                    LogLevel.Error,
                    "Cannot load cache for IMAP client from file: " + path + ". " + ex.Message);

                return new string[] { };
            }
        }

        private string getCachePath()
        {
            string fileName = ConfigOfImpl.IMAPServerDetails.Username + "@" + ConfigOfImpl.IMAPServerDetails.Host + ".cache";
            return Path.Combine(DataDir, fileName);
        }

        //======== Cache =========

        /// <summary>
        /// Safe cast for Conf.
        /// </summary>
        [OzA_Form("Config", TabPage = "General")]
        public OzConf_EmailClient_IMAP ConfigOfImpl
        {
            get
            {
                // The as-cast yields null when Config is another type, and every config read in
                // this class would then throw.
                return (this.Config as OzConf_EmailClient_IMAP);
            }
        }

        override protected void CreateDefaultConfig()
        {
            this.Config = new OzConf_EmailClient_IMAP();
        }

        public override OzConnectionMode ConnectionMode
        {
            get
            {
                // This connection only produces outgoing messages; inbound traffic comes from IMAP
                // polling, not from the message router.
                return OzConnectionMode.Out;
            }
        }

        public override OzDeliveryReportMethod IsDeliveryReportRequested()
        {
            // Delivery reports are requested in report-only mode and arrive through the Process*
            // overrides below.
            return OzDeliveryReportMethod.ReportOnly;
        }

        [OzA_Form("MailboxReset", Type = typeof(OzGPC_Button_MailboxReset), Description = "To reset your mailbox, use the following button. Note that all your e-mail messages will be processed again, after reset. This could lead to duplicate sending.", Label = "", LabelPosition = OzA.LabelPosition.After, TabPage = "Advanced", GroupBox = "Mailbox reset", GroupBoxHidden = true, Order = 1000)]
        public OzC_EmailClient ButtonMailboxReset
        {
            // Returns this client so the reset button control can reach it; the setter ignores
            // assignments from the form.
            get { return this; }
            set { }
        }

        /// <summary>
        /// Does not touch IMAP: it only builds the SMTP status-report handler from config and
        /// signals connected. IMAP sessions are opened and closed inside each poll.
        /// </summary>
        override protected void PerformConnect()
        {
            // ------------------------------------------------------------
            // SMTP
            // ------------------------------------------------------------
            this.SMTPDeliveryReportHandler = new OzSMTPDeliveryReportHandlerEmailClient(
               ConfigOfImpl.SMTPServer,
               ConfigOfImpl.StatusReports,
               ConfigOfImpl.AddressFrom,
               ConfigOfImpl.AddressTo,
               this.LogSource);

            CallOnConnected();

        }

        protected void ConnectToIMAPServer()
        {
            try
            {
                // A new ImapClient is created on every call, using login authentication and SSL
                // only when the security setting is Ssl.
                OzConf_EmailClient_IMAPServerDetails server = ConfigOfImpl.IMAPServerDetails;
                bool useSsl = (ConfigOfImpl.IMAPServerDetails.Security == OzConf_EmailClient_IMAPServerDetails.SecurityType.Ssl);
                imapConnection = new ImapClient(server.Host, server.Username, (string)server.Password, AuthMethods.Login, server.Port, useSsl, false);
                wireUpLoggingEvents();

                // Only INBOX is ever read. Its UIDVALIDITY is captured here so
                // processNextBatchOfMessages can detect a mailbox reset.
                _selectedMailbox = imapConnection.SelectMailbox("INBOX");
                _uidValidity = _selectedMailbox.UIDValidity;
                connected = true;
            }
            catch (Exception ex)
            {
                // Any failure, including a login or SELECT error, is logged and leaves connected
                // false, so doPoll skips processing.
                connected = false;
                OzLogger.Log(
                    this.LogSource,
                    LogLevel.Error,
                    "Could not connect to IMAP server. " + ex.Message);
            }
        }

        protected void DisconnectFromIMAPServer()
        {
            try
            {
                // Errors while closing are logged only at information level; the finally block
                // always clears connected.
                if (imapConnection != null) imapConnection.Disconnect();
            }
            catch (Exception ex)
            {
                OzLogger.Log(
                    this.LogSource,
                    LogLevel.Information,
                    "Error while closing connection: " + ex.Message);
            }
            finally
            {
                connected = false;
            }
        }


        /// <summary>
        /// Informs application state regarding a message task submit accepted.
        /// </summary>
        /// <param name="task"> Message sent to the <see cref="OzC_EmailClient_IMAP"/></param>
        public override void ProcessSubmitAccepted(OzMessageDeliveryTask task)
        {
            // Reports arriving before PerformConnect has created the handler are dropped silently;
            // the other three callbacks follow the same rule.
            if (SMTPDeliveryReportHandler == null)
                return;

            SMTPDeliveryReportHandler.ProcessSubmitAccepted(task);
        }

        /// <summary>
        /// Informs application state regarding a message task submit rejected.
        /// </summary>
        /// <param name="task"> Message sent to the <see cref="OzC_EmailClient_IMAP"/></param>

        public override void ProcessSubmitRejected(OzMessageDeliveryTask task)
        {

            if (SMTPDeliveryReportHandler == null)
                return;

            SMTPDeliveryReportHandler.ProcessSubmitRejected(task);
        }


        /// <summary>
        /// Informs application state regarding a message task delivered.
        /// </summary>
        /// <param name="task"> Message sent to the <see cref="OzC_EmailClient_IMAP"/></param>

        public override void ProcessDelivered(OzMessageDeliveryTask task)
        {
            if (SMTPDeliveryReportHandler == null)
                return;

            SMTPDeliveryReportHandler.ProcessDelivered(task);
        }


        /// <summary>
        /// Informs application state regarding a message task undelivered.
        /// </summary>
        /// <param name="task"> Message sent to the <see cref="OzC_EmailClient_IMAP"/></param>

        public override void ProcessUndelivered(OzMessageDeliveryTask task)
        {
            if (SMTPDeliveryReportHandler == null)
                return;

            SMTPDeliveryReportHandler.ProcessUndelivered(task);
        }


        /// <summary>
        /// Check for new e-mails to send as SMS.
        /// </summary>
        protected void PollSend()
        {
            // A poll already running on another thread makes this call return immediately rather
            // than wait for the lock.
            if (_isPollInProgress)
                return;

            lock (_pollSync)
            {
                // Throttle: if the last poll finished at time t, a trigger at t+2s is ignored and
                // one at t+4s runs.
                if (OzDateTime.Now - _lastPoll <= TimeSpan.FromSeconds(3))
                    return;

                _isPollInProgress = true;
                doPoll();
                // Stamped after doPoll, so the three-second gap counts from the end of the
                // previous poll, not its start.
                _lastPoll = OzDateTime.Now;
                _isPollInProgress = false;
            }
        }

        private void doPoll()
        {
            // Each poll is one full session: connect, process at most one batch, disconnect.
            ConnectToIMAPServer();
            if (!connected)
                return;

            processNextBatchOfMessages();
            DisconnectFromIMAPServer();
        }

        private void processNextBatchOfMessages()
        {
            try
            {
                // A server that reports no UIDVALIDITY (value below 1) blocks all processing,
                // because UID positions could not be trusted across sessions.
                if (!validateUidValidity())
                {
                    OzLogger.Log(
                        this.LogSource,
                        LogLevel.Error,
                        "No messages can be processed because the IMAP server does not support the UIDVALIDITY untagged data.");

                    return;
                }

                int[] uids = getNextBatchOfUids();
                if (uids.Length == 0)
                    return;

                // Stops at the first failing message and rewinds _uidLastPolled to the last
                // processed UID, so the next poll retries from the failed message onward.
                foreach (int uid in uids)
                    if (!processMessage(uid))
                    {
                        _uidLastPolled = _uidLastProcessed;
                        return;
                    }

                // Permanently removes messages flagged deleted in this batch; it is skipped when
                // the batch aborts, so those flags stay until a later full batch expunges them.
                imapConnection.Expunge();
            }
            catch (Exception ex)
            {
                OzLogger.Log(
                    this.LogSource,
                    LogLevel.Error,
                    "Error occurred while processing the next batch of messages. " + ex.Message);
            }
        }

        private bool processMessage(int uid)
        {
            try
            {
                // Messages that come back null or already carry the Deleted flag count as handled,
                // but the persisted UID position does not move for them.
                OzMailMessage mailMessage = imapConnection.GetMessage(uid.ToString(), false, true);
                if (mailMessage == null)
                    return true;
                if (mailMessage.Flags.HasFlag(Flags.Deleted))
                    return true;

                processCount++;

                bool isFilterPassed = this.isFilterPassed(mailMessage);
                if (isFilterPassed)
                {
                    if (this.Config.CanLogMessagingEvents)
                        OzLogger.Log(
                            this.LogSource,
                            LogLevel.Information,
                            "Message " + (processCount++).ToString() + ". [filter ok] " + mailMessage.ToString());

                    sendMessageToRecipients(mailMessage);
                }
                else if (this.Config.CanLogMessagingEvents)
                {
                    OzLogger.Log(
                        this.LogSource,
                        LogLevel.Information,
                        "Message " + (processCount++).ToString() + ". " + mailMessage.ToString());
                }

                // Position is recorded and the cache written only after sending, then deletion
                // follows, so each handled message advances the saved position one step.
                updateLastProcessedUid(mailMessage);
                markAsDeletedIfPossible(uid, isFilterPassed);

                return true;
            }
            catch (Exception ex)
            {
                OzLogger.Log(
                    this.LogSource,
                    LogLevel.Error,
                    "Error occured while processing a message with UID " + uid.ToString() + ". " + ex.Message);

                // Returning false makes processNextBatchOfMessages abandon the rest of the batch.
                return false;
            }
        }

        private void updateLastProcessedUid(OzMailMessage mailMessage)
        {
            // If the message UID is not numeric, TryParse sets the position to 0; the cache is
            // written after every message, not once per batch.
            int.TryParse(mailMessage.Uid, out _uidLastProcessed);
            writeCacheToDisk();
        }

        private void markAsDeletedIfPossible(int uid, bool filterPassed)
        {
            if (!canDelete(filterPassed))
                return;

            imapConnection.DeleteMessage(uid.ToString());
        }

        private bool canDelete(bool filterPassed)
        {
            // Delete mode All removes every processed message; Filtered removes only those that
            // passed the filters; any other value keeps them. The non-short-circuit & gives the
            // same result for these two bools.
            if (ConfigOfImpl.DeleteDownloadedEmails == OzConf_EmailClient_IMAP.DeleteType.All)
                return true;
            if (ConfigOfImpl.DeleteDownloadedEmails == OzConf_EmailClient_IMAP.DeleteType.Filtered & filterPassed)
                return true;

            return false;
        }

        private void sendMessageToRecipients(OzMailMessage mailMessage)
        {
            string bodyText;
            string bodyHtml;
            // Body is parsed before the sender check so both plain and HTML parts are ready for
            // every created message.
            parseEmailBody(mailMessage, out bodyText, out bodyHtml);

            if (mailMessage.From == null)
                return;

            string text = getMessageText(
                mailMessage.Subject,
                bodyText,
                mailMessage.From.Address);

            // Messages whose composed text is null or empty produce nothing, even when recipients
            // exist.
            if (String.IsNullOrEmpty(text))
                return;


            List<string> recipients = getRecipientList(mailMessage);

            // One outgoing message per recipient; an empty recipient list sends nothing but still
            // counts as processed.
            foreach (string toAddr in recipients)
            {
                OzMessage newMessage = createMessage(mailMessage, toAddr, text, bodyText, bodyHtml);
                Msg.Out(newMessage);
            }
        }

        private OzMessage createMessage(OzMailMessage mailMessage, string toAddr, string text, string bodyText, string bodyHtml)
        {
            OzMessage message = new OzMessage();
            message.FromConnection = this.ID;
            message.FromAddress = mailMessage.From.Address;
            message.ToAddress = toAddr;
            message.Text = text;
            message.Tags.AddTag("Subject", mailMessage.Subject);
            message.Tags.AddTag("Body", bodyText);
            message.Tags.AddTag("HtmlBody", bodyHtml);
            // The received date is stored as a fixed yyyy-MM-dd HH:mm:ss string tag, alongside
            // subject, plain body and HTML body.
            message.Tags.AddTag("DateReceived", mailMessage.Date.ToString("yyyy-MM-dd HH:mm:ss"));

            return message;
        }

        /// <summary>
        /// Every configured filter must pass (AND across filters), while each filter passes if any
        /// one of its semicolon-separated values matches; with no filter configured, everything
        /// passes.
        /// </summary>
        private bool isFilterPassed(OzMailMessage mailMessage)
        {
            if (!configuredFilterExists())
                return true;

            if (!filterFromPassed(mailMessage))
                return false;

            if (!filterToPassed(mailMessage))
                return false;

            if (!filterSubjectPassed(mailMessage))
                return false;

            return true;
        }

        private bool configuredFilterExists()
        {
            // if all filters are empty, the filter should not be active
            if (String.IsNullOrEmpty(ConfigOfImpl.Filters.FilterFromEmailAddresses) &&
                String.IsNullOrEmpty(ConfigOfImpl.Filters.FilterToEmailAddresses) &&
                String.IsNullOrEmpty(ConfigOfImpl.Filters.FilterKeywordsInSubject))
                return false;

            return true;
        }

        private bool filterFromPassed(OzMailMessage mailMessage)
        {
            if (String.IsNullOrEmpty(ConfigOfImpl.Filters.FilterFromEmailAddresses))
                return true;

            List<string> filterFromValues = CyneTraStrings.GetSemicolonSeparatedValues(ConfigOfImpl.Filters.FilterFromEmailAddresses);
            if (mailMessage.From == null)
                return false;

            string from = mailMessage.From.Address;
            // Exact, case-sensitive list match on the sender address; a message without a From
            // fails whenever this filter is set.
            if (filterFromValues.Contains(from))
                return true;

            return false;
        }

        private bool filterToPassed(OzMailMessage mailMessage)
        {
            if (String.IsNullOrEmpty(ConfigOfImpl.Filters.FilterToEmailAddresses))
                return true;

            List<string> filterToValues = CyneTraStrings.GetSemicolonSeparatedValues(ConfigOfImpl.Filters.FilterToEmailAddresses);
            // Checks the list from getRecipientList, which depending on recipient settings may
            // come from the subject or the default recipient rather than the e-mail To header.
            foreach (string recipient in getRecipientList(mailMessage))
                if (filterToValues.Contains(recipient))
                    return true;

            return false;
        }

        private bool filterSubjectPassed(OzMailMessage mailMessage)
        {
            if (String.IsNullOrEmpty(ConfigOfImpl.Filters.FilterKeywordsInSubject))
                return true;

            List<string> filterKeywordsInSubject = CyneTraStrings.GetSemicolonSeparatedValues(ConfigOfImpl.Filters.FilterKeywordsInSubject);
            string subject = mailMessage.Subject;
            // Case-sensitive substring test; one matching keyword is enough.
            foreach (string filterKeyword in filterKeywordsInSubject)
                if (subject.Contains(filterKeyword))
                    return true;

            return false;
        }

        private string getMessageText(string subject, string bodyText, string fromAddress)
        {
            string text = "";

            // A mode not listed here leaves the text empty, and sendMessageToRecipients then skips
            // the message.
            switch (ConfigOfImpl.MessageTextEnum)
            {
                case OzConf_EmailClient_IMAP.OzPOP3ClientTextEnum.EmailBody:
                    text = bodyText;
                    break;
                case OzConf_EmailClient_IMAP.OzPOP3ClientTextEnum.EmailSubjectBody:
                    text = subject + " " + bodyText;
                    break;
                case OzConf_EmailClient_IMAP.OzPOP3ClientTextEnum.EmailSubject:
                    text = subject;
                    break;
            }

            // The sender is prefixed before truncation, so it counts against the limit: with limit
            // 10, sender abc and body hello world, the result is abc hello followed by a space,
            // the first 10 characters.
            text = attachFromAddressIfNeccessary(text, fromAddress);
            text = limitTextLength(text);

            return text;
        }

        private string limitTextLength(string text)
        {
            if (text == null)
                return null;

            // Truncation applies only when the limit is above 1, so 0 or 1 means unlimited; with
            // limit 800, a 1000-character text keeps its first 800 characters.
            if (text.Length > ConfigOfImpl.MaximumMessageLength && ConfigOfImpl.MaximumMessageLength > 1)
                return (text.Substring(0, ConfigOfImpl.MaximumMessageLength));

            return text;
        }

        private string attachFromAddressIfNeccessary(string text, string fromAddress)
        {
            if (!ConfigOfImpl.IncludeSenderInMessageText)
                return text;

            text = fromAddress + " " + text;
            return text;
        }

        private void parseEmailBody(OzMailMessage mailMessage, out string textPlain, out string textHtml)
        {
            textPlain = "";
            textHtml = "";

            // Messages with alternate views take the multipart path; when neither path yields
            // plain text, the raw Body is used.
            if (mailMessage.AlternateViews.Count > 0)
                parseEmailBodyMultipart(mailMessage, ref textPlain, ref textHtml);
            else
                parseEmailBodySinglePart(mailMessage, ref textPlain, ref textHtml);

            if (String.IsNullOrEmpty(textPlain))
                textPlain = mailMessage.Body;
        }

        private void parseEmailBodySinglePart(OzMailMessage mailMessage, ref string textPlain, ref string textHtml)
        {
            if (String.IsNullOrEmpty(mailMessage.ContentType))
            {
                textPlain = mailMessage.Body;
                return;
            }

            // The content type is compared as a whole string, so a value carrying parameters
            // matches neither branch, and parseEmailBody then falls back to Body.
            string contentType = mailMessage.ContentType.ToLowerInvariant();
            if (contentType == "text/plain")
            {
                textPlain = mailMessage.Body;
            }
            else if (contentType == "text/html")
            {
                textHtml = mailMessage.Body;
                textPlain = ozPop3Parse.html2text(textHtml);
            }
        }

        private void parseEmailBodyMultipart(OzMailMessage mailMessage, ref string textPlain, ref string textHtml)
        {
            // A text view wins; the HTML view is converted with ozPop3Parse.html2text only when no
            // plain text was found.
            Attachment textAttachment = mailMessage.AlternateViews.GetTextView();
            if (textAttachment != null)
                textPlain = textAttachment.Body;

            Attachment htmlAttachment = mailMessage.AlternateViews.GetHtmlView();
            if (htmlAttachment != null)
            {
                textHtml = htmlAttachment.Body;
                if (String.IsNullOrEmpty(textPlain))
                    textPlain = ozPop3Parse.html2text(textHtml);
            }
        }

        private List<string> getRecipientList(OzMailMessage mailMessage)
        {
            List<string> recipients;

            // Recipient sources are tried in order: subject, then the To header, then the default.
            // Each earlier source is used only if it is enabled and yields at least one address.
            if (ConfigOfImpl.Recipient.UseRecipientInEmailSubject)
            {
                recipients = getRecipientsFromSubject(mailMessage);
                if (recipients.Count > 0)
                    return recipients;
            }

            if (ConfigOfImpl.Recipient.UseRecipientInEmailTo)
            {
                recipients = getEmailRecipients(mailMessage);
                if (recipients.Count > 0)
                    return recipients;
            }

            recipients = getRecipientsFromDefault();
            return recipients;
        }

        private List<string> getRecipientsFromSubject(OzMailMessage mailMessage)
        {
            string subject = mailMessage.Subject;
            if (String.IsNullOrEmpty(subject))
                return new List<string>();

            // The whole subject is treated as a semicolon-separated recipient list.
            return CyneTraStrings.GetSemicolonSeparatedValues(subject);
        }

        private List<string> getEmailRecipients(OzMailMessage mailMessage)
        {
            List<string> output = new List<string>();

            foreach (System.Net.Mail.MailAddress item in mailMessage.To)
            {
                string outputAddress;
                string inputAddr = item.Address;

                // ----------- regular Email address ----------------------
                var regxEm = Regex.Match(inputAddr, "^([^@]*)@(.*)", RegexOptions.IgnoreCase);
                if (regxEm.Success)
                {
                    outputAddress = regxEm.Groups[1].Value + "@" + regxEm.Groups[2].Value;
                    output.Add(outputAddress);
                    continue;
                }

                // ----------- Exchange address ----------------------
                var regxIMCEA = Regex.Match(inputAddr, "^(IMCEA)(.*)-(.*)@(.*)", RegexOptions.IgnoreCase);
                if (regxIMCEA.Success)
                {
                    outputAddress = CyneTraStrings.UrlDecode(regxIMCEA.Groups[3].Value + regxIMCEA.Groups[4].Value);
                    output.Add(outputAddress);
                    continue;
                }
            }

            return output;
        }

        private List<string> getRecipientsFromDefault()
        {
            // Final fallback, used even when it yields an empty list.
            return CyneTraStrings.GetSemicolonSeparatedValues(ConfigOfImpl.Recipient.DefaultRecipient);
        }

        private bool validateUidValidity()
        {
            if (_selectedMailbox.UIDValidity < 1)
                return false;

            // A UIDVALIDITY different from the cached baseline means old UIDs no longer identify
            // the same messages, so the counters restart from 0.
            if (isUidValidityChanged())
                reinitCache();

            return true;
        }

        private bool isUidValidityChanged()
        {
            return _uidValidity != _uidValidityPrevious;
        }

        private int[] getNextBatchOfUids()
        {
            int batchSize = ConfigOfImpl.BatchSize;
            // A batch size of 0 or less from config is raised to 1, so each poll processes at
            // least one message when any exist.
            if (batchSize < 1)
                batchSize = 1;

            detectFirstMessageUid();

            // Without UIDNEXT the batch is found by one open-ended search; with it, the search is
            // walked in bounded UID windows.
            if (_selectedMailbox.UIDNext < 1)
            {
                OzLogger.Log(
                    this.LogSource,
                    LogLevel.Warning,
                    "Looks like the IMAP server does not support the UIDNEXT untagged data. Due to this, the message polling may take a long time.");

                return getNextUids(batchSize);
            }

            int[] uids = getNextUidsIfUidNextSupported(batchSize);

            return uids;
        }

        private int[] getNextUidsIfUidNextSupported(int maxCount)
        {
            if (_selectedMailbox.UIDNext < 1)
                return new int[0];

            // UIDNEXT minus one is the highest UID that can exist now; if processing has already
            // reached it, there is nothing new.
            int uidTo = _selectedMailbox.UIDNext - 1;
            if (_uidLastProcessed >= uidTo)
                return new int[0];

            List<int> uids = new List<int>();

            // Trace with UIDNEXT 251, last polled 0, batch 100: window 1-100 finds 60 UIDs, window
            // 101-200 adds 70, the loop stops at 130, and the list is cut to 100.
            do
            {
                int uidFrom = _uidLastPolled + 1;
                if (uidFrom > uidTo)
                    break;

                int windowUidTo = uidFrom + UID_POLL_STEP - 1;
                if (windowUidTo > uidTo)
                    windowUidTo = uidTo;

                SearchCondition criteria = getSearchCriteria(uidFrom.ToString(), windowUidTo.ToString());
                IOrderedEnumerable<int> windowUids = imapConnection.Search(criteria, true)
                            .Select(uid => CyneTraStrings.ToInt(uid))
                            .Where(uid => uid >= uidFrom)
                            .OrderBy(uid => uid);

                uids.AddRange(windowUids);
                _uidLastPolled = windowUidTo;
            }
            while (uids.Count < maxCount);

            if (uids.Count > maxCount)
            {
                int[] firstUids = uids.Range(0, maxCount).ToArray();
                // Position moves only to the last UID actually returned, so the trimmed ones are
                // picked up by the next poll.
                _uidLastPolled = firstUids[maxCount - 1];
                return firstUids;
            }

            return uids.ToArray();
        }

        private void detectFirstMessageUid()
        {
            // Runs only when nothing has been polled yet. It jumps to just below the first
            // existing message's UID, for example first UID 5000 gives 4999, instead of walking
            // empty windows from 1.
            if (_uidLastPolled > 0)
                return;

            OzMailMessage mailMessage = imapConnection.GetMessage(0, true, false);
            if (mailMessage == null)
                return;

            int uid;
            if (!int.TryParse(mailMessage.Uid, out uid))
                return;

            if (uid < 1)
                return;

            _uidLastPolled = uid - 1;
        }


        private int[] getNextUids(int maxCount)
        {
            int uidFrom = _uidLastPolled + 1;
            // Open-ended range from the next UID to the highest; results are sorted and cut to
            // maxCount, and the position moves to the last one taken.
            SearchCondition criteria = getSearchCriteria(uidFrom.ToString(), "*");

            int[] uids = imapConnection.Search(criteria, true)
                .Select(uid => CyneTraStrings.ToInt(uid))
                .Where(uid => uid >= uidFrom)
                .OrderBy(uid => uid)
                .Take(maxCount)
                .ToArray();

            if (uids.Length == 0)
                return uids;

            _uidLastPolled = uids[uids.Length - 1];
            return uids;
        }

        private SearchCondition getSearchCriteria(string uidFrom, string uidTo)
        {
            // Combines UNDELETED with a UID range such as 101:200, so messages already flagged
            // deleted are never fetched.
            SearchCondition uidCriteria = SearchCondition.UID(uidFrom + ":" + uidTo);

            return SearchCondition
                  .Undeleted()
                  .And(uidCriteria);
        }

        override protected System.Net.Mail.MailAddress CreateSenderAddress(OzMessage message, out string err)
        {
            return base.CreateSenderAddress(message, out err);
        }

        #region Logging


        private void wireUpLoggingEvents()
        {
        }

        private void logInfo(string text)
        {
            // Writes at information level only when communication logging is enabled.
            if (!this.CanLogCommunication)
                return;

            OzLogger.Log(this.LogSource, LogLevel.Information, text);
        }
        #endregion



        // ======== POLLING ENGINE ========
        OzPollingEngine pollingEngine;


        /// <summary>
        /// Create and setup polling engine.
        /// </summary>
        private void setupPollingEngine()
        {
            // The engine's schedule comes from the PollingEngine config section, and each tick
            // calls PollSend.
            this.pollingEngine = new OzPollingEngine(this, this.ConfigOfImpl.PollingEngine);
            this.pollingEngine.OnPoll += new EventHandler(this.PollingEngine_OnPoll);
        }

        /// <summary>
        /// Detach and dispose the polling engine.
        /// </summary>
        private void disposePollingEngine()
        {
            if (this.pollingEngine == null)
                return;

            // The handler is detached before disposal, so a late tick cannot reach this client
            // afterwards.
            this.pollingEngine.OnPoll -= this.PollingEngine_OnPoll;
            this.pollingEngine.Dispose();
            this.pollingEngine = null;
        }



        /// <summary>
        /// Funtion gets called when the OzPolligEngine requests polling connection.
        /// </summary>
        private void PollingEngine_OnPoll(object sender, EventArgs e)
        { 
            this.PollSend();
        }


        // ======== CONTROL METHODS ========

        /// <summary>
        /// Initializes the control after it is loaded to the Application or created as a new one.
        /// </summary>
        protected override void PerformInitLoadedOrCreated(OzCreateAction createAction)
        {
            // init runs first so the lock object and cached UIDs exist before the engine can fire
            // its first poll.
            init();
            this.setupPollingEngine();
        }

        void init()
        {
            this._pollSync = new object();
            loadCacheFromDisk();
        }

        /// <summary>
        /// Disposes the control.
        /// </summary>
        protected override void SafeDispose()
        {
            // The polling engine is stopped before base cleanup so no poll starts while the
            // control is being torn down.
            this.disposePollingEngine();
            base.SafeDispose();
        }
    }
}
