using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Windows.Forms;
using ozApplicationAPI;
using System.Collections.Generic;
using System.Globalization;
using System.Net;

namespace draneTec
{
    /// <summary>
    /// This application connects to an existing FTP server and interacts with its file system.
    /// Message files found in the outbox folder are sent as SMS messages, while received messages
    /// and delivery results are uploaded to the configured folders of the FTP server.
    /// </summary>
    public class Main : OzApplicationEventsImpl
    {
        /// <summary>
        /// Form name passed to SmsServer when settings are loaded and saved, and returned under
        /// "formName" with the settings table, so all three refer to the same form definition.
        /// </summary>
        const string ConfigFormName = "draneTec.ConfigForm";

        /// <summary>
        /// Configuration directory of the SMS gateway
        /// </summary>
        string configDir = "";

        /// <summary>
        /// Path of the configuration file
        /// </summary>
        string configFileName = "";

        /// <summary>
        /// Polling timer. ScheduleFtpReader sets its interval and handler, and TimerTick stops it
        /// for the length of each pass and starts it again afterwards, so a slow pass does not let
        /// it fire again in the middle.
        /// </summary>
        readonly System.Timers.Timer timer = new System.Timers.Timer();
        /// <summary>
        /// Failure reports for List and CSV messages. OnMessageDeliveryToNetworkFailed adds to it
        /// and ProcessFailed drains it, each while holding a lock on the list itself.
        /// </summary>
        readonly LinkedList<OzApplicationSMS> failedQueue = new LinkedList<OzApplicationSMS>();
        /// <summary>
        /// Delivery reports for List and CSV messages. OnMessageDeliveredToHandset adds to it and
        /// ProcessDelivered drains it, each under a lock on this list.
        /// </summary>
        readonly LinkedList<OzApplicationSMS> deliveredQueue = new LinkedList<OzApplicationSMS>();
        /// <summary>
        /// Culture list separator used to join CSV message fields and to write CSV rows. It is read
        /// once when the object is built, while the CSV parsers read the current culture again on
        /// each call.
        /// </summary>
        readonly string listsep = CultureInfo.CurrentCulture.TextInfo.ListSeparator;

        /// <summary>
        /// Expected values are "Simple", "Verbose", "List", "CSV" or "XML". Every comparison is
        /// case-sensitive, so any other value matches none of the switch cases.
        /// </summary>
        string fileFormat = "Simple";
        /// <summary>
        /// Name resolved by FileEncoding each time content is uploaded, downloaded, locked or
        /// unlocked.
        /// </summary>
        string encoding = "Default";

        /// <summary>
        /// Seconds between polling passes. Zero or less leaves the timer stopped.
        /// </summary>
        int period = 30;
        /// <summary>
        /// Folder paths on the FTP server. A leading slash is fine, because doubled slashes are
        /// collapsed when each URL is built.
        /// </summary>
        string inbox = "/inbox";
        string outbox = "/outbox";
        string sent = "/sent";
        string failed = "/failed";
        string delivered = "/delivered";

        string ftpAddress = "127.0.0.1";
        /// <summary>
        /// Kept as text and pasted into URLs unchanged.
        /// </summary>
        string ftpPort = "21";
        string ftpUsername = "";
        string ftpPassword = "";
        /// <summary>
        /// Used for listing, download, upload and delete requests. LockFile and UnlockFile do not
        /// set a proxy.
        /// </summary>
        bool proxyUse = false;
        string proxyAddress = "";
        int proxyPort = 8080;
        bool proxyAuthentication = false;
        string proxyUsername = "";
        string proxyPassword = "";
        /// <summary>
        /// When on, List and CSV rows are appended with APPE to one shared file per outbox file or
        /// sender. When off, each row goes with STOR to its own file, named after a callback or
        /// message id.
        /// </summary>
        bool ftpCanAppend = false;

        /// <summary>
        /// Returns the encoding to use based on the encoding List
        /// </summary>
        Encoding FileEncoding
        {
            get
            {
                // Built-in names are matched without regard to case, so "UTF8" and "utf8" both
                // give UTF-8, and "utf16" maps to Encoding.Unicode (little-endian UTF-16).
                if (encoding.ToLowerInvariant() == "default") return Encoding.Default;
                else if (encoding.ToLowerInvariant() == "utf7") return Encoding.UTF7;
                else if (encoding.ToLowerInvariant() == "utf8") return Encoding.UTF8;
                else if (encoding.ToLowerInvariant() == "utf32") return Encoding.UTF32;
                else if (encoding.ToLowerInvariant() == "utf16") return Encoding.Unicode;
                else if (encoding.ToLowerInvariant() == "ascii") return Encoding.ASCII;
                else
                {
                    try
                    {
                        // Any other name, such as "iso-8859-2", is looked up through
                        // Encoding.GetEncoding. The property is evaluated on every use, so an
                        // unknown name is logged again at each FTP call that reads or writes
                        // content, and each time the system default is used.
                        return Encoding.GetEncoding(encoding);
                    }
                    catch (Exception ex)
                    {
                        Log($"Exception @ fileEncoding: {ex.Message} Using 'Default'");
                        return Encoding.Default;
                    }
                }
            }
        }

        /// <summary>
        /// It sets the config data after reading it from the setting file
        /// </summary>
        /// <param name="configData"></param>
        private void SetConfigData(Hashtable configData)
        {
            // Keys are looked up by the upper-case form of each field name, whereas GetConfigData
            // writes the mixed-case names. A missing key becomes an empty string through
            // GetString, so absent text fields overwrite the defaults with "" instead of keeping
            // them.
            fileFormat = GetString(configData["cbFileFormat".ToUpper()]);
            encoding = GetString(configData["cbEncoding".ToUpper()]);

            // A missing or non-numeric period falls back to 30 seconds. For example, "60" gives 60
            // and "abc" gives 30.
            period = String2Int(GetString(configData["tbPeriod".ToUpper()]), 30);
            inbox = GetString(configData["tbInbox".ToUpper()]);
            outbox = GetString(configData["tbOutbox".ToUpper()]);
            sent = GetString(configData["tbSent".ToUpper()]);
            failed = GetString(configData["tbFailed".ToUpper()]);
            delivered = GetString(configData["tbDelivered".ToUpper()]);

            ftpAddress = GetString(configData["tbFtpAddress".ToUpper()]);
            ftpPort = GetString(configData["tbFtpPort".ToUpper()]);
            ftpUsername = GetString(configData["tbFtpUsername".ToUpper()]);
            ftpPassword = GetString(configData["tbFtpPassword".ToUpper()]);
            // A checkbox is on only when its value is exactly "on". Anything else, including a
            // missing key, turns the option off.
            proxyUse = String2Bool(GetString(configData["cbProxyUse".ToUpper()]));
            proxyAddress = GetString(configData["tbProxyAddress".ToUpper()]);
            // A missing or non-numeric proxy port falls back to 21.
            proxyPort = String2Int(GetString(configData["tbProxyPort".ToUpper()]), 21);
            proxyAuthentication = String2Bool(GetString(configData["cbProxyAuthentication".ToUpper()]));
            proxyUsername = GetString(configData["tbProxyUsername".ToUpper()]);
            proxyPassword = GetString(configData["tbProxyPassword".ToUpper()]);
            ftpCanAppend = String2Bool(GetString(configData["cbFtpCanAppend".ToUpper()]));
        }

