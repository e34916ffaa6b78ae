/*
 * Polls a POP3 mailbox and turns each new e-mail into an OzMessage passed to Msg.Out, while
 * delivery events for those messages go to an SMTP report handler. Each OnPoll tick of the polling
 * engine calls PollSend, which runs doPoll under a lock and a three-second throttle. doPoll opens
 * a fresh POP3 session, reads the UIDL list, queues the positions whose UID is not yet processed,
 * handles up to BatchSize of them and disconnects. Each handled UID is recorded in memory and in a
 * .uidl file under DataDir, so it is not fetched again across polls or restarts. Per message,
 * filters are checked, body and date are extracted, one message is sent per resolved recipient,
 * and DeleteDownloadedEmails decides whether it is then deleted on the server.
 */
namespace Ozeki
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net.Mail;
    using System.Runtime.Serialization;
    using System.Text;
    using System.Text.RegularExpressions;
    using DateParserUtils;
    using bradeRex;

    // Gui
    [OzA_NiceTypeName("POP3 client")]
    [OzA_Icon("oz-emailclient-pop3.svg", Mini16x16 = "email@_TypeIcon.svg")]
    [OzA_Description(Description = "With this option, you can download e-mail messages from a POP3 server periodically, and you can forward them to a predefined destination, or to a list of addressess specified in the subject line.", DescriptionTitle = "E-mail clients", Order = 72)]

    [DataContract(Name = "OzC_EmailClient_POP3", Namespace = "Ozeki")]
    public class OzC_EmailClient_POP3 : OzC_EmailClient_SMTP, IOzSMSApplication, IOzMonitored
    {
        [OzA_Details_ControlTable("POP3Username", Name = "POP3 Username", Section = "Connection")]
        public string Pop3Username => this.ConfigOfImpl.POP3Server.Username;

        /// <summary>
        /// Shown as host and port joined by a colon, e.g. host mail.example.com with port 110 gives
        /// "mail.example.com:110".
        /// </summary>
        [OzA_Details_ControlTable("POP3Host", Name = "POP3 Host", Section = "Connection")]
        public string Pop3Host => this.ConfigOfImpl.POP3Server.Host + ":" + this.ConfigOfImpl.POP3Server.Port;

        /// <summary>
        /// Null when Config is not an OzConf_EmailClient_POP3; the members below read settings
        /// through it without a null check, so they rely on CreateDefaultConfig or loading having
        /// supplied that type.
        /// </summary>
        [OzA_Form("Config", TabPage = "General")]
        public OzConf_EmailClient_POP3 ConfigOfImpl => Config as OzConf_EmailClient_POP3;

        protected override void CreateDefaultConfig()
        {
            Config = new OzConf_EmailClient_POP3();
        }

        public override OzConnectionMode ConnectionMode => OzConnectionMode.Client;

        public override OzDeliveryReportMethod IsDeliveryReportRequested()
        {
            return OzDeliveryReportMethod.None;
        }

        /// <summary>
        /// Replaced by a new client on every poll in ConnectToPop3Server; after NextEmail the body,
        /// date, filter and recipient readers all take the current message from it.
        /// </summary>
        private bradeRex.OzPop3Client pop3Connection;
        /// <summary>
        /// Created in PerformConnect; until then the four Process* report methods return without
        /// doing anything.
        /// </summary>
        public OzSMTPDeliveryReportHandler SMTPDeliveryReportHandler;
        /// <summary>
        /// Set only after Connect succeeds and cleared on a failed connect or any disconnect;
        /// doPoll stops early when it is false.
        /// </summary>
        private bool connected;
        /// <summary>
        /// Connecting opens no POP3 session: it reloads the processed UID list from disk, builds
        /// the report handler from the SMTP, status-report and address settings, and reports the
        /// connection as up. POP3 sessions are opened per poll instead.
        /// </summary>
        protected override void PerformConnect()
        {
            reloadProcessedData();
            SMTPDeliveryReportHandler = new OzSMTPDeliveryReportHandlerEmailClient(
                ConfigOfImpl.SMTPServer,
                ConfigOfImpl.StatusReports,
                ConfigOfImpl.AddressFrom,
                ConfigOfImpl.AddressTo,
                LogSource);
            CallOnConnected();
        }

        /// <summary>
        /// Only the in-memory UID list and queue are cleared; the .uidl file stays on disk, so the
        /// next PerformConnect reloads the same history.
        /// </summary>
        protected override void PerformDisconnect()
        {
            clearProcessedData();
            base.PerformDisconnect();
        }


        /// <summary>
        /// A new client per call gives every poll a fresh session; logging handlers are attached
        /// before Connect so the login exchange is logged too. Errors are logged rather than thrown
        /// and leave connected false, which makes doPoll return.
        /// </summary>
        protected void ConnectToPop3Server()
        {
            try
            {
                pop3Connection = new bradeRex.OzPop3Client(LogSource, ConfigOfImpl.POP3Server);
                wireUpLoggingEvents();
                pop3Connection.Connect();
                connected = true;
            }
            catch (Exception e)
            {
                connected = false;
                OzLogger.Log(LogSource, LogLevel.Error, "Could not connect to POP3 server. " + e.Message);
            }
        }

        /// <summary>
        /// Called at the end of every poll that connected; connected is reset in finally, so a
        /// failing Disconnect still marks the session as closed.
        /// </summary>
        protected void DisconnectFromPOP3Server()
        {
            try
            {
                logInfo("Closing POP3 Connection to " + ConfigOfImpl.POP3Server);
                pop3Connection?.Disconnect();
            }
            catch (Exception e)
            {
                OzLogger.Log(LogSource, LogLevel.Debug, "Error while closing connection: " + e.Message);
            }
            finally
            {
                connected = false;
            }
        }

        /// <summary>
        /// Writes the whole processed-UID list, creating the folder first. An empty list returns
        /// true without touching the file, so an existing file keeps its lines. A failure is logged
        /// and returns false, which makes the next recorded UID rewrite the full list.
        /// </summary>
        private bool writeFile(string path, string[] contents)
        {
            try
            {
                ZenbeNex.CreateDirIfNe(Path.GetDirectoryName(path));
                if (contents.Length == 0)
                {
                    return true;
                }

                File.WriteAllLines(path, contents);
                return true;
            }
            catch (Exception e)
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Cannot save POP3 client state to file: " + path + ". " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Adds a single UID line; used while the previous disk write succeeded, so the file grows
        /// by one line per handled message.
        /// </summary>
        private bool appendLineToFile(string path, string line)
        {
            try
            {
                ZenbeNex.CreateDirIfNe(Path.GetDirectoryName(path));
                File.AppendAllText(path, line + Environment.NewLine);
                return true;
            }
            catch (Exception e)
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Cannot save POP3 client state to file: " + path + ". " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// A missing file gives an empty array. A read error is logged and returns the lines read
        /// up to that point, so a partly readable file still restores part of the history.
        /// </summary>
        private string[] readFile(string path)
        {
            List<String> lines = new List<String>();
            try
            {
                if (!File.Exists(path))
                {
                    return new string[] { };
                }

                using StreamReader sr = File.OpenText(path);
                string s = null;
                while ((s = sr.ReadLine()) != null)
                {
                    lines.Add(s);
                }

                sr.Close();

                return lines.ToArray();
            }
            catch (Exception e)
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Cannot load POP3 udl list from " + path + " " + e.Message);
                return lines.ToArray();
            }
        }

        /// <summary>
        /// These four report methods forward to the handler only once PerformConnect has created
        /// it; events arriving earlier are dropped.
        /// </summary>
        public override void ProcessSubmitAccepted(OzMessageDeliveryTask task)
        {
            if (SMTPDeliveryReportHandler == null)
            {
                return;
            }

            SMTPDeliveryReportHandler.ProcessSubmitAccepted(task);
        }

        public override void ProcessSubmitRejected(OzMessageDeliveryTask task)
        {
            if (SMTPDeliveryReportHandler == null)
            {
                return;
            }

            SMTPDeliveryReportHandler.ProcessSubmitRejected(task);
        }

        public override void ProcessDelivered(OzMessageDeliveryTask task)
        {
            if (SMTPDeliveryReportHandler == null)
            {
                return;
            }

            SMTPDeliveryReportHandler.ProcessDelivered(task);
        }

        public override void ProcessUndelivered(OzMessageDeliveryTask task)
        {
            if (SMTPDeliveryReportHandler == null)
            {
                return;
            }

            SMTPDeliveryReportHandler.ProcessUndelivered(task);
        }

        /// <summary>
        /// UIDs already handled; each UIDL entry is checked against it with a linear Contains, and
        /// it is reloaded from the .uidl file on connect.
        /// </summary>
        private List<string> _uidsProcessed = new List<string>();

        /// <summary>
        /// The flag check outside the lock lets an overlapping tick return at once instead of
        /// waiting. Inside the lock a poll is skipped when the last one ended at most 3 seconds
        /// ago; _lastPoll starts at DateTime.MinValue, so the first poll always runs.
        /// </summary>
        protected void PollSend()
        {
            if (_isPollInProgress)
            {
                return;
            }

            lock (_pollSync)
            {
                if (OzDateTime.Now - _lastPoll <= TimeSpan.FromSeconds(3))
                {
                    return;
                }

                _isPollInProgress = true;
                doPoll();
                // _lastPoll is taken after doPoll returns, so the gap counts from the end of a
                // poll: one ending at second 5 blocks further polls until second 8 has passed.
                _lastPoll = OzDateTime.Now;
                _isPollInProgress = false;
            }
        }

        /// <summary>
        /// The queue is cleared first, so entries left over from a previous batch are rebuilt from
        /// the fresh UIDL reply instead of keeping positions from an old session.
        /// </summary>
        private void doPoll()
        {
            ConnectToPop3Server();
            if (!connected)
            {
                return;
            }

            _uidWithPosQueue.Clear();
            if (downloadAndProcessUidList())
            {
                if (_uidWithPosQueue.Count > 0)
                {
                    // counter-- > 0 caps the batch: with BatchSize 5 and 12 queued, 5 are handled
                    // and the other 7 are queued again by later polls; a BatchSize of 0 or less
                    // handles none.
                    var counter = ConfigOfImpl.BatchSize;
                    while (_uidWithPosQueue.Count > 0 && counter-- > 0)
                    {
                        downloadAndProcessNextEmail();
                    }
                }
            }

            // Reached whether or not the UIDL step succeeded, so every poll that connected also
            // closes its session.
            DisconnectFromPOP3Server();
        }

        /// <summary>
        /// Any exception from the UIDL request or its parsing is logged and becomes false, which
        /// skips the whole batch for this poll.
        /// </summary>
        private bool downloadAndProcessUidList()
        {
            try
            {
                logInfo("Downloading UID list from: " + ConfigOfImpl.POP3Server.Host + ":" + ConfigOfImpl.POP3Server.Port);
                string uidlResp = pop3Connection.UIDL;
                processUidlResponse(uidlResp);
                return true;
            }
            catch (Exception e)
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Error occured while processing UIDL response. " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// An empty reply or one starting with "-ERR" in any letter case yields false. Otherwise
        /// entries are separated by ';', e.g. "1 abc;2 def" gives "1 abc" and "2 def".
        /// </summary>
        private bool processUidlResponse(string uidlResp)
        {
            if (string.IsNullOrEmpty(uidlResp) || uidlResp.ToUpperInvariant().StartsWith("-ERR"))
            {
                return false;
            }

            var posWithUidArray = uidlResp.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var posWithUid in posWithUidArray)
            {
                queueIfUnprocessed(posWithUid);
            }

            return true;
        }

        /// <summary>
        /// Splits at the first space into position and UID: "3 a b" gives position 3 and UID "a b".
        /// Entries without a space, with an already processed UID, or whose position is not a whole
        /// number are skipped.
        /// </summary>
        private void queueIfUnprocessed(string posWithUid)
        {
            int posOfFirstSpace = posWithUid.IndexOf(' ');
            if (posOfFirstSpace == -1)
            {
                return;
            }

            var uid = posWithUid.Substring(posOfFirstSpace + 1, posWithUid.Length - posOfFirstSpace - 1);
            if (_uidsProcessed.Contains(uid))
            {
                return;
            }

            var hasPosition = long.TryParse(posWithUid.Substring(0, posOfFirstSpace), out long position);
            if (!hasPosition)
            {
                return;
            }

            var uidWithPosition = new KeyValuePair<string, long>(uid, position);
            _uidWithPosQueue.Enqueue(uidWithPosition);
        }

        /// <summary>
        /// The UID is recorded as processed before the message is loaded, so a message whose
        /// download or forwarding fails is not retried on later polls.
        /// </summary>
        private void downloadAndProcessNextEmail()
        {
            try
            {
                if (_uidWithPosQueue.Count == 0)
                {
                    return;
                }

                var uidWithPos = _uidWithPosQueue.Dequeue();
                var uid = uidWithPos.Key;
                var posId = uidWithPos.Value;
                appendToProcessedUids(uid);

                bool filterPassed = processDownloadedMessage(posId);

                //remove downloaded message in case only valid messages should be removed
                if (canDelete(filterPassed))
                {
                    // Deletion uses the same position in the same session; POP3 message numbers
                    // stay fixed until the session ends, so the positions of later queue entries
                    // remain valid.
                    deleteFilteredEmail(posId);
                }
            }
            catch (Exception e)
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Error occured while processing an email. " + e.Message);
            }
        }

        /// <summary>
        /// _lastWriteSucceeded starts false, so the first UID after startup rewrites the whole file
        /// and later ones are appended one by one. After a failed write the next call rewrites the
        /// full list, which puts any UIDs missed on disk back into the file.
        /// </summary>
        private void appendToProcessedUids(string uid)
        {
            _uidsProcessed.Add(uid);
            if (!_lastWriteSucceeded)
            {
                _lastWriteSucceeded = saveProcessedUidsToDisk();
                return;
            }

            _lastWriteSucceeded = appendProcessedUidToDisk(uid);
        }

        /// <summary>
        /// All deletes every handled mail. Filtered deletes only mails that passed the filter.
        /// Any other value deletes nothing.
        /// </summary>
        private bool canDelete(bool filterPassed)
        {
            if (ConfigOfImpl.DeleteDownloadedEmails == OzConf_EmailClient_POP3.DeleteType.All)
            {
                return true;
            }

            if (ConfigOfImpl.DeleteDownloadedEmails == OzConf_EmailClient_POP3.DeleteType.Filtered & filterPassed)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// An exception logs its own warning and then the generic one as well, since deleted stays
        /// false; neither case stops the batch.
        /// </summary>
        private void deleteFilteredEmail(long posId)
        {
            long position = posId;
            bool deleted = false;
            try
            {
                deleted = pop3Connection.DeleteEmail(position);
            }
            catch (Exception e)
            {
                OzLogger.Log(LogSource, LogLevel.Warning, "Error while deleting e-mail " + position + ". " + e.Message);
            }

            if (!deleted)
            {
                OzLogger.Log(LogSource, LogLevel.Warning, "Cannot deleting e-mail " + position);
            }
        }

        private OzPollingEngine _pollingEngine;
        /// <summary>
        /// Called once from PerformInitLoadedOrCreated; from then on each OnPoll tick reaches
        /// PollSend.
        /// </summary>
        void setupPollingEngine()
        {
            _pollingEngine = new OzPollingEngine(this, ConfigOfImpl.PollingEngine);
            _pollingEngine.OnPoll += PollingEngine_OnPoll;
        }

        /// <summary>
        /// The handler is unhooked before disposal so no later tick reaches PollSend; a second call
        /// returns early because the field is already null.
        /// </summary>
        void disposePollingEngine()
        {
            if (_pollingEngine == null)
            {
                return;
            }

            _pollingEngine.OnPoll -= PollingEngine_OnPoll;
            _pollingEngine.Dispose();
            _pollingEngine = null;
        }

        void PollingEngine_OnPoll(object sender, EventArgs e)
        {
            PollSend();
        }

        /// <summary>
        /// Returns false when the message cannot be loaded or fails the filters. Once both pass it
        /// returns true even if building or forwarding throws, because that exception is caught
        /// here; with DeleteType.Filtered this result decides deletion.
        /// </summary>
        private bool processDownloadedMessage(long emailuid)
        {
            try
            {
                if (!loadEmail(emailuid))
                {
                    return false;
                }

                if (!filterPassed())
                {
                    return false;
                }

                getEmailBody(out string bodyText, out string bodyHtml);
                getDates(out DateTime dateReceived);
                // The decoded subject feeds the message text and the Subject tag; the subject
                // filter above works on the message's subject without decodeSubject.
                String subject = ozPop3Support.decodeSubject(pop3Connection.Subject);
                var text = getMessageText(subject, bodyText);

                var recipients = getRecipientList();
                // One OzMessage is sent per recipient, each with the same text; an empty recipient
                // list sends nothing and still returns true.
                foreach (String recipient in recipients)
                {
                    sendMessage(recipient, subject, text, bodyHtml, bodyText, dateReceived);
                }
            }
            catch (Exception e)
            {
                OzLogger.Log(LogSource, LogLevel.Debug, "Error while sending message: " + e.Message);
            }

            return true;
        }

        /// <summary>
        /// A thrown error returns false, so the message state the client holds is not processed.
        /// </summary>
        private bool loadEmail(long pos)
        {
            try
            {
                logInfo("Getting next unread e-mail from " + ConfigOfImpl.POP3Server.Host + ":" + ConfigOfImpl.POP3Server.Port);
                // NextEmail loads the message at the given position into the client, where the
                // body, date and filter readers then find it.
                return pop3Connection.NextEmail(pos);
            }
            catch (Exception e)
            {
                OzLogger.Log(LogSource, LogLevel.Warning, e.Message);
                return false;
            }
        }

        /// <summary>
        /// The sender is the e-mail's From rendered with the invariant culture. Subject, HtmlBody
        /// and Body tags are always added, even when empty, while DateReceived is added only when
        /// getDates found a date, in local time and yyyy-MM-dd HH:mm:ss form.
        /// </summary>
        private void sendMessage(string recipient, string subject, string text, string bodyHtml, string bodyText, DateTime receivedDate)
        {
            OzMessage m = new OzMessage();
            m.FromConnection = ID;
            m.ToAddress = recipient;
            m.FromAddress = pop3Connection.From.ToString(CultureInfo.InvariantCulture);
            m.Text = text;
            m.Tags.AddTag("Subject", subject);
            m.Tags.AddTag("HtmlBody", bodyHtml);
            m.Tags.AddTag("Body", bodyText);
            if (receivedDate != DateTime.MinValue)
            {
                m.Tags.AddTag("DateReceived", receivedDate.ToString("yyyy-MM-dd HH:mm:ss"));
            }

            Msg.Out(m);
        }

        /// <summary>
        /// Picks the body, the subject plus a space plus the body, or the subject; any other
        /// setting leaves the text empty. The sender prefix is added before the length cap, so it
        /// counts toward the maximum.
        /// </summary>
        private string getMessageText(string subject, string bodyText)
        {
            var subjectAndBody = "";
            switch (ConfigOfImpl.MessageTextEnum)
            {
                case OzConf_EmailClient_POP3.OzPOP3ClientTextEnum.EmailBody:
                    subjectAndBody = bodyText;
                    break;
                case OzConf_EmailClient_POP3.OzPOP3ClientTextEnum.EmailSubjectBody:
                    subjectAndBody = subject + " " + bodyText;
                    break;
                case OzConf_EmailClient_POP3.OzPOP3ClientTextEnum.EmailSubject:
                    subjectAndBody = subject;
                    break;
            }

            subjectAndBody = attachFromAddressIfNeccessary(subjectAndBody);
            subjectAndBody = limitTextLength(subjectAndBody);
            return subjectAndBody;
        }

        /// <summary>
        /// A maximum of 1 or less disables the cap. With 160, a 200-character text keeps its first
        /// 160 characters; with 0 it is returned whole.
        /// </summary>
        private string limitTextLength(string text)
        {
            if ((text.Length > ConfigOfImpl.MaximumMessageLength) && (ConfigOfImpl.MaximumMessageLength > 1))
            {
                return text.Substring(0, ConfigOfImpl.MaximumMessageLength);
            }

            return text;
        }

        /// <summary>
        /// Include the sender email address at the beginning of the message
        /// e.g: "from@example.com SMS text"
        /// 
        /// </summary>
        /// <param name="body">
        /// Email body
        /// </param>
        /// <returns>
        /// A new string that contains the sender email address and the original body text
        /// </returns>
        private string attachFromAddressIfNeccessary(string body)
        {
            if (!ConfigOfImpl.IncludeSenderInMessageText)
            {
                return body;
            }

            // The prefix uses the same From rendering that sendMessage puts into FromAddress.
            body = pop3Connection.From.ToString(CultureInfo.InvariantCulture) + " " + body;
            return body;
        }

        /// <summary>
        /// With no filter set every mail passes. Otherwise every filter must pass (each one passes
        /// when its own setting is empty), while inside one filter a single matching entry is
        /// enough.
        /// </summary>
        private bool filterPassed()
        {
            if ((string.IsNullOrEmpty(ConfigOfImpl.Filters.FilterFromEmailAddresses))
                 && (string.IsNullOrEmpty(ConfigOfImpl.Filters.FilterToEmailAddresses))
                  && (string.IsNullOrEmpty(ConfigOfImpl.Filters.FilterKeywordsInSubject)))
            {
                return true;
            }

            if (!filterFromPassed())
            {
                return false;
            }

            if (!filterToPassed())
            {
                return false;
            }

            if (!filterSubjectPassed())
            {
                return false;
            }

            return true;
        }

        private bool filterFromPassed()
        {
            if (string.IsNullOrEmpty(ConfigOfImpl.Filters.FilterFromEmailAddresses))
            {
                return true;
            }

            var filterAddresses = CyneTraStrings.GetSemicolonSeparatedValues(ConfigOfImpl.Filters.FilterFromEmailAddresses);
            // Compared with list equality, so the From value must equal one configured entry
            // exactly, including letter case.
            var fromAddress = pop3Connection.m_pop3Message.From;
            if (filterAddresses.Contains(fromAddress))
            {
                return true;
            }

            return false;
        }
        private bool filterToPassed()
        {
            if (string.IsNullOrEmpty(ConfigOfImpl.Filters.FilterToEmailAddresses))
            {
                return true;
            }

            var filterAddresses = CyneTraStrings.GetSemicolonSeparatedValues(ConfigOfImpl.Filters.FilterToEmailAddresses);
            // Tests the recipients as getRecipientList resolves them, so with subject recipients
            // enabled the subject entries, or the default recipients, are checked instead of the
            // To field.
            var toAddresses = getRecipientList();
            foreach (var toAddress in toAddresses)
            {
                if (filterAddresses.Contains(toAddress))
                {
                    return true;
                }
            }

            return false;
        }

        private bool filterSubjectPassed()
        {
            if (string.IsNullOrEmpty(ConfigOfImpl.Filters.FilterKeywordsInSubject))
            {
                return true;
            }

            var filterKeywords = CyneTraStrings.GetSemicolonSeparatedValues(ConfigOfImpl.Filters.FilterKeywordsInSubject);
            // string.Contains compares case-sensitively: keyword "Alert" matches the subject
            // "System Alert" but not "system alert".
            var subject = pop3Connection.m_pop3Message.Subject;
            foreach (var keyword in filterKeywords)
            {
                if (subject.Contains(keyword))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Leaves DateTime.MinValue when the Date header is missing or empty or parsing throws;
        /// sendMessage then omits the DateReceived tag.
        /// </summary>
        private void getDates(out DateTime receivedDate)
        {
            receivedDate = DateTime.MinValue;
            if (!pop3Connection.m_pop3Message.OptionalParams.ContainsKey("Date"))
            {
                return;
            }

            var dateStr = pop3Connection.m_pop3Message.OptionalParams["Date"];
            if (dateStr == null)
            {
                return;
            }

            if (dateStr.Length == 0)
            {
                return;
            }

            try
            {
                DateUtils.TryParse(Encoding.ASCII.GetBytes(dateStr), out DateTimeOffset dom); // Mon, 2 May 2016 21:17:54 +0200
                // The parsed offset is turned into UTC and then into the local time zone of the
                // machine running the client.
                DateTime nd = dom.UtcDateTime;
                receivedDate = nd.ToLocalTime();
            }
            catch
            {
                // Fail silently
            }
        }

        /// <summary>
        /// Collect email plain text body and html body from the email content.
        /// If only the html body is in the email, the plain text body is extracted from it.
        /// </summary>
        /// <param name="text">String variable that stores the email plain text messages</param>
        /// <param name="html">String variable that stores the email html messages</param>
        private void getEmailBody(out string text, out string html)
        {
            text = "";
            html = "";
            // A multipart mail is read only through its parts, even if none yields text; the
            // whole-body parse runs only for single-part mail.
            if (parseMultipartContent(ref text, ref html))
            {
                return;
            }

            parseSinglePart(ref text, ref html);
        }

        /// <summary>
        /// A missing content type takes the raw body without decoding; plain text is decoded with
        /// its charset and transfer encoding; HTML fills html plus a text version made from it; any
        /// other type leaves both empty.
        /// </summary>
        private void parseSinglePart(ref string text, ref string html)
        {
            if (pop3Connection.BodyContentType == null)
            {
                text = pop3Connection.Body;
                return;
            }

            if (pop3Connection.BodyContentType.StartsWith("text/plain"))
            {
                text = ozPop3Support.decodeBody(pop3Connection.Body, pop3Connection.BodyCharSet, pop3Connection.BodyContentTransferEncoding);
                return;
            }

            if (pop3Connection.BodyContentType.StartsWith("text/html"))
            {
                html = ozPop3Support.decodeBody(pop3Connection.Body, pop3Connection.BodyCharSet, pop3Connection.BodyContentTransferEncoding);
                text = ozPop3Parse.html2text(html);
                return;
            }
        }

        private bool parseMultipartContent(ref string text, ref string html)
        {
            if (!pop3Connection.IsMultipart)
            {
                return false;
            }

            IEnumerator ie = pop3Connection.MultipartEnumerator;
            while (ie.MoveNext())
            {
                ozPop3Component multipart = (ozPop3Component)ie.Current;
                getEmailBodyPart(multipart, ref text, ref html);
            }

            return true;
        }

        /// <summary>
        /// Parts arrive in message order. The first non-blank plain part sets text and later ones
        /// are ignored; each non-blank HTML part overwrites html and sets text only while it is
        /// still empty, so with HTML before plain text, text comes from the HTML and the plain part
        /// is unused.
        /// </summary>
        private void getEmailBodyPart(ozPop3Component multipart, ref string text, ref string html)
        {
            if (!multipart.IsBody)
            {
                return;
            }

            // An untyped part is taken raw, and only while no text has been found yet.
            if (multipart.ContentType == null)
            {
                if (String.IsNullOrEmpty(text))
                {
                    text = multipart.Data;
                }

                return;
            }

            if (multipart.ContentType.StartsWith("text/plain"))
            {
                string multipartText = null;
                string data = ozPop3Support.decodeBody(multipart.Data, multipart.CharacterSet, multipart.ContentTransferEncoding);
                // A decoded part holding only line breaks and whitespace counts as empty and is
                // skipped.
                if (data.Replace("\n", "").Replace("\r", "").Trim().Length > 0)
                {
                    multipartText = data;
                }

                if (string.IsNullOrEmpty(multipartText))
                {
                    return;
                }

                if (String.IsNullOrEmpty(text))
                {
                    text = multipartText;
                }

                return;
            }

            if (multipart.ContentType.StartsWith("text/html"))
            {
                string data = ozPop3Support.decodeBody(multipart.Data, multipart.CharacterSet, multipart.ContentTransferEncoding);
                if (data.Replace("\n", "").Replace("\r", "").Trim().Length == 0)
                {
                    return;
                }

                html = data;
                if (String.IsNullOrEmpty(text))
                {
                    text = ozPop3Parse.html2text(data);
                }

                return;
            }
        }

        /// <summary>
        /// Returns a list of email recipient addresses using configuration values
        /// 
        /// 1. Email subject contains one or more email address separated by delimiter.
        /// 2. Email "To" field contains the recipient addresses.
        /// 3. "Default recipient" configuration setting contains an email address of the manager, or maybe a distribution list.
        /// </summary>
        /// <returns>List of email recipient addresses</returns>
        private List<string> getRecipientList()
        {
            //1. Try to find the recipients email in the email's subject
            if (ConfigOfImpl.Recipient.UseRecipientInEmailSubject)
            {
                var recipientFromSubject = getRecipientListFromSubject();
                if (recipientFromSubject.Count > 0)
                {
                    return recipientFromSubject;
                }
            }

            //2. Get recipients using the email's "to" field
            if (ConfigOfImpl.Recipient.UseRecipientInEmailTo)
            {
                var recipientListFromEmail = getEmailRecipients();
                if (recipientListFromEmail.Count > 0)
                {
                    return recipientListFromEmail;
                }
            }

            //3. Get recipients using the default recipient
            return getRecipientsFromDefault();
        }

        /// <summary>
        /// Return the email recipient list containing email addresses whom to deliver email
        /// to. The default recipient is set in the configuration settings.
        /// </summary>
        /// <returns>List of email recipient address configured in the DefaultRecipient value</returns>
        private List<string> getRecipientsFromDefault()
        {
            //setting the recipient using the configuration's lists
            //all the list elements are collected into the toAddresses list
            return CyneTraStrings.GetSemicolonSeparatedValues(ConfigOfImpl.Recipient.DefaultRecipient);
        }


        /// <summary>
        /// Extracts recipient email addresses from the email "To" field.
        /// Encapsulated IMCEA addresses are decoded.
        /// </summary>
        /// <returns>A list containing of email recipient addresses</returns>
        private List<string> getEmailRecipients()
        {
            var recipients = new List<string>();

            foreach (var recipient in pop3Connection.m_pop3Message.recipients)
            {
                // An entry containing '@' is kept unchanged, since the two groups rejoin around
                // its first '@'; an entry without '@' matches neither pattern and is dropped.
                Match m = Regex.Match(recipient, @"^([^@]*)@(.*)", RegexOptions.IgnoreCase);
                if (m.Success)
                {
                    recipients.Add(m.Groups[1].ToString() + "@" + m.Groups[2]);
                }
                else
                {
                    Match m2 = Regex.Match(recipient, @"^(IMCEA)(.*)-(.*)@(.*)", RegexOptions.IgnoreCase);
                    if (m2.Success)
                    {
                        recipients.Add(CyneTraStrings.UrlDecode(m2.Groups[3] + m2.Groups[4].ToString()));
                    }
                }
            }

            return recipients;
        }

        /// <summary>
        /// Gets a list of email addresses found in the subject line. Email address should be separated with a semicolon ";" character.
        /// </summary>
        /// <returns>List of email recipient addresses separated with a semicolon</returns>
        private List<string> getRecipientListFromSubject()
        {
            var recipients = new List<string>();
            // An empty result lets getRecipientList fall back to the To field or the default
            // recipients.
            if (pop3Connection.Subject == null)
            {
                return recipients;
            }

            var subject = ozPop3Support.decodeSubject(pop3Connection.Subject.ToString());
            if (subject == null)
            {
                return recipients;
            }

            // Each semicolon-separated part of the decoded subject is returned as a recipient; no
            // address check is made here.
            return CyneTraStrings.GetSemicolonSeparatedValues(subject);
        }

        /// <summary>
        /// Must run before PerformConnect, which locks on _pollSync and clears the queue, and
        /// before the polling engine can call PollSend.
        /// </summary>
        private void init()
        {
            _pollSync = new object();

            _uidsProcessed = new List<string>();
            _uidWithPosQueue = new Queue<KeyValuePair<string, long>>();
        }

        private object _pollSync;
        /// <summary>
        /// Read outside the lock in PollSend so that an overlapping tick skips instead of blocking.
        /// </summary>
        private bool _isPollInProgress;
        private DateTime _lastPoll;
        private bool _lastWriteSucceeded;
        /// <summary>
        /// Pairs of UID and message position from the latest UIDL reply that are not yet processed;
        /// rebuilt on every poll.
        /// </summary>
        private Queue<KeyValuePair<string, long>> _uidWithPosQueue;

        private void reloadProcessedData()
        {
            lock (_pollSync)
            {
                reloadProcessedUids();
                _uidWithPosQueue.Clear();
            }
        }

        private void clearProcessedData()
        {
            lock (_pollSync)
            {
                _uidsProcessed.Clear();
                _uidWithPosQueue.Clear();
            }
        }

        /// <summary>
        /// Distinct drops repeated lines in the file, so each UID appears in memory once.
        /// </summary>
        private void reloadProcessedUids()
        {
            string path = getProcessedUidsFilePath();
            string[] contents = readFile(path);
            _uidsProcessed.Clear();
            _uidsProcessed.AddRange(contents.Distinct());
        }

        private bool saveProcessedUidsToDisk()
        {
            string path = getProcessedUidsFilePath();
            return writeFile(path, _uidsProcessed.ToArray());
        }

        private bool appendProcessedUidToDisk(string uid)
        {
            string path = getProcessedUidsFilePath();
            return appendLineToFile(path, uid);
        }

        private string getProcessedUidsFilePath()
        {
            var fileName = CyneTraStrings.ToFileName(ConfigOfImpl.POP3Server.Username + "@" + ConfigOfImpl.POP3Server.Host) + ".uidl";
            return Path.Combine(this.DataDir, fileName);
        }

        protected override MailAddress CreateSenderAddress(OzMessage message, out string err)
        {
            return base.CreateSenderAddress(message, out err);
        }

        /// <summary>
        /// Handlers are attached only when communication logging is on; otherwise the new client
        /// gets none.
        /// </summary>
        private void wireUpLoggingEvents()
        {
            if (!CanLogCommunication)
            {
                return;
            }

            OzLogger.Log(LogSource, LogLevel.Debug, "Opening POP3 Connection to " + ConfigOfImpl.POP3Server);
            pop3Connection.onDataReceived = new infoTransferType(this.dataReceivedEvent);
            pop3Connection.onDataSent = new infoTransferType(this.dataSentEvent);
            pop3Connection.onProcessInfo = new infoTransferType(this.processInfoEvent);
        }

        public void dataReceivedEvent(string data)
        {
            OzLogger.Log(LogSource, LogLevel.Debug, "-> ", data, true, false);
        }

        public void dataSentEvent(string data)
        {
            // A sent line starting with 'PASS is replaced before logging, so the password does not
            // reach the log.
            if (data.StartsWith("'PASS "))
            {
                data = "'PASS ************'";
            }

            OzLogger.Log(LogSource, LogLevel.Debug, "<- ", data, true, false);
        }

        public void processInfoEvent(string data)
        {
            OzLogger.Log(LogSource, LogLevel.Debug, data);
        }

        private void logInfo(string text)
        {
            if (!CanLogCommunication)
            {
                return;
            }

            OzLogger.Log(LogSource, LogLevel.Debug, text);
        }

        /// <summary>
        /// init runs before the polling engine is created, so no tick can reach PollSend while the
        /// lock object and queue are still unset.
        /// </summary>
        protected override void PerformInitLoadedOrCreated(OzCreateAction createAction)
        {
            init();
            setupPollingEngine();
        }

        /// <summary>
        /// The polling engine is released first so that no poll starts while the base class
        /// disposes.
        /// </summary>
        protected override void SafeDispose()
        {
            disposePollingEngine();
            base.SafeDispose();
        }
    }
}
