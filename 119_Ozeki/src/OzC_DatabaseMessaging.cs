/*
 * Connects a messaging service to a pair of database tables through configurable SQL templates. On
 * each poll, PollSend checks the link and runs the configured SELECT. It turns each returned row,
 * up to a cap, into an outgoing message and marks those rows with UPDATE statements batched 30 at
 * a time. The messages go out only when their batch reports success. Incoming messages are queued
 * and written with the configured INSERT; while the link is down they wait in a postponed queue
 * that DBConnEstablished drains on reconnect. Submit and delivery reports rewrite the source row
 * through per-event UPDATE templates whose $keywords are filled from the message, all over the one
 * owned link that PerformConnect builds and PerformDisconnect tears down.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using System.IO;
using System.Linq;
using System.Text;
using System.Data.Common;

namespace Ozeki
{
    /// <summary>
    /// The overrides below fix the persistence, file logging and report flags. The instance's own
    /// state is the owned database link, the failed-query manager, the daily SQL log writer, the
    /// timing markers and the one-time polling-log flag.
    /// </summary>
    [OzA_NiceTypeName(
        "SQL messaging",
        ShortName = "SQL messaging",
        LCFrist = "SQL messaging")]
    [OzA_Icon(
        "SQL_SMS_TypeIcon.svg")]
    [OzA_Description(
        Description = "Use any database server such as MS SQL, Oracle, MySQL  to send and receive messages. Ozeki will connect  to your database server and it will use to database tables: one for sending messages, and one for receiving messages",
        Description100 = "With the help of this option you can use a database server such as MS SQL, Oracle or MySQL, to send and receive SMS messages.",
        DescriptionTitle = "Application interfaces",
        Order = 11)]
    [OzA_FormHeader(
        DescriptionLabel = "Setup SQL queries to use for sending and receiving messages")]
    [System.Runtime.Serialization.DataContract(Namespace = "OzekiNG.User", Name = "OzC_DatabaseMessaging")]
    public class OzC_DatabaseMessaging : OzC_Poll, IOzSMSApplication, IOzMonitored
    {
        /// <summary>
        /// Handle of the scheduled periodic reconnect, or null when none is scheduled;
        /// disableRecconnect and enableReconnect both key off that null.
        /// </summary>
        private OzHeartBeatEntry _hbeReconnect;

        /// <summary>
        /// Reused across tab requests as long as it is not disposed; loadSQLConsole swaps its
        /// content when the link connects or disconnects.
        /// </summary>
        OzGPC_Container _sqlConsoleContainer;

        /// <summary>
        /// Created at init and handed to every new link and to the Failed tab; it is disposed only
        /// in SafeDispose, so it outlives periodic reconnects.
        /// </summary>
        private OzDatabaseFailedQueryManager _failedQueryManager;

        #region STOPPER

        /// <summary>
        /// Tick count at the previous readStopper call. Environment.TickCount wraps, but unchecked
        /// int subtraction still gives the right elapsed milliseconds for intervals below about
        /// 24.8 days.
        /// </summary>
        int lasttick;
        /// <summary>
        /// When true, the polling and update-sending paths log elapsed times from readStopper;
        /// initStopper resets it to false.
        /// </summary>
        bool debugTime;
        /// <summary>
        /// Reference tick per marker: the first readStopper call with a marker stores the tick, and
        /// the next call reports the difference and moves the reference forward.
        /// </summary>
        Dictionary<string, int> _timeMarkers;

        #endregion

        /// <summary>
        /// Day of the currently open daily SQL file; a date earlier than today makes writeDailySQL
        /// reopen, which rolls logging over to a new file after midnight.
        /// </summary>
        DateTime logFileDate;
        /// <summary>
        /// Writer for the daily SQL file; openLogFile closes the old one before replacing it.
        /// </summary>
        StreamWriter sw;
        /// <summary>
        /// False until a file opens and again after an open failure, which makes writeDailySQL
        /// retry the open on its next call.
        /// </summary>
        bool logFileOpened;

        /// <summary>
        /// Fixed positions in the polling SELECT result: 0 id, 1 sender, 2 recipient, 3 text, 4
        /// content type, 5 preferred route. The SELECT must list its columns in this order, and
        /// verifySQLResult insists on at least the first four.
        /// </summary>
        private const int ColPosMessageID = 0;
        private const int ColPosOriginator = 1;
        private const int ColPosRecipient = 2;
        private const int ColPosMessageData = 3;
        private const int ColPosMessageType = 4;
        private const int ColPosPreferedRoutes = 5;

        /// <summary>
        /// canPoll skips a round when more messages than this are pending on the message thread;
        /// its warning repeats 1000 as literal text, so both must change together.
        /// </summary>
        private const int maxNumMsgSending = 1000;

        private OzC_Database _DbConn;

        #region properties
        /// <summary>
        /// Soft cast that yields null when Config is of another type, whereas ConfigOfDBConnection
        /// below uses a hard cast that throws InvalidCastException instead.
        /// </summary>
        private OzConf_C_DatabaseMessaging ConfigOfImpl
        {
            get
            {
                return Config as OzConf_C_DatabaseMessaging;
            }
        }

        /// <summary>
        /// Exposed on the General tab of the configuration form; it reads the same Config object as
        /// ConfigOfImpl.
        /// </summary>
        [OzA_Form("Config", TabPage = "General")]
        public OzConf_C_DatabaseMessaging ConfigOfDBConnection
        {
            get
            {
                return (OzConf_C_DatabaseMessaging)Config;
            }
        }

        #region CONFIG CHANGE & CREATION
        /// <summary>
        /// New instances start with messaging-event logging switched on.
        /// </summary>
        protected override void CreateDefaultConfig()
        {
            Config = new OzConf_C_DatabaseMessaging();
            Config.CanLogMessagingEvents = true;
        }
        #endregion CONFIG CHANGE & CREATION
        #endregion properties

        #region VIRTUAL FUNCTIONS

        public override OzPersistanceType IsPersistent()
        {
            return OzPersistanceType.Restart;
        }

        protected override bool IsLogToFile()
        {
            return true;
        }

        /// <summary>
        /// Submit reports are requested so that ProcessSubmitAccepted and ProcessSubmitRejected
        /// have events to turn into UPDATE statements.
        /// </summary>
        public override bool IsSubmitReportRequested()
        {
            return true;
        }

        /// <summary>
        /// Delivery reports are requested in report-only mode, which feeds ProcessDelivered and
        /// ProcessUndelivered.
        /// </summary>
        public override OzDeliveryReportMethod IsDeliveryReportRequested()
        {
            return OzDeliveryReportMethod.ReportOnly;
        }

        public override string CreateName(Type t)
        {
            return OzManagedItem_NameMaker.CreateNameByType(t, this);
        }

        #endregion VIRTUAL FUNCTIONS

        #region beginning and end of life

        /// <summary>
        /// Adds this connection's capability objects on top of the base set; the link's own
        /// keep-connection power is switched off separately in PerformConnect.
        /// </summary>
        protected override void CreatePowers()
        {
            base.CreatePowers();
            CreatePower(typeof(OzPowerEventLog));
            CreatePower(typeof(OzPowerFolderListNice));
            CreatePower(typeof(OzPowerMessaging_MPM));
            CreatePower(typeof(OzPowerMessaging_Odometer));
            CreatePower(typeof(OzPowerMessaging_SourcesDestinations));
            CreatePower(typeof(OzPowerKeepConnection));
            CreatePower(typeof(OzPowerUninstall));
        }

        #endregion beginning and end of life

        /// <summary>
        /// Disconnects first so that the link is unhooked and disposed before the failed-query
        /// manager it holds is disposed; the base teardown runs last.
        /// </summary>
        protected override void SafeDispose()
        {
            PerformDisconnect();
            disposeFailedQueryManager();
            base.SafeDispose();
        }

        /// <summary>
        /// Resets the stopper and its markers
        /// </summary>
        private void initStopper()
        {
            // Replacing the dictionary forgets every open marker, so the next readStopper call
            // with a marker only stores a reference point.
            _timeMarkers = new Dictionary<string, int>();
            lasttick = Environment.TickCount; //reset it from zero to ticks
            debugTime = false;
        }

        /// <summary>
        /// Reads the stopper
        /// </summary>
        /// <param name="marker">If marker is given, then the function tries to measure quality of given marker</param>
        private string readStopper(string marker = null)
        {
            var sb = new StringBuilder();
            int nowtick = Environment.TickCount;
            // Example: with lasttick 5000 and nowtick 5230, the text reads 230ms and lasttick
            // becomes 5230. Each call therefore measures from the previous call, whatever its
            // marker.
            int sincelast = nowtick - lasttick;
            lasttick = nowtick;
            sb.Append("Time since last measurement: ");
            sb.Append(sincelast);
            sb.Append("ms.");

            if (string.IsNullOrEmpty(marker)) return sb.ToString();

            if (_timeMarkers.ContainsKey(marker)) //it contains mark, measure it
            {
                // Example: a marker stored at 4000 and read at 5230 reports 1230ms and is moved to
                // 5230, ready for the next pair of calls.
                int before = _timeMarkers[marker];
                int measured = nowtick - before;
                _timeMarkers[marker] = nowtick; //set mark to reference frame
                sb.Append(" Measurement of ");
                sb.Append(marker);
                sb.Append(": ");
                sb.Append(measured);
                sb.Append("ms");
            }
            else _timeMarkers.Add(marker, nowtick); //set mark to reference frame

            return sb.ToString();
        }

        private void initTextLogFile()
        {
            // Setting yesterday's date makes the first writeDailySQL call open today's file.
            logFileDate = DateTime.Now.AddDays(-1).Date;
            logFileOpened = false;
        }

        protected void writeDailySQL(string sqlToExecute)
        {
            // Appends each executed statement to a per-day file when the daily log option is on.
            // The file is opened when the day has changed or nothing is open; for example, a call
            // at 00:01 after a write at 23:59 sees yesterday's date and switches files.
            if (!ConfigOfImpl.UseDailyTxtLog)
                return;
            if (logFileDate.Date < DateTime.Now.Date ||
                !logFileOpened
                )
            {
                openLogFile();
            }

            // If the open failed, the statement is not written; openLogFile has already logged
            // why.
            if (!logFileOpened)
                return;

            try
            {
                // A terminating semicolon keeps statements separated in the file: UPDATE x is
                // written as UPDATE x;.
                if (!sqlToExecute.EndsWith(";"))
                    sqlToExecute += ";";
                sw.WriteLine(sqlToExecute);
                sw.Flush();
            }
            catch (Exception ex)
            {
                OzLogger.Log(M.LogSource, LogLevel.Error, "Cannot write log entry to SQL daily log file '" + sqlToExecute + "'" + ex.Message);
                // Reopening after a write error replaces the writer so that later calls get a
                // fresh one; the statement that failed is not written again.
                openLogFile();
            }
        }

        private void openLogFile()
        {
            // Files live under DataDir/DailyLog and are named messages_ plus yyMMdd plus .sql.
            // They are opened for append in UTF-16 (Encoding.Unicode), so reopening on the same
            // day continues the same file.
            string directoryToLogTo = Path.Combine(DataDir, "DailyLog");
            string directoryCreationError;
            if (!ZenbeNex.CreateDirIfNe(directoryToLogTo, out directoryCreationError))
            {
                OzLogger.Log(M.LogSource, LogLevel.Error, "Cannot create directory for logging SQL commands '" + directoryToLogTo + "'" + directoryCreationError);
                logFileOpened = false;
                return;
            }
            string fileToLogTo = Path.Combine(directoryToLogTo, "messages_" + DateTime.Now.Date.ToString("yyMMdd") + ".sql");
            try
            {
                // The date is recorded before the open. On failure logFileOpened stays false, so
                // writeDailySQL keeps retrying on each call.
                logFileDate = DateTime.Now.Date;
                //store last commands into file
                if (sw != null)
                {
                    // The previous writer is closed before the new one replaces it; a close error
                    // is ignored so that it cannot block the switch.
                    try { sw.Close(); }
                    catch { }
                }
                sw = new StreamWriter(fileToLogTo, true, System.Text.Encoding.Unicode);
                logFileOpened = true;
            }
            catch (Exception ex)
            {
                OzLogger.Log(M.LogSource, LogLevel.Error, "Cannot log SQL commands into file. '" + fileToLogTo + "'" + ex.Message);
                logFileOpened = false;
            }
        }


        #region CONNECTION HANDLING

        /// <summary>
        /// The owned link built by createDatabaseConnection. It is null before connecting and after
        /// disconnecting, which loadSQLConsole and IsDatabaseReady check.
        /// </summary>
        public OzC_Database DbConn
        {
            get
            {
                return _DbConn;
            }

            set
            {
                _DbConn = value;
            }
        }

        /// <summary>
        /// Any existing schedule is removed first so that repeated connects never leave two timers,
        /// and nothing is scheduled when the option is off. Otherwise performReconnect is scheduled
        /// after ReconnectInterval hours (24 gives one day), and each reconnect's own
        /// PerformConnect schedules the next one.
        /// </summary>
        private void enableReconnect()
        {
            if (_hbeReconnect != null)
            {
                disableRecconnect();
            }

            if (!ConfigOfDBConnection.UsePeriodicReconnects)
                return;

            // The interval is read in whole hours and converted with TimeSpan.FromHours.
            int hours = ConfigOfDBConnection.ReconnectInterval;

            OzLogger.Log(M.LogSource, LogLevel.Information,
                "Database periodic reconnection is scheduled to take place after " + 
                ConfigOfDBConnection.ReconnectInterval.ToString() + " hours.");

            _hbeReconnect = OzFeatureBackground.Instance.BackgroundThreadCPUAsync.Schedule(
                "OzC_DatabaseMessaging/enableReconnect", performReconnect, TimeSpan.FromHours(hours), false);
        }
        
        /// <summary>
        /// Returns early when nothing is scheduled, so it can be called repeatedly, as
        /// PerformDisconnect and enableReconnect both do.
        /// </summary>
        private void disableRecconnect()
        {
            if (_hbeReconnect == null)
                return;
            OzFeatureBackground.Instance.BackgroundThreadCPUAsync.Unschedule(_hbeReconnect);
            _hbeReconnect = null;
        }

        /// <summary>
        /// Full teardown and rebuild: PerformDisconnect unschedules this timer and disposes the
        /// link, and PerformConnect creates a new link and schedules the next reconnect.
        /// </summary>
        private void performReconnect()
        {
            OzLogger.Log(M.LogSource, LogLevel.Information,
                "Database periodic reconnection is enabled on the config form. " + 
                ConfigOfDBConnection.ReconnectInterval.ToString() + 
                " hours have passed. Attempting to free up resources and reconnect database.");
            PerformDisconnect();
            PerformConnect();
        }

        /// <summary>
        /// The container is created once and reused while not disposed; each GetTabs call wraps it
        /// in a new tab page.
        /// </summary>
        protected OzProvidedTabPage createSQLConsole()
        {
            if (_sqlConsoleContainer == null || _sqlConsoleContainer.IsDisposed)
            {
                _sqlConsoleContainer = new OzGPC_Container();
                _sqlConsoleContainer.CSS.Box.Width = "100%";
                _sqlConsoleContainer.CSSUpdate();
            }
            loadSQLConsole();
            
            var td = new OzProvidedTabPage("SQL", _sqlConsoleContainer, "databases_top_menu.svg",
                OzVisibility.Visible, "OzGreenControlButton OzControlButton", true);
            return td;
        }

        /// <summary>
        /// Shows a hint label while no link exists and the link's own test panel otherwise. It runs
        /// on the connect and disconnect events so that the tab follows the link state.
        /// </summary>
        private void loadSQLConsole()
        {
            if (_sqlConsoleContainer == null || _sqlConsoleContainer.IsDisposed)
                return;

            if (DbConn == null)
            {
                _sqlConsoleContainer.Content = new OzGPC_Label("No database is connected yet. Please setup your database connection first.");
                _sqlConsoleContainer.Refresh();
                return;
            }

            setupSQLTemplates();
            OzGPC testGPC = DbConn.GetTestGPC();
            _sqlConsoleContainer.Content = testGPC;
            _sqlConsoleContainer.Refresh();
        }

        /// <summary>
        /// Defaults are seeded only when the link's saved query list is empty, so they are added
        /// once per link rather than on every load.
        /// </summary>
        private void setupSQLTemplates()
        {
            if (DbConn == null)
                return;

            if (DbConn.SavedQueryManager.Count > 0)
                return;

            fillSQLTemplates(DbConn.SavedQueryManager);
        }

        /// <summary>
        /// Default console queries for the inbound and outbound tables, including a sample INSERT
        /// that sets the outbound status column to send. The method is virtual so a subclass can
        /// seed templates in its own SQL dialect.
        /// </summary>
        protected virtual void fillSQLTemplates(OzSQLTemplate_Manager lastSQLCommands)
        {
            lastSQLCommands.AddTemplate(@"SELECT * FROM ozekimessagein;");
            lastSQLCommands.AddTemplate(@"CREATE TABLE ozekimessagein (
id int(11) NOT NULL auto_increment,
sender varchar(30) default NULL,
receiver varchar(30) default NULL,
msg text default NULL,
senttime varchar(100) default NULL,
receivedtime varchar(100) default NULL,
operator varchar(100) default NULL,
msgtype varchar(160) default NULL,
reference varchar(100) default NULL,
PRIMARY KEY(id)
) charset = utf8;
            ALTER TABLE ozekimessagein ADD INDEX(id);");

            lastSQLCommands.AddTemplate(@"CREATE TABLE ozekimessageout(
            id int(11) NOT NULL auto_increment,
            sender varchar(30) default NULL,
            receiver varchar(30) default NULL,
            msg text default NULL,
            senttime varchar(100) default NULL,
            receivedtime varchar(100) default NULL,
            reference varchar(100) default NULL,
            status varchar(20) default NULL,
            msgtype varchar(160) default NULL,
            operator varchar(100) default NULL,
            errormsg varchar(250) default NULL,
            PRIMARY KEY(id)
            ) charset = utf8; 
ALTER TABLE ozekimessageout ADD INDEX (id); ");

            lastSQLCommands.AddTemplate(@"INSERT INTO ozekimessageout (receiver, msg, status) VALUES ('+36200000000', 'test', 'send');");
            lastSQLCommands.AddTemplate(@"DELETE FROM ozekimessagein;");
            lastSQLCommands.AddTemplate(@"SHOW TABLES;");
        }

        /// <summary>
        /// Disposes any previous link, then instantiates the configured database type through
        /// Activator.CreateInstance, which needs a public parameterless constructor. The new link
        /// gets this instance's DB settings, a name made of this one's name plus _link, this log
        /// source, and the shared failed-query manager. The link is started before that manager is
        /// assigned.
        /// </summary>
        private OzC_Database createDatabaseConnection()
        {
            disposeDatabaseConnection();
            var retConn = Activator.CreateInstance(ConfigOfDBConnection.DBType) as OzC_Database;
            retConn.ConfigOfDBConnection.Name = Name + "_link";
            retConn.ConfigOfDBConnection.DB = ConfigOfDBConnection.DB;
            // Fail-safe execution is forced on for the link regardless of what the form holds.
            retConn.ConfigOfDBConnection.DB.EnableFailSafeExecution = true;
            retConn.Name = retConn.ConfigOfDBConnection.Name;
            retConn.M.LogSource = M.LogSource;
            retConn.IsLoggingInitDisabled = true;
            retConn.Start();
            retConn.FailedQueryManager = _failedQueryManager;
            return retConn;
        }

        /// <summary>
        /// The link is built and registered, its keep-alive power disabled, and its handlers
        /// attached before Connect is called, so the connected event reaches DbConn_OnConnected.
        /// When the link is already connected no event will come, so DBConnEstablished runs
        /// directly. The reconnect timer and the subclass hook follow, and the base call marks this
        /// connection Connected last.
        /// </summary>
        protected sealed override void PerformConnect()
        {
            firstPollingAfterConnect = true;
            DbConn = createDatabaseConnection();
            if (DbConn == null)
            {
                OzLogger.Log(M.LogSource, LogLevel.Error, "No database connection is configured. Cannot connect database messaging.");
                Disconnect("");
                return;
            }
            // Incremented here and decremented in PerformDisconnect; the two must stay paired.
            DbConn.ActiveUsers++;
            OzConnectionManager.Instance.ConstraintProtectedItems.AddProtectedModifiableItem(DbConn);
            var kcPower = DbConn.PowerHost.GetPower<OzPowerKeepConnection>();
            if (kcPower != null)
            {
                // Ozeki creates and Managed DataBase connection, it will keep it self on an connection state, no need to have an power for that
                kcPower.KeepConnectionConfig.KeepalivePingsEnabled = false;
                kcPower.KeepConnectionConfig.KeepConnectionEnabled = false;
            }
            // The -= in PerformDisconnect builds an equal delegate (same method, same target), so
            // removal finds this subscription.
            DbConn.OnConnected += new EventHandler<OzConnEventArgs>(DbConn_OnConnected);
            DbConn.OnDisconnected += DbConn_OnDisconnected;
            // Either path ends in DBConnEstablished, which drains the postponed inbox once the
            // link is usable.
            if (DbConn.ConnectionState != OzConnectionState.Connected)
                DbConn.Connect();
            else DBConnEstablished();
            enableReconnect();
            PerformConnect2();
            base.PerformConnect(); // it will mark connection state as Connected
        }
        protected virtual void PerformConnect2() { }

        /// <summary>
        /// Re-arms the one-time polling log and ignores the event unless this connection is meant
        /// to be connected. It then drains postponed messages and refreshes the console. It raises
        /// this connection's own connected event only when the state is not already Connected, so a
        /// link reconnect after base.PerformConnect does not raise it a second time.
        /// </summary>
        private void DbConn_OnConnected(object sender, OzConnEventArgs e)
        {
            firstPollingAfterConnect = true;
            if (DesiredConnectionState != OzConnectionState.Connected)
                return;
            DBConnEstablished();
            loadSQLConsole();
            if (ConnectionState != OzConnectionState.Connected)
                CallOnConnected();
        }

        /// <summary>
        /// Moves every postponed incoming task back into the inbox and processes the inbox
        /// synchronously on the message thread.
        /// </summary>
        private void DBConnEstablished()
        {
            OzLogger.Log(M.LogSource, LogLevel.Information, "Database connection established. " + DbConn);
            // The messages that came while the database was not connected are inserted now.
            var postponed = Msg.Qm.In_Processing_Postponed.Select().Query();
            // Removal happens before re-adding, so a task is never in both queues at once.
            Msg.Qm.In_Processing_Postponed.RemoveWithoutEvent(postponed, false, false);
            Msg.Qm.In.Add(postponed);
            MessageThread.RunJobSync("OzC_DatabaseMessaging/In", processInbox);
        }

        /// <summary>
        /// Appends the SQL console, the Table layout help when a subclass supplies a sample, and
        /// the Failed queries tab after the base tabs.
        /// </summary>
        public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
        {
            List<OzProvidedTabPage> list = base.GetTabs(r);
            OzProvidedTabPage td = createSQLConsole();
            if (td != null)
                list.Add(td);
            td = createHelp();
            if (td != null)
                list.Add(td);
            list.Add(createTabPage_FailedQueries());

            return list;
        }

        /// <summary>
        /// Returns null whenever GetSampleTable gives null, which the version here always does;
        /// GetTabs then leaves the tab out.
        /// </summary>
        protected OzProvidedTabPage createHelp()
        {
            string tableSample = GetSampleTable();
            if (tableSample == null)
                return null;
            var helpContainer = new OzGPC_HtmlRaw("<pre style='width:100%'>" + tableSample + "</pre>");
            var td = new OzProvidedTabPage("Table layout", helpContainer, "databases_top_menu.svg",
                OzVisibility.Visible, "", true);
            return td;
        }

        protected virtual string GetSampleTable()
        {
            return null;
        }

        /// <summary>
        /// Keyed by this connection's ID and created once per load or create.
        /// </summary>
        private void createFailedQueryManager()
        {
            _failedQueryManager = new OzDatabaseFailedQueryManager(ID);
        }

        private void disposeFailedQueryManager()
        {
            if (_failedQueryManager == null)
                return;
            _failedQueryManager.Dispose();
            _failedQueryManager = null;
        }
        /// <summary>
        /// Built from DbConn as it is at that moment, which is null before the first connect.
        /// </summary>
        protected OzProvidedTabPage createTabPage_FailedQueries()
        {
            var gpc = new OzGPC_NavigationPanel_DatabaseQueries(DbConn, _failedQueryManager);
            var td = new OzProvidedTabPage("Failed", gpc, "databases_top_menu.svg",
                OzVisibility.Visible, "", true);
            return td;
        }
        #endregion

        #region PROCESSING OF MESSAGE DELIVERY TASKS

        /// <summary>
        /// Only messages tagged with ID, which createTaskFromSQLSelectResult sets from column 0,
        /// originate from the table, so any other message returns early. The accepted-submit UPDATE
        /// template is then filled from this task and run; the three handlers below follow the same
        /// pattern with their own templates.
        /// </summary>
        public override void ProcessSubmitAccepted(OzMessageDeliveryTask task)
        {
            var metaIDTag = task.Message.Tags.GetTag("ID");
            if (string.IsNullOrEmpty(metaIDTag))
                return;
            OzLogger.Log(M.LogSource, LogLevel.Information, "Message with database ID '" + metaIDTag + "' successfully submitted. " + task.Message.ToString());
            convertTaskIntoSQLAndExecute(task, ConfigOfImpl.SQLUpdateOnSubmitAccepted);
        }

        public override void ProcessSubmitRejected(OzMessageDeliveryTask task)
        {
            var metaIDTag = task.Message.Tags.GetTag("ID");
            if (string.IsNullOrEmpty(metaIDTag))
                return;
            OzLogger.Log(M.LogSource, LogLevel.Warning, "Message with database ID '" + metaIDTag + "' could not be submitted. " + task.Message.ToString());
            convertTaskIntoSQLAndExecute(task, ConfigOfImpl.SQLUpdateOnSubmitRejected);
        }

        public override void ProcessDelivered(OzMessageDeliveryTask task)
        {
            var metaIDTag = task.Message.Tags.GetTag("ID");
            if (string.IsNullOrEmpty(metaIDTag))
                return;
            OzLogger.Log(M.LogSource, LogLevel.Information, "Env with database ID '" + metaIDTag + "' has been successfully delivered. " + task.Message.ToString());
            convertTaskIntoSQLAndExecute(task, ConfigOfImpl.SQLUpdateOnSuccessfulDelivery);
        }

        public override void ProcessUndelivered(OzMessageDeliveryTask task)
        {
            var metaIDTag = task.Message.Tags.GetTag("ID");
            if (string.IsNullOrEmpty(metaIDTag))
                return;
            OzLogger.Log(M.LogSource, LogLevel.Information, "Message with database ID '" + metaIDTag + "' could not be delivered. " + task.Message.ToString());
            convertTaskIntoSQLAndExecute(task, ConfigOfImpl.SQLUpdateOnDeliveryFailure);
        }


        /// <summary>
        /// Shared path for every report and insert. It cleans the template, substitutes the
        /// keywords, writes the result to the daily file, then runs it and waits. Any exception is
        /// logged together with the SQL built so far and is not rethrown, so callers such as the
        /// inbox loop carry on.
        /// </summary>
        private void convertTaskIntoSQLAndExecute(OzMessageDeliveryTask task, string SQLUpdateString)
        {
            string sql = null;
            try
            {
                // Only the template is cleaned, and before substitution, so values taken from the
                // message keep their own newlines and characters.
                var normalizedSqlString = cleanUnicode(SQLUpdateString);
                sql = buildSQLString(normalizedSqlString, task);

                if (string.IsNullOrEmpty(sql))
                {
                    OzLogger.Log(LogSource, LogLevel.Error, "Cannot execute SQL command. The command seems to be empty.");
                    return;
                }
                writeDailySQL(sql);
                var sqlCommand = OzC_Database.CreateSQLCommand(sql);
                sqlCommand.LogSource = M.LogSource;
                DbConn.ExecuteAndWait(sqlCommand);
            }
            catch (Exception e)
            {
                OzLoggerAdvanced.LogException(LogSource, e, "Error during execution sql command: " + sql);
            }
        }

        /// <summary>
        /// Three passes in a fixed order: named keywords, then positional words ($1, $U1 and so
        /// on), then $tagname for every message tag. Because keywords go first, $senttime is
        /// consumed before a tag named senttime could match it.
        /// </summary>
        private string buildSQLString(string inSQLString, OzMessageDeliveryTask task)
        {
            string retStr = replaceStandardKeywords(inSQLString, task);
            retStr = replaceWordsByPosition(retStr, task);
            retStr = replaceTags(retStr, task);
            return retStr;
        }

        /// <summary>
        /// Returns null when the task has no message. Replace matches plain substrings, so a longer
        /// keyword must come before any keyword that is its prefix, as with $operatornames before
        /// $operator and $currentdatetime before $currentdate. In the reverse order, $operatornames
        /// would become the route followed by names. $sender and $receiver fall back to the
        /// connection name when the address is empty, while $fromaddress and $toaddress give the
        /// raw address.
        /// </summary>
        private string replaceStandardKeywords(string inSQLString, OzMessageDeliveryTask task)
        {
            if (task.Message == null)
                return null;
            // provide message as an envelope
            string messageContent = task.Message.Text;
            string messageId = task.Message.Tags.GetTag("ID");
            string currentFormattedTimeStamp = formattedDateTime(OzDateTime.Now);
            string fromAddress = task.Message.FromAddress;
            // Example: a message with no FromAddress but FromConnection set makes $sender and
            // $originator yield that connection name.
            if (string.IsNullOrEmpty(fromAddress))
                fromAddress = task.Message.FromConnection;
            // sender == fromAddress
            string toAddress = task.Message.ToAddress;
            if (string.IsNullOrEmpty(toAddress))
                toAddress = task.Message.ToConnection;
            // An empty string when routing chose no connection, so $operator, $operatornames and
            // $routename are replaced with nothing.
            string rout = task.RoutingResult.ThroughConnectionID == null ? "" : task.RoutingResult.ThroughConnectionID;

            // parse standard keywords
            var replaced = inSQLString.Replace("$id", valueEscape(messageId))
                .Replace("$senttime", formattedDateTime(getSubmitTime(task)))
                .Replace("$messageid", valueEscape(messageId))
                .Replace("$receivedtime", formattedDateTime(getDeliveryTime(task)))
                .Replace("$utcsenttime", formattedDateTime(getSubmitTime(task).ToUniversalTime()))
                .Replace("$utcreceivedtime", formattedDateTime(getDeliveryTime(task).ToUniversalTime()))
                .Replace("$sender", valueEscape(fromAddress))
                .Replace("$originator", valueEscape(fromAddress))
                .Replace("$fromconnection", valueEscape(task.Message.FromConnection))
                .Replace("$fromaddress", valueEscape(task.Message.FromAddress))
                .Replace("$toconnection", valueEscape(task.Message.ToConnection))
                .Replace("$toaddress", valueEscape(task.Message.ToAddress))
                .Replace("$receiver", valueEscape(toAddress))
                .Replace("$recipient", valueEscape(toAddress))
                .Replace("$now", currentFormattedTimeStamp)
                .Replace("$messagetype", valueEscape(task.Message.Tags.GetTag("NG_ContentType") ?? ""))
                .Replace("$operatornames", valueEscape(rout))
                .Replace("$operator", valueEscape(rout))
                .Replace("$subject", valueReplace(messageContent))
                .Replace("$callbackid", valueEscape(getSubmitReference(task)))

                // added for compatibility with existing REST params
                .Replace("$currentdatetime", currentFormattedTimeStamp)
                .Replace("$currentdate", OzDateTime.Now.ToString("yyyy-MM-dd"))
                .Replace("$currenttime", OzDateTime.Now.ToString("HH:mm:ss"))
                .Replace("$routename", valueEscape(rout))
                .Replace("$messagedata", valueReplace(messageContent));
            return replaced;
        }

        /// <summary>
        /// Splits the text on runs of non-word characters and replaces $N followed by a space with
        /// the Nth word (1-based), and $UN with it uppercased. The trailing space is consumed and
        /// keeps $1 from matching inside $12. Example: STOP 42 now gives $1 as STOP, $2 as 42 and
        /// $U3 as NOW.
        /// </summary>
        private string replaceWordsByPosition(string inSQLString, OzMessageDeliveryTask task)
        {
            //parse words
            var r = new Regex(@"\W+");
            // Regex.Split yields an empty first word when the text starts with a separator, so !hi
            // makes $1 empty and $2 hi.
            var arWords = r.Split(task.Message.Text);
            for (int i = 0; i < arWords.Length; ++i)
            {
                // replace word
                inSQLString = inSQLString.Replace("$" + (i + 1).ToString() + " ", valueReplace(arWords[i]));
                // replace word in uppercase
                inSQLString = inSQLString.Replace("$U" + (i + 1).ToString() + " ", valueReplace(arWords[i].ToUpper()));
            }
            return inSQLString;
        }

        /// <summary>
        /// Every tag is substituted as $ followed by its key, case-sensitively. This includes ID
        /// and the column names copied from the polling SELECT, so a column named status is
        /// reachable as $status.
        /// </summary>
        private string replaceTags(string inSQLString, OzMessageDeliveryTask task)
        {
            foreach (KeyValuePair<string, string> kv in task.Message.Tags.GetTagsCopy())
            {
                inSQLString = inSQLString.Replace("$" + kv.Key, valueReplace(kv.Value));
            }
            return inSQLString;
        }

        /// <summary>
        /// Applies up to three configured substitutions to the value, then the database-specific
        /// escaping. Pairs with an empty value, or that OzC_Database.IsEscapeRule matches, are
        /// skipped.
        /// </summary>
        private string valueReplace(string inSQLString)
        {
            replaceKeyValueIn(ref inSQLString, ConfigOfImpl.ReplaceCharacter1);
            replaceKeyValueIn(ref inSQLString, ConfigOfImpl.ReplaceCharacter2);
            replaceKeyValueIn(ref inSQLString, ConfigOfImpl.ReplaceCharacter3);
            return valueEscape(inSQLString);
        }

        /// <summary>
        /// The value escaped by the rule of the connection's database kind, so that a quote in it
        /// cannot end the literal of the template.
        /// </summary>
        private string valueEscape(string value)
        {
            // Null stays null, and String.Replace treats a null replacement as empty, so a missing
            // value simply removes its keyword from the template.
            return value == null ? null : OzC_Database.SQLEscape(value, ConfigOfDBConnection.DB.ConnectionType);
        }

        /// <summary>
        /// Takes the string by ref so that each of the three calls in valueReplace works on the
        /// previous call's output.
        /// </summary>
        private void replaceKeyValueIn(ref string sql, KeyValuePair<string, string> kvp)
        {
            if (string.IsNullOrEmpty(kvp.Value) || OzC_Database.IsEscapeRule(kvp))
                return;
            sql = sql.Replace(kvp.Key, kvp.Value);
        }

        /// <summary>
        /// Uses the submit report's date when one exists and the current time otherwise.
        /// </summary>
        private DateTime getSubmitTime(OzMessageDeliveryTask task)
        {
            if (task.Message.SubmitReport != null)
                return task.Message.SubmitReport.SubmitResultDate;
            return OzDateTime.Now;
        }

        private string getSubmitReference(OzMessageDeliveryTask task)
        {
            if (task.Message.SubmitReport != null)
                return task.Message.SubmitReport.SubmitReference;
            else
                return "";
        }

        /// <summary>
        /// Takes the first delivery report's date from a copy of the list, or the current time when
        /// there are none.
        /// </summary>
        private DateTime getDeliveryTime(OzMessageDeliveryTask task)
        {
            List<OzDeliveryReport> list = task.Message.GetDeliveryReportListCopy();
            
            if (0 < list.Count)
                return list[0].DeliveryDate;
            return OzDateTime.Now;
        }

        /// <summary>
        /// The format comes from the config. A format that throws is logged and falls back to the
        /// culture's default ToString, so building the SQL still completes.
        /// </summary>
        private string formattedDateTime(DateTime DateOfSubmit)
        {
            try
            {
                return DateOfSubmit.ToString(ConfigOfImpl.DateFormatString);
            }
            catch (Exception ex)
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Could not convert date time to SQL ready format. The timestamp is '" + DateOfSubmit.ToString() + "'. The format string provided on the config form is: " + ConfigOfImpl.DateFormatString + ". " + ex.Message);
                // return simple default string on failure
                return DateOfSubmit.ToString();
            }
        }

        /// <summary>
        /// Each control character from U+0000 to U+001F, newlines and tabs included, becomes a
        /// space, so a multi-line template runs as one line. Unless Unicode templates are allowed,
        /// the text also passes through CyneTraStrings.CleanUnicode and non-breaking spaces become
        /// plain spaces.
        /// </summary>
        protected string cleanUnicode(string s)
        {
            var replacedWhitespaces = Regex.Replace(s, "[\x00-\x1f]", " ");
            if (!ConfigOfImpl.AllowUnicodeTemplates)
            {
                replacedWhitespaces = CyneTraStrings.CleanUnicode(replacedWhitespaces);
                replacedWhitespaces = replacedWhitespaces.Replace("\u00A0", " ");
            }

            // Any change is logged as a warning with the original template and its hex form, so
            // the character that was replaced can be found.
            if (s != replacedWhitespaces)
                OzLogger.Log(M.LogSource, LogLevel.Warning,
                    "The SQL template has been modified, because it contained invalid characters. The standard template is '"
                    + s + "':. The hex representation of this template is: '"
                    + CyneTraStrings.ToHexString(s) + "'");
            return replacedWhitespaces;
        }

        #endregion

        #region CONNECTION HANDLING

        /// <summary>
        /// Disconnects, disposes and clears the link. createDatabaseConnection calls it too, so
        /// building a new link always releases the old one first.
        /// </summary>
        private void disposeDatabaseConnection()
        {
            if (DbConn == null)
                return;
            DbConn.Disconnect("");
            DbConn.Dispose();
            DbConn = null;
        }

        /// <summary>
        /// The reconnect timer and the subclass hook are handled even when no link exists. With a
        /// link, ActiveUsers is balanced and both handlers are detached before disposal, so the
        /// link's own Disconnect call does not reach DbConn_OnDisconnected. The base call then
        /// marks this connection Disconnected.
        /// </summary>
        protected sealed override void PerformDisconnect()
        {
            disableRecconnect();
            PerformDisconnect2();
            if (DbConn == null)
            {
                base.PerformDisconnect();
                return;
            }
            // Matches the increment in PerformConnect.
            DbConn.ActiveUsers--;
            DbConn.OnConnected -= new EventHandler<OzConnEventArgs>(DbConn_OnConnected);
            DbConn.OnDisconnected -= DbConn_OnDisconnected;
            disposeDatabaseConnection();
            base.PerformDisconnect(); // it will mark connection state as Disconnected
        }

        protected virtual void PerformDisconnect2() { }

        /// <summary>
        /// A lost link refreshes the console and is passed on as this connection's disconnect.
        /// DbConn can already be null here, hence the check before it is printed.
        /// </summary>
        private void DbConn_OnDisconnected(object sender, OzConnEventArgs e)
        {
            loadSQLConsole();
            OzLogger.Log(M.LogSource, LogLevel.Information, "Database connection lost. " + (DbConn == null ? "" : DbConn.ToString()));
            CallOnDisconnected();
        }

        #endregion

        #region INIT

        /// <summary>
        /// Runs on load and on create: it makes the failed-query manager, resets the stopper and
        /// the daily log state, then calls the subclass hook.
        /// </summary>
        protected sealed override void PerformInitLoadedOrCreated3(OzCreateAction createAction)
        {
            createFailedQueryManager();
            initStopper();
            initTextLogFile();
            PerformInitLoadedOrCreated4(createAction);
        }

        protected virtual void PerformInitLoadedOrCreated4(OzCreateAction createAction) { }

        #endregion INIT

        #region SENDING

        /// <summary>
        /// Set on each connect so that the first polling SELECT afterwards is logged even when the
        /// polling log is off; logPollingQuery clears it.
        /// </summary>
        bool firstPollingAfterConnect;

        /// <summary>
        /// Number of per-row UPDATE statements joined into one database call; 65 rows, for example,
        /// go as 30, 30 and 5.
        /// </summary>
        const int chunkSize = 30;

        /// <summary>
        /// Select [send] from messages in database.
        /// </summary>
        private void sendMessagesFromDatabase()
        {
            // Queue pressure is checked first, so no rows are selected or marked while the queues
            // are full.
            if (!canPoll())
                return;
            if (debugTime) readStopper("POLLING");
            string SQLSelectSendStringEvaluated = cleanUnicode(ConfigOfImpl.SQLSelectSendString);
            logPollingQuery(SQLSelectSendStringEvaluated);
            var selectSQLCommand = OzC_Database.CreateSQLCommand(SQLSelectSendStringEvaluated);
            selectSQLCommand.LogSource = M.LogSource;
            // Blocks until the SELECT finishes; verifySQLResult stops the round on failure, zero
            // rows, or fewer than four columns.
            OzSQLCommand SQLResult = DbConn.ExecuteAndWait(selectSQLCommand);
            if (!verifySQLResult(SQLResult))
                return;
            createTasksAndSend(SQLResult);
            if (debugTime && SQLResult.Results.Length != 0)
                OzLogger.Log(M.LogSource, LogLevel.Information, "Total time of polling and queuing. " + readStopper("POLLING"));
        }

        /// <summary>
        /// Skips the round when more than maxNumMsgSending messages are pending on the message
        /// thread, or when the outbox holds 10000 or more. This differs from CanPoll, which checks
        /// the link and the SELECT template.
        /// </summary>
        protected bool canPoll()
        {
            if (MessageThread.messageCount > maxNumMsgSending)
            {
                OzLogger.Log(M.LogSource, LogLevel.Warning,
                    "Polling round skipped, because more then 1000 messages are waiting to be processed.");
                return false;
            }

            if (Msg.Qm.Out.Count >= 10000)
            {
                OzLogger.Log(M.LogSource, LogLevel.Warning,
                    "Polling round skipped, because the outbox size limit is exceeded."
                    + " Waiting for some messages to be sent, before next polling can take place.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// With the polling log on, every query is logged; otherwise only the first one after a
        /// connect, with a note that later ones are not. Clearing the flag here is what makes the
        /// second case happen once.
        /// </summary>
        private void logPollingQuery(string SQLSelectSendStringEvaluated)
        {
            if (!ConfigOfPolling.PollingEngine.UsePollingLog && !firstPollingAfterConnect)
                return;
            firstPollingAfterConnect = false;
            string additional = "";
            if (!ConfigOfPolling.PollingEngine.UsePollingLog)
                additional = ". No additional SQL polling requests will be written to the log, but polling will take place according to the configuration.";
            OzLogger.Log(M.LogSource, LogLevel.Information, "Polling: " + SQLSelectSendStringEvaluated + additional);
        }

        /// <summary>
        /// Builds every task and its UPDATE first, then runs the updates in chunks, releasing each
        /// chunk's messages only after its update.
        /// </summary>
        private void createTasksAndSend(OzSQLCommand SQL)
        {
            var updateEntries = new List<OzDbMessageUpdateEntry>();
            createUpdateCommandsAndMessageDeliveryTasks(SQL, updateEntries);
            executeUpdateSending(updateEntries);
        }

        /// <summary>
        /// The row count is capped first by the configured per-poll maximum, then by a hard 10000.
        /// Example: 25000 rows with a configured maximum of 15000 give 15000, then 10000 with a
        /// warning. The rows beyond the cap get no UPDATE and stay as they were for the next poll.
        /// </summary>
        private void createUpdateCommandsAndMessageDeliveryTasks(OzSQLCommand SQL, List<OzDbMessageUpdateEntry> updateEntries)
        {
            // calculate number of trial \ we want to run
            int howmany = SQL.Results.Length;
            if (ConfigOfImpl.MaximumNumberOfMessages_ToSendWithOnePoll < howmany)
                howmany = ConfigOfImpl.MaximumNumberOfMessages_ToSendWithOnePoll; // system limit
            if (10000 < howmany)
            {
                OzLogger.Log(M.LogSource, LogLevel.Warning,
                    "Maximum number of records was limited to " + 10000.ToString() +
                    ". Additional messages will be sent in the next round.");
                howmany = 10000;
            }
            // Each row's polling-success UPDATE is built from its own task, so $id and the column
            // tags refer to that row.
            for (int i = 0; i < howmany; ++i)
            {
                OzMessageDeliveryTask task = createTaskFromSQLSelectResult(SQL, i);
                var updateEntry = new OzDbMessageUpdateEntry(
                    buildSQLString(ConfigOfImpl.SQLUpdateOnPollingWasSuccessful, task),
                    task.Message);
                updateEntries.Add(updateEntry);
            }
        }

        /// <summary>
        /// Returns at once for an empty list, which also skips the timing log.
        /// </summary>
        private void executeUpdateSending(List<OzDbMessageUpdateEntry> updateEntries)
        {
            if (updateEntries.Count == 0)
                return;
            if (debugTime)
                readStopper("UPDATESENDING");

            // split the updates to go into batches of chunkSize
            var divided = splitEntries(updateEntries);
            // Each chunk is updated and released on its own, so a failing chunk holds back only
            // its own messages.
            foreach (var part in divided)
            {
                executeUpdateAndSend(part);
            }
            if (debugTime && 0 < updateEntries.Count)
                OzLogger.Log(M.LogSource, LogLevel.Information,
                    "Updated SQL status to sending in the database. " + readStopper("UPDATESENDING"));

        }

        /// <summary>
        /// Joins the chunk's statements with semicolons into one batch and passes the messages in
        /// the same order. It is virtual so a subclass can run them differently.
        /// </summary>
        protected virtual void executeUpdateAndSend(List<OzDbMessageUpdateEntry> part)
        {
            var concatSQL = string.Join(";", part.Select(x => x.SQLString));
            var allMessages = part.Select(x => x.Message).ToArray();
            updateSQLAndSendMessage(concatSQL, allMessages);
        }

        /// <summary>
        /// The statement is logged before it runs, so it appears in the daily file even if it then
        /// fails.
        /// </summary>
        protected void updateSQLAndSendMessage(string updateSQL, OzMessage[] env)
        {
            writeDailySQL(updateSQL); //log sql statement into logfile
            executeUpdateAndSendMessage(updateSQL, env);
        }

        /// <summary>
        /// Returns the list itself as the only chunk when it has at most chunkSize entries.
        /// Otherwise GetRange copies consecutive slices, and the last slice may be shorter.
        /// </summary>
        private List<List<OzDbMessageUpdateEntry>> splitEntries(List<OzDbMessageUpdateEntry> list)
        {
            if (list.Count <= chunkSize)
                return new List<List<OzDbMessageUpdateEntry>>() { list };
            var ret = new List<List<OzDbMessageUpdateEntry>>();
            for (int i = 0; i < list.Count; i += chunkSize)
            {
                ret.Add(list.GetRange(i, Math.Min(chunkSize, list.Count - i)));
            }
            return ret;
        }

        /// <summary>
        /// The messages go out only if the batched UPDATE reports success. On failure none are sent
        /// this round and their rows keep their previous values.
        /// </summary>
        private void executeUpdateAndSendMessage(string updateSQL, OzMessage[] env)
        {
            var updateSQLCommand = OzC_Database.CreateSQLCommand(updateSQL);
            updateSQLCommand.LogSource = M.LogSource;
            var res = DbConn.ExecuteAndWait(updateSQLCommand);
            // Compared with true explicitly, so any other result keeps the messages back.
            if (res.IsSuccess == true)
            {
                foreach (var m in env)
                {
                    Out_UpdatedMessage(m);
                }
            }
        }

        /// <summary>
        /// Called once per released message; the default passes it to Msg.Out.
        /// </summary>
        protected virtual void Out_UpdatedMessage(OzMessage msg)
        {
            Msg.Out(msg);
        }

        /// <summary>
        /// Maps a result row onto a message by fixed position; the fifth and sixth columns are used
        /// only when the SELECT returned them. A six-column row sets ID, sender, recipient, text,
        /// content type and ToConnection, and the message asks for submit and delivery reports.
        /// </summary>
        private OzMessageDeliveryTask createTaskFromSQLSelectResult(OzSQLCommand SQL, int row)
        {
            string[][] results = SQL.Results;
            int cols = SQL.ColumnNames.Length;
            // provide message as an envelope
            OzMessage message = new OzMessage();
            // setup some default values
            message.IsSubmitReportRequested = true;
            message.IsDeliveryReportRequested = true;

            message.Tags.AddTag("ID", results[row][ColPosMessageID]);
            if (ColPosMessageType < cols)
                message.Tags.AddTag("NG_ContentType", results[row][ColPosMessageType]);
            if (ColPosMessageData < cols)
                message.Text = results[row][ColPosMessageData];
            if (ColPosPreferedRoutes < cols)
                message.ToConnection = results[row][ColPosPreferedRoutes];
            if (ColPosOriginator < cols)
                message.FromAddress = results[row][ColPosOriginator];
            if (ColPosRecipient < cols)
                message.ToAddress = results[row][ColPosRecipient];
            // Every column is also added as a tag under its column name, so templates can use $
            // followed by the column name.
            for (int j = 0; j < cols; ++j)
                message.Tags.AddTag(SQL.ColumnNames[j], results[row][j]);

            return new OzMessageDeliveryTask(message);
        }

        /// <summary>
        /// Zero rows return false without a log entry; fewer than four columns is logged as an
        /// error because positions 0 to 3 are required.
        /// </summary>
        private bool verifySQLResult(OzSQLCommand SQL)
        {
            if (SQL.IsSuccess == false)
            {
                OzLogger.Log(M.LogSource, LogLevel.Error, "The SQL statement could not be executed '" + SQL.SQL + "'. " + SQL.ExceptionObject.Message);
                return false;
            }
            if (SQL.Results.Length < 1)
            {
                // nothing to send
                return false;
            }
            if (SQL.ColumnNames.Length < 4)
            {
                // nothing to send
                OzLogger.Log(M.LogSource, LogLevel.Error, "The minimum field count for the result set should be 4: id, from, to, message. Results are not processed.");
                return false;
            }

            if (CanLogCommunication)
            {
                if (SQL.Results.Length != 0)
                    OzLogger.Log(M.LogSource, LogLevel.Information, SQL.Results.Length + " outgoing messages found in the database");
            }
            return true;
        }
        #endregion

        #region RECEIVING

        /// <summary>
        /// import a message into SQL
        /// </summary>
        public override OzProcResult In(OzMessageDeliveryTask task)
        {
            // System messages are left Pending and never written to the table.
            if (task.Message.IsSystemMessage())
                return OzProcResult.Pending;
            // The task is queued and the inbox processed synchronously before Accepted is
            // returned.
            Msg.Qm.In.Add(task);
            MessageThread.RunJobSync("OzC_DatabaseMessaging/In", processInbox);

            // Taken into the inbox: the insert is reported as its delivery.
            return OzProcResult.Accepted;
        }

        /// <summary>
        /// Works on a snapshot of the inbox. With the link down, the whole snapshot moves to the
        /// postponed queue, which DBConnEstablished drains on reconnect. Otherwise each task is
        /// inserted and then removed from the inbox, and tasks that find the link down partway
        /// through the loop go to the postponed queue instead.
        /// </summary>
        private void processInbox()
        {
            var tasks = Msg.Qm.In.Select().Query();
            var tasksForPostponed = new List<OzMessageDeliveryTask>();
            var tasksForInboxRemovel = new List<OzMessageDeliveryTask>(); ;
            var tasksFailed = new List<OzMessageDeliveryTask>();

            // Adds before removing, so the tasks are never absent from both queues.
            if (DbConn.ConnectionState != OzConnectionState.Connected)
            {
                Msg.Qm.In_Processing_Postponed.Add(tasks);
                Msg.Qm.In.RemoveWithoutEvent(tasks, false, false);
                return;
            }

            foreach (var task in tasks)
            {
                processTask(task, tasksForPostponed, tasksForInboxRemovel);
            }

            Msg.Qm.In.RemoveWithoutEvent(tasksForInboxRemovel, false, false);
            Msg.Qm.In_Processing_Failed.Add(tasksFailed);
            Msg.Qm.In_Processing_Postponed.Add(tasksForPostponed);
        }

        /// <summary>
        /// Rechecks the link for each task, because a reconnect can begin while the loop is
        /// running.
        /// </summary>
        private void processTask(OzMessageDeliveryTask task, List<OzMessageDeliveryTask> postponedTasks, List<OzMessageDeliveryTask> tasksToRemoveFromIn)
        {
            try
            {
                // in case of database reconnecting is taking place, postpone this tasks
                if (DbConn.ConnectionState != OzConnectionState.Connected)
                {
                    // Postponed tasks are removed from the inbox too, since they now wait in the
                    // postponed queue.
                    postponedTasks.Add(task);
                    tasksToRemoveFromIn.Add(task);
                    return;
                }

                // from normal processing flow
                convertTaskIntoSQLAndExecute(task, ConfigOfImpl.SQLInsertStatement);
                // After the INSERT, a Delivered report dated now and addressed with this
                // connection's ID is sent back to the connection the message came from.
                if (task.Message != null)
                {
                    var deliveredReport = new OzDeliveryReport();
                    deliveredReport.DeliveryStatus = OzDeliveryReport.DeliveryStatusType.Delivered;
                    deliveredReport.DeliveredToAddress = ID;
                    deliveredReport.DeliveryDate = OzDateTime.Now;
                    task.RoutingResult.From.Msg.Delivered(task.ID, deliveredReport,
                        this, true);
                }
            }
            catch (Exception e)
            {
                // The error is logged and the task still falls through to removal below, so it is
                // not attempted again.
                OzLogger.Log(LogSource, LogLevel.Error, "Could not process message while inserting. '" + task.Message.ToString() + "'. " + e.Message);
            }
            // Reached on success and after a caught exception alike.
            tasksToRemoveFromIn.Add(task);
        }
        #endregion

        #region ISMSApplication dispatcher

        /// <summary>
        /// True only when a link exists and reports Connected.
        /// </summary>
        private bool IsDatabaseReady()
        {
            if (DbConn == null || DbConn.ConnectionState != OzConnectionState.Connected)
                return false;
            return true;
        }

        /// <summary>
        /// Needs a connected link and a non-empty SELECT template, and warns about a missing
        /// template on every poll.
        /// </summary>
        protected bool CanPoll()
        {
            if (!IsDatabaseReady())
                return false;
            if (string.IsNullOrEmpty(ConfigOfImpl.SQLSelectSendString))
            {
                OzLogger.Log(M.LogSource, LogLevel.Warning, "No SQL SELECT string specified for polling.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Function is trigered when polling needs to be executed.
        /// </summary>
        protected override void PollSend()
        {
            // Polling stops here while the link is absent or disconnected.
            if (!CanPoll())
                return;
            // UsePolling is checked after CanPoll, so a missing SELECT template is still warned
            // about even with polling switched off.
            if (!ConfigOfImpl.UsePolling)
                return;
            sendMessagesFromDatabase();
        }
        #endregion
    }
}