        /// <summary>
        /// Gets config data for showing config form
        /// </summary>
        private Hashtable GetConfigData()
        {
            // Builds a fresh table to fill the settings form. Booleans go out as "on"/"off", which
            // String2Bool reads back as the same values when the form is posted.
            return new Hashtable()
            {
                { "cbFileFormat", fileFormat },
                { "cbEncoding", encoding },
                { "tbPeriod", period.ToString() },
                { "tbInbox", inbox },
                { "tbOutbox", outbox },
                { "tbSent", sent },
                { "tbFailed", failed },
                { "tbDelivered", delivered },
                { "tbFtpAddress", ftpAddress },
                { "tbFtpPort", ftpPort },
                { "tbFtpUsername", ftpUsername },
                { "tbFtpPassword", ftpPassword },
                { "cbProxyUse", Bool2String(proxyUse) },
                { "tbProxyAddress", proxyAddress },
                { "tbProxyPort", proxyPort.ToString() },
                { "cbProxyAuthentication", Bool2String(proxyAuthentication) },
                { "tbProxyUsername", proxyUsername },
                { "tbProxyPassword", proxyPassword },
                { "cbFtpCanAppend", Bool2String(ftpCanAppend) }
            };
        }

        /// <summary>
        /// Event will be fired before any other application event. Here you can customize default application configuration after it is loaded.
        /// </summary>
        public override void OnInit()
        {
            // The gateway's configuration directory decides where the settings file lives.
            configDir = SmsServer.GetConfigDir();
            // The settings file name is fixed to ftptosms.txt. When that file does not exist, the
            // field defaults stay in force.
            configFileName = configDir + Path.DirectorySeparatorChar + "ftptosms.txt";
            if (new FileInfo(configFileName).Exists)
            {
                SmsServer.LoadForm(ConfigFormName, configFileName, out Hashtable configData);
                SetConfigData(configData);
            }

            // Settings are applied before ScheduleFtpReader runs, so the first pass, which runs at
            // once inside that call, already uses the stored address, folders and period.
            RegisterMenuItems();
            ScheduleFtpReader();
        }

        /// <summary>
        /// Event is called when the gui is shown
        /// It shows which tabpage must be visible in the gui in service config dialog.
        /// </summary>
        /// <param name="tabName"></param>
        /// <returns>visible</returns>
        public override bool OnGetConfigFormTabVisibility(string tabName)
        {
            // The General and ServicePeriod tabs are hidden. The polling interval comes from the
            // period field of this service's own settings form instead.
            switch (tabName)
            {
                case OzApplicationTabs.General: return false;
                case OzApplicationTabs.ServicePeriod: return false;
                case OzApplicationTabs.Logging: return true;
                case OzApplicationTabs.Advanced: return true;
                default: return true;
            }
        }

        /// <summary>
        /// Returns an objects which contains custom application information for OzApplicationServer.
        /// </summary>
        /// <returns></returns>
        public override OzApplicationDescription OnGetDescription()
        {
            // Supplies the name, icon, description text, group and licence name that the gateway
            // shows for this service.
            return new OzApplicationDescription()
            {
                ServiceName = "FTP to SMS",
                ServiceIcon80X56 = "user_ftptosms.gif",
                ServiceDescription = "Setup this FTP to SMS service if your have SMS messages on an FTP server. " +
                	"This service downloads files from a configured ftp server periodically and sends their contents as sms messages. " +
                	"More information can be found about the file format and configuration at the following webpage:  " +
                	"<a href='https://sms-gateway.example/index.php?owpn=2630'>https://sms-gateway.example/index.php?owpn=2630</a>",
                ServiceDescriptionShort = "FTP to SMS",
                ServiceGroup = "Application interfaces",
                LicenceName = "FTP"
            };
        }

        /// <summary>
        /// The service registeres a menu item
        /// </summary>
        void RegisterMenuItems()
        {
            // This name must match exactly the strings tested in OnMenuItemClick and OnFormPost.
            // Otherwise clicks and posts fall through to the empty-string reply.
            SmsServer.RegisterMenuItem("FTP to SMS settings", true, true); // Registered menu item
        }

        /// <summary>
        /// Event function which is called when a registered menu item is clicked in the user interface.
        /// It should return the information to be displayed on clicking a menu item.
        /// </summary>
        /// <param name="menuItemName">Name of the menu. This value is the name of the menu item which is created with SmsServer.registerMenuItem.</param>
        /// <returns>The form which rises up on menu item click.</returns>
        public override object OnMenuItemClick(string menuItemName)
        {
            // Opens the settings form filled with the current values.
            if (menuItemName == "FTP to SMS settings") // Registered menu item
                return GetFormWithSettings(); // Settings form is sent to SmsServer
            return ""; // Returning an empty string says the SmsServer to do nothing
        }

        /// <summary>
        /// Event function which is called when a post is sent with SmsServer.postForm.
        /// </summary>
        /// <param name="postData">Posted form data as Hashtable.</param>
        /// <param name="menuItemName">
        /// Name of the menu. Forms sent from application will be posted with this value.
        /// The default value is the menu name from which the form was sent.
        /// </param>
        /// <returns>Object which is posted by OnPost event function.</returns>
        public override object OnFormPost(Hashtable postData, string menuItemName)
        {
            // The posted table is saved to the settings file first and then applied in memory. The
            // timer is then restarted, which also runs one full polling pass before the reply form
            // is built.
            if (menuItemName == "FTP to SMS settings") // Registered menu item
            {
                SmsServer.SaveForm(ConfigFormName, configFileName, postData); // Save config data
                SetConfigData(postData); // Reads data from Hashtable
                ScheduleFtpReader();
                return GetFormWithSettings(); // Returns the same settings form
            }
            return ""; // Returning an empty string says the SmsServer to do nothing
        }

        public Hashtable GetFormWithSettings()
        {
            // GetConfigData returns a new table on each call, so adding the "formName" key cannot
            // clash with an earlier call.
            Hashtable hashtable = GetConfigData();
            hashtable.Add("formName", ConfigFormName);
            return hashtable;
        }

        /// <summary>
        /// This event function is called when this application is closed.
        /// Here you can save your application variables or any other cleanup operation.
        /// </summary>
        public override void OnShutdown()
        {
            // The timer is closed first. Then any List and CSV reports still queued are written to
            // the FTP server synchronously, before the service stops.
            Log("Shutdown");
            if (timer != null && timer.Enabled) timer.Close();
            if (deliveredQueue.Count > 0) ProcessDelivered();
            if (failedQueue.Count > 0) ProcessFailed();
        }

        /// <summary>
        /// Restarts polling with the current settings. It is called at start-up and after every
        /// settings post.
        /// </summary>
        private void ScheduleFtpReader()
        {
            try
            {
                // A running timer is stopped so that the new interval applies from a fresh start.
                if (timer != null && timer.Enabled) timer.Stop();
                if (timer != null && period > 0)
                {
                    // For example, a period of 30 gives an interval of 30000 ms.
                    timer.Interval = period * 1000;    // in miliseconds
                    // The handler is removed before it is added, which keeps exactly one
                    // subscription however many times the settings are posted.
                    timer.Elapsed -= TimerTick;
                    timer.Elapsed += TimerTick;        // Add an event to this timer to call the configured function periodically
                    timer.Start();            // Start this timer

                    if (timer.Enabled)
                    {
                        Log($"FTP download period: {period} sec.");
                        Log($"FTP Address: {ftpAddress+":"+ftpPort}");
                        Log($"FTP Username: {ftpUsername}");
                        if (proxyUse)
                        {
                            Log($"FTP Proxy Address: {proxyAddress}");
                            Log($"FTP Proxy Username: {proxyUsername}");
                        }
                        // Runs one pass at once instead of waiting a full interval. Passing the
                        // timer as sender satisfies the check in TimerTick, and the pass blocks
                        // the calling event until it finishes.
                        TimerTick(timer, null);
                    }
                    else
                    {
                        Log("Timer error.");
                    }
                }
                else
                {
                    // A zero or negative period turns polling off until the settings change.
                    Log("Download period is empty.");
                }
            }
            catch (Exception ex)
            {
                Log($"Exception @ scheduleFTPReader(): {ex.Message}");
                LogLow($"StackTrace @ scheduleFTPReader(): {ex.StackTrace}");
            }
        }

        /// <summary>
        /// One polling pass, in this order: send every outbox file, then resolve queued delivery
        /// reports, then resolve queued failure reports.
        /// </summary>
        private void TimerTick(object sender, EventArgs eArgs)
        {
            try
            {
                // Calls from any other sender do nothing. So do calls that arrive while a pass has
                // the timer stopped.
                if (sender == timer && timer.Enabled)
                {
                    // The timer is stopped for the length of the pass and started again at the
                    // end.
                    timer.Stop();

                    // The listing already leaves out files that have a marker beside them, so a
                    // file that is being written or sent elsewhere waits for a later pass.
                    IEnumerable<string> files = GetFileList(outbox);
                    if (files != null)
                    {
                        foreach (string fileName in files)
                        {
                            Log("File: " + fileName);
                            ProcessFile(fileName, outbox);
                        }
                    }

                    // Delivered and failed reports each run in their own try, so an error in one
                    // neither keeps the other from running nor skips the timer restart.
                    if (deliveredQueue.Count > 0)
                    {
                        try
                        {
                            ProcessDelivered();
                        }
                        catch (Exception exDeliv)
                        {
                            Log($"Exception @ processDelivered: {exDeliv.Message}");
                            LogLow($"StackTrace @ processDelivered: {exDeliv.StackTrace}");
                        }
                    }
                    if (failedQueue.Count > 0)
                    {
                        try
                        {
                            ProcessFailed();
                        }
                        catch (Exception exFail)
                        {
                            Log($"Exception @ processFailed: {exFail.Message}");
                            LogLow($"StackTrace @ processFailed: {exFail.StackTrace}");
                        }
                    }

                    timer.Start();
                }
            }
            catch (Exception ex)
            {
                Log($"Exception @ timerTick: {ex.Message}");
                LogLow($"StackTrace @ timerTick: {ex.StackTrace}");
                // After an unexpected error the timer is started again, so one bad pass does not
                // end polling.
                if (!timer.Enabled) timer.Start();
            }
        }

        /// <summary>
        /// Matches queued delivery reports against the rows of every file in the sent folder.
        /// Matched rows are taken out of those files and written to the delivered folder.
        /// </summary>
        private void ProcessDelivered()
        {
            LinkedList<OzApplicationSMS> _tempqueue;
            lock (deliveredQueue)
            {
                // The queue is copied and cleared under the lock, so events can keep adding
                // reports while the slow FTP work runs. Reports that match no row in any sent file
                // are not put back.
                _tempqueue = new LinkedList<OzApplicationSMS>(deliveredQueue);
                deliveredQueue.Clear();
            }
            // Each file in the sent folder is downloaded, deleted and written back on every call,
            // even when none of its rows match.
            foreach (string fileName in GetFileList(sent))
            {
                string fileContent = Download(fileName, sent);
                // A failed download skips this file and leaves it untouched.
                if (fileContent == null) continue;

                LinkedList<OzApplicationSMS> found = new LinkedList<OzApplicationSMS>();
                StringBuilder newsent = new StringBuilder();
                if (fileFormat == "List")
                {
                    // A List row is "receiver text", split at the first space. For example, "+3620
                    // Hello there" gives receiver "+3620" and text "Hello there".
                    string[] rows = fileContent.Split('\n');
                    for (int i = 0; i < rows.Length; i += 1)
                    {
                        // Blank rows are dropped, including the empty piece left after a final
                        // newline.
                        if (rows[i].Replace("\n", "").Replace("\r", "").Length > 0)
                        {
                            bool match = false;
                            foreach (OzApplicationSMS sms in _tempqueue)
                            {
                                string[] contents = rows[i].Split(" ".ToCharArray(), 2);
                                // Each row is claimed by the first queued report that matches it.
                                // One report can claim several rows, so two identical rows in one
                                // file are both matched and both written out.
                                if (sms.Receiver == contents[0] && sms.MessageData == contents[1])
                                {
                                    found.AddLast(sms);
                                    match = true;
                                    break;
                                }
                            }

                            string curr = rows[i].Replace("\r", "").Replace("\n", "");
                            // Unmatched rows are kept without their line endings, to be written
                            // back to the sent file.
                            if (!match && curr.Length > 0) newsent.AppendLine(curr);
                        }
                    }
                }
                else
                {
                    // Each character of the culture's list separator acts as a delimiter of its
                    // own when a row is split.
                    char[] csvseparator = CultureInfo.CurrentCulture.TextInfo.ListSeparator.ToCharArray();
                    string[] rows = fileContent.Split('\n');
                    for (int i = 0; i < rows.Length; i += 1)
                    {
                        // Carriage returns are removed, so rows from files with CRLF line endings
                        // can compare equal to the stored message text.
                        rows[i] = rows[i].Replace("\n", "").Replace("\r", "");
                        bool match = false;
                        foreach (OzApplicationSMS sms in _tempqueue)
                        {
                            // CSV rows are split at the current culture's list separator, so files
                            // written on a machine with another regional setting may not split the
                            // same way. The first field is the receiver and the last field is
                            // dropped; the fields in between are joined with the list separator
                            // to form the message.
                            string[] contents = rows[i].Split(csvseparator);
                            string receiver = contents[0];
                            string messagedata = "";
                            // With separator ",", the row "+3620,Hello, world," splits into
                            // "+3620", "Hello", " world" and "". That gives receiver "+3620" and
                            // text "Hello, world", because the middle fields are joined again and
                            // the empty last field is dropped.
                            for (int j = 1; j < contents.Length - 1; j += 1)
                                messagedata += (j > 1 ? listsep : "") + contents[j];
                            // Quotes are removed only when the field is longer than two characters
                            // and starts with a quote, and the last character is dropped as the
                            // closing quote. For example, "\"+3620\"" becomes "+3620". In the
                            // text, doubled quotes then turn back into single ones, so "\"say
                            // \"\"hi\"\"\"" gives say "hi".
                            if (receiver.Length > 2 && receiver[0] == '"') receiver = receiver.Substring(1, receiver.Length - 2);
                            if (messagedata.Length > 2 && messagedata[0] == '"')
                            {
                                messagedata = messagedata.Substring(1, messagedata.Length - 2);
                                messagedata = messagedata.Replace("\"\"", "\"");
                            }

                            // Line breaks are removed from the report's fields before comparing,
                            // because the file content was already split on them.
                            if (sms.Receiver.Replace("\n", "").Replace("\r", "") == receiver &&
                                sms.MessageData.Replace("\n", "").Replace("\r", "") == messagedata)
                            {
                                found.AddLast(sms);
                                match = true;
                                break;
                            }
                        }

                        string curr = rows[i].Replace("\r", "").Replace("\n", "");
                        if (!match && curr.Length > 0) newsent.AppendLine(curr);
                    }
                }

                // The file is deleted and then stored again with only its unmatched rows. When no
                // row is left, it simply stays deleted.
                Delete(fileName, sent);

                // AppendLine ends each kept row with the environment newline. The second test
                // skips a body that is nothing but a single newline.
                if (newsent.ToString().Length > 0 && newsent.ToString() != "\r\n")
                    Upload(fileName, sent, newsent.ToString(), false);

                if (fileFormat == "List")
                {
                    foreach (OzApplicationSMS sms in found)
                    {
                        // In append mode, every matched row goes into a delivered file with the
                        // sent file's name. Otherwise each row gets its own file named by
                        // CallbackId, which mirrors the one-row sent files that SendListFileSms
                        // writes in that mode.
                        if (ftpCanAppend)
                            Upload(fileName, delivered, sms.Receiver + " " + sms.MessageData + "\n", ftpCanAppend);
                        else
                            Upload(sms.CallbackId, delivered, sms.Receiver + " " + sms.MessageData + "\n", ftpCanAppend);
                    }
                }
                else
                {
                    foreach (OzApplicationSMS sms in found)
                    {
                        if (ftpCanAppend)
                            Upload(fileName, delivered, sms.Receiver + listsep + sms.MessageData + listsep + "\n", ftpCanAppend);
                        else
                            Upload(sms.CallbackId, delivered, sms.Receiver + listsep + sms.MessageData + listsep + "\n", ftpCanAppend);
                    }
                }
            }
        }

        /// <summary>
        /// Same procedure as ProcessDelivered, applied to failure reports, with matched rows
        /// written to the failed folder instead.
        /// </summary>
        private void ProcessFailed()
        {
            LinkedList<OzApplicationSMS> _tempqueue;
            lock (failedQueue)
            {
                _tempqueue = new LinkedList<OzApplicationSMS>(failedQueue);
                failedQueue.Clear();
            }
            // This also walks the sent folder. Because TimerTick calls it after ProcessDelivered,
            // a file rewritten by that call is downloaded again in its new state.
            foreach (string fileName in GetFileList(sent))
            {
                string fileContent = Download(fileName, sent);
                if (fileContent == null) continue;

                LinkedList<OzApplicationSMS> found = new LinkedList<OzApplicationSMS>();
                StringBuilder newsent = new StringBuilder();
                if (fileFormat == "List")
                {
                    string[] rows = fileContent.Split('\n');
                    for (int i = 0; i < rows.Length; i += 1)
                    {
                        if (rows[i].Replace("\n", "").Replace("\r", "").Length > 0)
                        {
                            bool match = false;
                            foreach (OzApplicationSMS sms in _tempqueue)
                            {
                                string[] contents = rows[i].Split(" ".ToCharArray(), 2);
                                if (sms.Receiver == contents[0] && sms.MessageData == contents[1])
                                {
                                    found.AddLast(sms);
                                    match = true;
                                    break;
                                }
                            }

                            string curr = rows[i].Replace("\r", "").Replace("\n", "");
                            if (!match && curr.Length > 0) newsent.AppendLine(curr);
                        }
                    }
                }
                else
                {
                    char[] csvseparator = CultureInfo.CurrentCulture.TextInfo.ListSeparator.ToCharArray();
                    string[] rows = fileContent.Split('\n');
                    for (int i = 0; i < rows.Length; i += 1)
                    {
                        rows[i] = rows[i].Replace("\n", "").Replace("\r", "");
                        bool match = false;
                        foreach (OzApplicationSMS sms in _tempqueue)
                        {
                            string[] contents = rows[i].Split(csvseparator);
                            string receiver = contents[0];
                            string messagedata = "";
                            for (int j = 1; j < contents.Length - 1; j += 1)
                                messagedata += (j > 1 ? listsep : "") + contents[j];

                            if (receiver.Length > 2 && receiver[0] == '"') receiver = receiver.Substring(1, receiver.Length - 2);
                            if (messagedata.Length > 2 && messagedata[0] == '"')
                            {
                                messagedata = messagedata.Substring(1, messagedata.Length - 2);
                                messagedata = messagedata.Replace("\"\"", "\"");
                            }

                            if (sms.Receiver.Replace("\n", "").Replace("\r", "") == receiver &&
                                sms.MessageData.Replace("\n", "").Replace("\r", "") == messagedata)
                            {
                                found.AddLast(sms);
                                match = true;
                                break;
                            }
                        }

                        string curr = rows[i].Replace("\r", "").Replace("\n", "");
                        if (!match && curr.Length > 0) newsent.AppendLine(curr);
                    }
                }

                // As for deliveries, the sent file is deleted and written back with only the rows
                // that matched no failure report.
                Delete(fileName, sent);

                if (newsent.ToString().Length > 0 && newsent.ToString() != "\r\n")
                    Upload(fileName, sent, newsent.ToString(), false);
                if (fileFormat == "List")
                {
                    foreach (OzApplicationSMS sms in found)
                    {
                        // In append mode failed rows collect under the sent file's name. Otherwise
                        // each row gets a file named by its CallbackId.
                        if (ftpCanAppend)
                            Upload(fileName, failed, sms.Receiver + " " + sms.MessageData + "\n", ftpCanAppend);
                        else
                            Upload(sms.CallbackId, failed, sms.Receiver + " " + sms.MessageData + "\n", ftpCanAppend);
                    }
                }
                else
                {
                    foreach (OzApplicationSMS sms in found)
                    {
                        if (ftpCanAppend)
                            Upload(fileName, failed, sms.Receiver + listsep + sms.MessageData + listsep + "\n", ftpCanAppend);
                        else
                            Upload(sms.CallbackId, failed, sms.Receiver + listsep + sms.MessageData + listsep + "\n", ftpCanAppend); 
                    }
                }
            }
        }

        /// <summary>
        /// Handles one outbox file: mark it with a .sending file, download it, send its messages
        /// according to the format, then move or delete it and remove the mark.
        /// </summary>
        private void ProcessFile(string fileName, string directory)
        {

            // The "name.sending" marker makes GetFileList hide this file from any listing until
            // UnlockFile deletes the marker.
            LockFile(fileName, directory, "sending");

            string sms = Download(fileName, outbox);
            // If the download fails, the marker is removed and the file stays in the outbox, so
            // the next pass tries it again.
            if (sms == null) { UnlockFile(fileName, directory, "sending"); return; }
            switch (fileFormat)
            {
                // Simple: the file name is the receiver and the whole content is the text. The
                // file then goes to sent under the same name, where the Simple report handlers
                // look for it by receiver.
                case "Simple": SendSimpleFileSms(sms, fileName); Move(fileName, outbox, sent, sms); break;
                // Verbose: the file is moved to sent under the id returned by SendMessage plus
                // ".sms". The Verbose report handlers look in sent for MessageId plus ".sms".
                case "Verbose": string cbid = SendVerboseFileSms(sms); Move(fileName, outbox, sent, sms, cbid + ".sms"); break;
                // List: SendListFileSms has already written each line to the sent folder, so the
                // outbox file is only deleted.
                case "List": SendListFileSms(sms, fileName); Delete(fileName, outbox); break;
                // CSV: the whole file is moved to sent, where ProcessDelivered and ProcessFailed
                // later take rows out as reports arrive.
                case "CSV": SendCsvFileSms(sms); Move(fileName, outbox, sent, sms); break;
                case "XML": SendXmlFileSms(sms); break;
            }

            UnlockFile(fileName, directory, "sending");
        }

        private void SendSimpleFileSms(string sms, string fileName)
        {
            // Any path is cut off, so "/outbox/+3620" becomes the receiver "+3620".
            fileName = fileName.Substring(fileName.LastIndexOf("/") + 1);
            OzApplicationSMS message = new OzApplicationSMS()
            {
                Receiver = fileName,
                MessageData = sms
            };
            SmsServer.SendMessage(message);
        }

        private string SendVerboseFileSms(string sms)
        {
            // Splits into at most three parts: the first line is the sender, the second the
            // receiver, and all the rest, newlines included, is the text. For example,
            // "A\nB\nHi\nthere" gives "A", "B" and "Hi\nthere". With fewer than three lines
            // nothing is sent and "" is returned.
            string[] res = sms.Split("\n".ToCharArray(), 3);
            if (res.Length == 3)
            {
                OzApplicationSMS message = new OzApplicationSMS()
                {
                    Sender = res[0],
                    Receiver = res[1],
                    MessageData = res[2]
                };
                return SmsServer.SendMessage(message);
            }
            return "";
        }

        private void SendListFileSms(string sms, string fileName)
        {
            // Each line of the form "receiver text" is sent as its own message. A line with no
            // space, including an empty one, splits into a single part and is skipped.
            foreach (string message in sms.Split('\n'))
            {
                string[] messageData = message.Split(" ".ToCharArray(), 2);
                if (messageData.Length == 2)
                {
                    OzApplicationSMS ss = new OzApplicationSMS()
                    {
                        Receiver = messageData[0],
                        MessageData = messageData[1]
                    };

                    // The returned id names the sent file when append mode is off, so each message
                    // gets a one-row file. With append on, rows collect in a sent file named like
                    // the outbox file.
                    string cbid = SmsServer.SendMessage(ss);
                    if (ftpCanAppend)
                        Upload(fileName, sent, message + "\n", ftpCanAppend);
                    else
                        Upload(cbid, sent, message + "\n", ftpCanAppend);
                }
            }
        }

        private void SendCsvFileSms(string sms)
        {
            foreach (string message in sms.Split('\n'))
            {
                // The separator comes from the current culture, and each of its characters splits
                // separately.
                char[] csvseparator = CultureInfo.CurrentCulture.TextInfo.ListSeparator.ToCharArray();
                string[] contents = message.Split(csvseparator);
                // At least three fields are needed because the last one is always dropped.
                // "+3620,Hi" gives two fields and is not sent, while "+3620,Hi," gives three and
                // is.
                if (contents.Length >= 3)
                {
                    string receiver = contents[0];
                    string messagedata = "";
                    for (int j = 1; j < contents.Length - 1; j += 1)
                        messagedata += (j > 1 ? listsep : "") + contents[j];

                    // The same quote handling as the sent-folder parsers, so a row sent here reads
                    // back identically when its report is matched later.
                    if (receiver.Length > 2 && receiver[0] == '"') receiver = receiver.Substring(1, receiver.Length - 2);
                    if (messagedata.Length > 2 && messagedata[0] == '"')
                    {
                        messagedata = messagedata.Substring(1, messagedata.Length - 2);
                        messagedata = messagedata.Replace("\"\"", "\"");
                    }

                    OzApplicationSMS ss = new OzApplicationSMS()
                    {
                        Receiver = receiver,
                        MessageData = messagedata
                    };
                    SmsServer.SendMessage(ss);
                }
            }
        }

        private void SendXmlFileSms(string sms)
        {

        }

        /// <summary>
        /// Writes an incoming message into the inbox folder in the configured format. The result is
        /// false only when an exception leaves the switch. Upload logs its own failures and returns
        /// false, which this method does not check.
        /// </summary>
        public override bool OnMessageReceived(OzApplicationSMS sms)
        {
            Log("onMessageReceived (" + sms.CallbackId + "): " + sms.MessageData);
            string fileName = "";
            try
            {
                switch (fileFormat)
                {
                    case "Simple":
                        // Simple: the file is named after the receiver through FileNameOf, and
                        // STOR replaces any earlier file of that name.
                        fileName = fileName + FileNameOf(sms.Receiver);
                        string messageSn = sms.MessageData + "\n";
                        Upload(fileName, inbox, messageSn, false);
                        break;
                    case "Verbose":
                        // Verbose: the file is named MessageId.sms and holds five lines: sender,
                        // receiver, text, sent time and received time, with the times formatted by
                        // the current culture.
                        fileName += FileNameOf(sms.MessageId);
                        string messageVer = sms.Sender + "\n";
                        messageVer += sms.Receiver + "\n";
                        messageVer += sms.MessageData + "\n";
                        messageVer += sms.SentTime.ToString() + "\n";
                        messageVer += sms.ReceivedTime.ToString() + "\n";
                        Upload(fileName + ".sms", inbox, messageVer, false);
                        break;
                    case "List":
                        // With append on, messages from one sender collect in one file named after
                        // the sender. Otherwise each message gets its own file named by MessageId.
                        if (ftpCanAppend) fileName += FileNameOf(sms.Sender); else fileName += FileNameOf(sms.MessageId);
                        string messageLs = sms.Receiver + " " + sms.MessageData + "\n";
                        Upload(fileName, inbox, messageLs, ftpCanAppend);
                        break;
                    case "CSV":
                        if (ftpCanAppend) fileName += FileNameOf(sms.Sender); else fileName += FileNameOf(sms.MessageId);
                        // The CSV inbox row holds receiver, text and received time, joined with
                        // the list separator.
                        string messageCsv = sms.Receiver + listsep + sms.MessageData + listsep + sms.ReceivedTime.ToString() + "\n";
                        Upload(fileName, inbox, messageCsv, ftpCanAppend);
                        break;
                    case "XML": break;
                }
            }
            catch (Exception ex)
            {
                Log($"Exception @ onMessageReceived: {ex.Message}");
                LogLow($"StackTrace @ onMessageReceived: {ex.StackTrace}");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Records a delivery. Simple and Verbose files are moved from sent to delivered at once.
        /// List and CSV reports are queued instead, because their rows share files and need the
        /// download-and-rewrite that ProcessDelivered does.
        /// </summary>
        public override bool OnMessageDeliveredToHandset(OzApplicationSMS sms)
        {
            Log("onMessageDeliveredToNetwork (" + sms.CallbackId + "): " + sms.MessageData);
            try
            {
                string message, fileName;
                switch (fileFormat)
                {
                    case "Simple":
                        fileName = FileNameOf(sms.Receiver);
                        message = sms.MessageData + "\n";
                        // Move writes this rebuilt text rather than copying the server file, so
                        // the delivered file holds the message text and a newline.
                        Move(fileName, sent, delivered, message);
                        break;
                    case "Verbose":
                        fileName = sms.MessageId + ".sms";
                        message = sms.Sender + "\n";
                        message += sms.Receiver + "\n";
                        message += sms.MessageData;
                        // A newline is added only when the text lacks one, so the time lines
                        // always start on their own lines.
                        if (!message.EndsWith("\n")) message += "\n";
                        message += sms.SentTime.ToString() + "\n";
                        message += sms.ReceivedTime.ToString() + "\n";
                        Move(fileName, sent, delivered, message);
                        break;
                    case "List":
                        // The lock matches the one ProcessDelivered takes while it copies and
                        // clears the queue.
                        lock (deliveredQueue) deliveredQueue.AddLast(sms);
                        break;
                    case "CSV":
                        lock (deliveredQueue) deliveredQueue.AddLast(sms);
                        break;
                    case "XML": break;
                }
            }
            catch (Exception ex)
            {
                Log($"Exception @ onMessageDeliveredToNetwork: {ex.Message}");
                LogLow($"StackTrace @ onMessageDeliveredToNetwork: {ex.StackTrace}");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Records a failed delivery. Simple and Verbose files move from sent to failed at once,
        /// while List and CSV reports are queued for ProcessFailed.
        /// </summary>
        public override bool OnMessageDeliveryToNetworkFailed(OzApplicationSMS sms)
        {
            Log("onMessageDeliveryFailed (" + sms.CallbackId + "): " + sms.MessageData);
            string fileName = "";
            try
            {
                switch (fileFormat)
                {
                    case "Simple":
                        // Simple: the name is rebuilt from the receiver in the same way
                        // ProcessFile's sent copy was named.
                        fileName = fileName + FileNameOf(sms.Receiver);
                        string messageSn = sms.MessageData + "\n";
                        Move(fileName, sent, failed, messageSn);
                        break;
                    case "Verbose":
                        fileName = fileName + sms.MessageId + ".sms";
                        string messageVer = sms.Sender + "\n";
                        messageVer += sms.Receiver + "\n";
                        messageVer += sms.MessageData;
                        // As for deliveries, the time lines are kept on their own lines even when
                        // the text has no final newline.
                        if (!messageVer.EndsWith("\n")) messageVer += "\n";
                        messageVer += sms.SentTime.ToString() + "\n";
                        messageVer += sms.ReceivedTime.ToString() + "\n";
                        Move(fileName, sent, failed, messageVer);
                        break;
                    case "List":
                        // Uses the same lock as ProcessFailed.
                        lock (failedQueue) failedQueue.AddLast(sms);
                        break;
                    case "CSV":
                        lock (failedQueue) failedQueue.AddLast(sms);
                        break;
                    case "XML": break;
                }
            }
            catch (Exception ex)
            {
                Log($"Exception @ onMessageDeliveryFailed: {ex.Message}");
                LogLow($"StackTrace @ onMessageDeliveryFailed: {ex.StackTrace}");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Creates the marker file "name.extension" in the folder with a STOR request that writes
        /// no content. Errors are only logged, so processing goes on without a marker.
        /// </summary>
        private void LockFile(string fileName, string directory, string extension)
        {
            string url = "";
            try
            {
                url = "ftp://" + (ftpAddress + ":" + ftpPort + "/" + directory + "/" + fileName + "." + extension).Replace("//", "/");
                FtpWebRequest ftpRequest = (FtpWebRequest)WebRequest.Create(new Uri(url));
                ftpRequest.Method = "STOR";
                ftpRequest.UseBinary = false;
                ftpRequest.Credentials = new NetworkCredential(ftpUsername, ftpPassword);

                using (StreamReader sr = new StreamReader(((FtpWebResponse)ftpRequest.GetResponse()).GetResponseStream(), FileEncoding))
                {
                    sr.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                Log($"Exception @ lockFile({url}): {ex.Message}");
                LogLow($"StackTrace @ lockFile({url}): {ex.StackTrace}");
            }
        }

        /// <summary>
        /// Deletes the marker with DELE. Errors are only logged, and a marker that stays behind
        /// keeps its file out of later listings.
        /// </summary>
        private void UnlockFile(string fileName, string directory, string extension)
        {
            string url = "";
            try
            {
                url = "ftp://" + (ftpAddress + ":" + ftpPort + "/" + directory + "/" + fileName + "." + extension).Replace("//", "/");
                FtpWebRequest ftpRequest = (FtpWebRequest)WebRequest.Create(new Uri(url));
                ftpRequest.Method = "DELE";
                ftpRequest.UseBinary = false;
                ftpRequest.Credentials = new NetworkCredential(ftpUsername, ftpPassword);

                using (StreamReader sr = new StreamReader(((FtpWebResponse)ftpRequest.GetResponse()).GetResponseStream(), FileEncoding))
                {
                    sr.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                Log($"Exception @ unlockFile({url}): {ex.Message}");
                LogLow($"StackTrace @ unlockFile({url}): {ex.StackTrace}");
            }
        }

        /// <summary>
        /// Returns false when the upload did not complete.
        /// </summary>
        private bool Upload(string fileName, string directory, string content, bool append)
        {
            string url = "";
            try
            {
                url = "ftp://" + (ftpAddress + ":" + ftpPort + "/" + directory + "/" + fileName).Replace("//", "/");
                FtpWebRequest ftpRequest = (FtpWebRequest)WebRequest.Create(new Uri(url));
                ftpRequest.Credentials = new NetworkCredential(ftpUsername, ftpPassword);

                // APPE adds to the end of an existing file, and STOR creates or replaces it.
                ftpRequest.Method = (append ? "APPE" : "STOR");

                if (proxyUse)
                {
                    WebProxy proxy = new WebProxy(proxyAddress);
                    proxy.Credentials = new NetworkCredential(proxyUsername, proxyPassword);
                    ftpRequest.Proxy = proxy;
                }
                ftpRequest.UsePassive = true;
                // Content is encoded with FileEncoding, and ContentLength counts bytes, not
                // characters. For example, "é" is two bytes in UTF-8.
                byte[] bytes = FileEncoding.GetBytes(content);
                ftpRequest.KeepAlive = false;
                // UseBinary false selects FTP ASCII transfer mode, in which the server may convert
                // line endings.
                ftpRequest.UseBinary = false;
                ftpRequest.ContentLength = bytes.Length;

                var requestStream = ftpRequest.GetRequestStream();
                requestStream.Write(bytes, 0, bytes.Length);
                requestStream.Close();
                ((FtpWebResponse)ftpRequest.GetResponse()).Close();
                // True is returned only after the server has answered the upload.
                return true;
            }
            catch (Exception ex)
            {
                Log($"Exception @ Upload({url}): {ex.Message}");
                LogLow($"StackTrace @ Upload({url}): {ex.StackTrace}");
                return false;
            }
        }

        /// <summary>
        /// Removes one file with DELE. Failures are only logged and not reported, so callers carry
        /// on either way.
        /// </summary>
        private void Delete(string fileName, string directory)
        {
            string url = "";
            try
            {
                url = "ftp://" + (ftpAddress + ":" + ftpPort + "/" + directory + "/" + fileName).Replace("//", "/");
                FtpWebRequest requestFtp = (FtpWebRequest)WebRequest.Create(new Uri(url));
                requestFtp.Method = "DELE";
                requestFtp.KeepAlive = false;
                requestFtp.UseBinary = false;
                requestFtp.Credentials = new NetworkCredential(ftpUsername, ftpPassword);

                if (proxyUse)
                {
                    WebProxy proxy = new WebProxy(proxyAddress);
                    proxy.Credentials = new NetworkCredential(proxyUsername, proxyPassword);
                    requestFtp.Proxy = proxy;
                }
                _ = (FtpWebResponse)requestFtp.GetResponse();
            }
            catch (Exception ex)
            {
                Log($"Exception @ Delete({url}): {ex.Message}");
                LogLow($"StackTrace @ Delete({url}): {ex.StackTrace}");
            }
        }

        /// <summary>
        /// Keeps the same name in the target folder.
        /// </summary>
        private void Move(string fileName, string from, string to, string sms)
        {
            Move(fileName, from, to, sms, fileName);
        }

        /// <summary>
        /// The file is not copied on the server. The given text is written into the target folder
        /// and the source is deleted only when that upload succeeded, so after a failed upload the
        /// source stays in place.
        /// </summary>
        private void Move(string fileName, string from, string to, string sms, string newfileName)
        {
            try
            {
                // The ".lock" marker in the target folder, named after the source file, hides that
                // name from listings of the target while it is being written.
                LockFile(fileName, to, "lock");
                bool uploaded = Upload(newfileName, to, sms, false);
                UnlockFile(fileName, to, "lock");
                if (uploaded) Delete(fileName, from);
            }
            catch (Exception ex)
            {
                Log($"Exception @ Move(): {ex.Message}");
                LogLow($"StackTrace @ Move(): {ex.StackTrace}");
            }
        }

        private string Download(string fileName, string directory)
        {
            string url = "";
            try
            {
                url = "ftp://" + (ftpAddress + ":" + ftpPort + "/" + directory + "/" + fileName).Replace("//", "/");
                FtpWebRequest requestFtp = (FtpWebRequest)WebRequest.Create(new Uri(url));
                // RETR in ASCII mode, decoded with FileEncoding.
                requestFtp.Method = "RETR";
                requestFtp.KeepAlive = false;
                requestFtp.UseBinary = false;
                requestFtp.Credentials = new NetworkCredential(ftpUsername, ftpPassword);

                if (proxyUse)
                {
                    WebProxy proxy = new WebProxy(proxyAddress);
                    proxy.Credentials = new NetworkCredential(proxyUsername, proxyPassword);
                    requestFtp.Proxy = proxy;
                }

                // A failed download is logged and returns null, so callers can tell it apart
                // from empty content instead of handling an exception.
                using (FtpWebResponse response = (FtpWebResponse)requestFtp.GetResponse())
                using (StreamReader sourceStream = new StreamReader(response.GetResponseStream(), FileEncoding))
                    return sourceStream.ReadToEnd();
            }
            catch (Exception ex)
            {
                Log($"Exception @ Download({url}): {ex.Message}");
                LogLow($"StackTrace @ Download({url}): {ex.StackTrace}");
                return null;
            }
        }

        /// <summary>
        /// Lists bare file names in a folder with NLST, leaving out files that have a marker beside
        /// them and the markers themselves.
        /// </summary>
        private IEnumerable<string> GetFileList(string directory)
        {
            LinkedList<string> lines = new LinkedList<string>();
            string url = "";
            try
            {
                url = "ftp://" + (ftpAddress + ":" + ftpPort + "/" + directory).Replace("//", "/");
                Log($"Listing directory: {url}");
                FtpWebRequest ftpRequest = (FtpWebRequest)WebRequest.Create(new Uri(url));

                if (proxyUse)
                {
                    WebProxy proxy = new WebProxy(proxyAddress);
                    proxy.Credentials = new NetworkCredential(proxyUsername, proxyPassword);
                    ftpRequest.Proxy = proxy;
                }
                ftpRequest.UseBinary = true;
                ftpRequest.KeepAlive = false;

                ftpRequest.Credentials = new NetworkCredential(ftpUsername, ftpPassword);
                ftpRequest.Method = "NLST";

                using (WebResponse response = ftpRequest.GetResponse())
                {
                    using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    {
                        // Read each line
                        string line = reader.ReadLine();
                        while (line != null)
                        {
                            // Everything up to the last '/' is cut, so an entry such as
                            // "/outbox/+3620" becomes "+3620".
                            lines.AddLast(line.Substring(line.LastIndexOf('/') + 1));
                            line = reader.ReadLine();
                        }
                    }
                }

                // Remove locked files
                LinkedList<string> locked = new LinkedList<string>();
                // A name with a .lock, .lck or .sending companion is collected once for each
                // companion it has.
                foreach (string fileName in lines)
                {
                    if (lines.Contains(fileName + ".lock")) locked.AddLast(fileName);
                    if (lines.Contains(fileName + ".lck")) locked.AddLast(fileName);
                    if (lines.Contains(fileName + ".sending")) locked.AddLast(fileName);
                }

                foreach (string fileName in locked)
                {
                    // The file and all of its markers leave the list. A marker whose base file is
                    // not listed stays. For example, "a", "a.sending" and "b.lock" give just
                    // "b.lock".
                    if (lines.Contains(fileName)) lines.Remove(fileName);
                    if (lines.Contains(fileName + ".lock")) lines.Remove(fileName + ".lock");
                    if (lines.Contains(fileName + ".lck")) lines.Remove(fileName + ".lck");
                    if (lines.Contains(fileName + ".sending")) lines.Remove(fileName + ".sending");
                }

                // The returned list is never null, so callers can iterate it directly.
                return lines;
            }
            catch (Exception ex)
            {
                Log($"Exception @ GetFileList({url}): {ex.Message}");
                LogLow($"StackTrace @ GetFileList({url}): {ex.StackTrace}");
                // After an error, the names read so far are returned without marker filtering, or
                // an empty list if nothing was read.
                return lines;
            }
        }

        private void Log(string message)
        {
            // Ordinary messages are logged only when message logging is enabled on the server.
            if (SmsServer.CanLogMsgs) SmsServer.Log(message);
        }

        private void LogLow(string message)
        {
            // Stack traces go through here, so they appear only when communication logging is
            // enabled.
            if (SmsServer.CanLogComm) SmsServer.Log(message);
        }

        private static string Bool2String(bool b)
        {
            // Produces the checkbox values the settings form uses.
            if (!b) return "off";
            else return "on";
        }
        private static bool String2Bool(string s)
        {
            // Only the exact lower-case "on" is true. "ON" or "true" give false.
            return s == "on";
        }

        private static string FileNameOf(string name)
        {
            // A null name gives an empty file name.
            if (name == null) return "";
            // Replaces '/', '\\' and '%' with '_' so that the value stays one segment of the URL.
            // For example, "+36/20" becomes "+36_20". A name made only of dots, such as "..",
            // becomes "__", while "..x" stays as it is.
            string result = name.Replace('/', '_').Replace('\\', '_').Replace('%', '_');
            if (result.Trim('.').Length == 0) result = result.Replace('.', '_');
            return result;
        }

        private static string GetString(object o)
        {
            if (o == null) return "";
            // A non-string value throws InvalidCastException here.
            return (string)o;
        }

        /// <summary>
        /// Converts a string to an int if possible, otherwise returns the defaul num value.
        /// </summary>
        /// <param name="s">String to Convert.</param>
        /// <param name="def">Default value if parsing is not possible.</param>
        /// <returns>Converted integer or a default value.</returns>
        private static int String2Int(string s, int def)
        {
            // GetString turns null into "", which int.Parse rejects, so null also gives def. For
            // example, String2Int("45", 30) gives 45, and String2Int("4.5", 30) gives 30.
            try { return int.Parse(GetString(s)); }
            catch { return def; }
        }
    }
}
