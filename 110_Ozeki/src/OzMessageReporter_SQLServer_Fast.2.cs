/*
 * Writes one compact row per message into an SQL Server table named m, and maps connection names
 * to small integer IDs through a table named connection. Connect builds a private OzC_Database
 * link from Config.DB, subscribes to its events and starts it connecting. When the link reports
 * OnConnected, the tables are created if missing and the stored connection IDs are loaded. Submit
 * callbacks INSERT a row keyed by the creation time in ticks since 2000-01-01. Delivery callbacks
 * UPDATE that row by the same key. Commands go through the link, or to the failed-query manager
 * when there is no link. Disconnect or a configuration change tears the link down.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Ozeki;
using Ozeki.Common;

namespace Ozeki
{
    [OzA_NiceTypeName("MS SQL Fast", ShortName = "MS SQL Fast", LCFrist = "MS SQL Fast", Plural="MS SQL Fast")]
    [OzA_Icon("OzDatabaseConnection_SQLExpress.svg", Mini16x16 = "OzDatabaseConnection_SQLExpressMini.svg")]
    [OzA_Description("The database reporting connection can be used to save a copy of each message that goes through the system. This reporting option is recommended for high performance systems.")]
    [OzA_FormHeader(DescriptionLabel = "Please setup your database connection for reporting")]
    [DataContract(Namespace = "Ozeki", Name = "OzMessageReporter_SQLServer_Fast")]
    public class OzMessageReporter_SQLServer_Fast : OzMessageReporter, IOzConnectionManagement, IOzLogSource, IOzUpdateNotification
    {
        /// <summary>
        /// Builds a new connect/disconnect switch control each time the property is read.
        /// </summary>
        [OzA_Details_ControlTable("Connection", Type = typeof(OzGPC_Container), Section = "Connection", Order = -2)]
        public OzGPC ConnectionState_GPC
        {
            get
            {
                return new OzGPC_ConnectionConnectSwitch(this, new OzGPC_MessageBox());
            }
        }

        /// <summary>
        /// Backing field of Config, the one serialized piece of state. Config creates it on first
        /// access, so code reading Config never sees null.
        /// </summary>
        [DataMember]
        public OzConf_MessageReporter_Database_Fast _config;

        #region reference

        /// <summary>
        /// Always Protected. The value is fixed and no setter exists.
        /// </summary>
        public OzConnectionMode ConnectionMode {
            get
            {
                return OzConnectionMode.Protected;
            }
        }

        [OzA_Form("MessageReporterConfig")]
        public OzConf_MessageReporter_Database_Fast Config
        {
            get
            {
                if (_config == null)
                {
                    _config = new OzConf_MessageReporter_Database_Fast();
                }
                return _config;
            }
            set
            {
                _config = value;
            }
        }

        /// <summary>
        /// A configuration change rebuilds the link, because createDatabaseConnection reads
        /// Config.DB only when it runs. The change is then passed on to the base class, which gives
        /// the return value.
        /// </summary>
        protected override bool HandleOnUpdated(OzUpdateEventType type)
        {
            if (type == OzUpdateEventType.Configuration)
            {
                Disconnect();
                Connect();
            }
            bool b_was_update_handled=base.HandleOnUpdated(type);
            return b_was_update_handled;
        }


        /// <summary>
        /// The private link. It is null until Connect runs and again after Disconnect. Every user
        /// of it checks for null first.
        /// </summary>
        OzC_Database DatabaseConnection;
        OzDatabaseFailedQueryManager _failedQueryManager;

        /// <summary>
        /// Any previous link is disposed first, so at most one link exists. DBType is always reset
        /// to OzC_Database_SQLServer before the instance is created. The link is named after this
        /// reporter with a "_link" suffix and gets Config.DB as its database settings.
        /// </summary>
        protected virtual void createDatabaseConnection()
        {
            disposeDatabaseConnection();

            Config.DBType = typeof(OzC_Database_SQLServer);
            var obj = Activator.CreateInstance(Config.DBType);
            DatabaseConnection = obj as OzC_Database;
            DatabaseConnection.ConfigOfDBConnection.Name = Name + "_link" ;
            DatabaseConnection.ConfigOfDBConnection.DB = Config.DB;
            DatabaseConnection.Name = DatabaseConnection.ConfigOfDBConnection.Name;
            DatabaseConnection.MessagingDisabled = true;
            DatabaseConnection.Start();

            // steal logsource
            M.LogSource = DatabaseConnection.M.LogSource;

            // Gives the link the same failed-query manager used by executeOnDatabase, so failures
            // from either path end up in one list.
            DatabaseConnection.FailedQueryManager = _failedQueryManager;
        }

        /// <summary>
        /// Disconnect, Stop, Dispose and clearing the field happen in that order. A second call
        /// does nothing because the field is then null.
        /// </summary>
        protected virtual void disposeDatabaseConnection()
        {
            if (DatabaseConnection == null)
            {
                return;
            }

            DatabaseConnection.Disconnect();
            DatabaseConnection.Stop();
            DatabaseConnection.Dispose();
            DatabaseConnection = null;
        }

        /// <summary>
        /// True only while a link exists and reports Connected. getConnectionID uses it to decide
        /// whether the ID table can be read.
        /// </summary>
        bool IsDatabaseReady()
        {

            if ((DatabaseConnection == null) || (DatabaseConnection.ConnectionState != OzConnectionState.Connected))
            {
                return (false);
            }
            return(true);
        }

       
        public OzDesiredConnectionState DesiredConnectionState { get; set; }

        /// <summary>
        /// Returns false when Config.DB is missing or its ConnectionString is null or empty.
        /// </summary>
        protected override bool IsConfigured()
        {
            if (Config.DB == null)
            {
                return (false);
            }

            if (string.IsNullOrEmpty(Config.DB.ConnectionString))
            {
                return (false);
            }

            return (true);
        }

        /// <summary>
        /// The order matters here. The link is built, its user count is raised and it is protected
        /// in the connection manager. Events are subscribed before Connect is called, so
        /// OnConnected, which runs table creation and ID loading, is not missed.
        /// </summary>
        public override void Connect()
        {
            DesiredConnectionState = OzDesiredConnectionState.Connected;
            createDatabaseConnection();

            if (DatabaseConnection == null)
            {
                OzLogger.Log(M.LogSource, LogLevel.Debug, "No database connection is configured. Cannot connect database messaging.");
                Disconnect();
                return;
            }
            // Counts this reporter as a user of the link. Disconnect lowers the count and removes
            // the protection flag once it falls below 1.
            DatabaseConnection.ActiveUsers++;
            OzConnectionManager.Instance.ConstraintProtectedItems.AddProtectedModifiableItem(DatabaseConnection);

            subscribeForEvents();
            if (DatabaseConnection.ConnectionState != OzConnectionState.Connected)
            {
                DatabaseConnection.Connect();
            }
            else
            {
                // When the link is already connected, only the log line is written here.
                // DbConn_OnConnected is not called on this branch.
                OzLogger.Log(M.LogSource, LogLevel.Info, "Database connection established. " + DatabaseConnection.ToString());
            }
            updateSQLConsole();

            base.Connect();
        }

        /// <summary>
        /// With no link, only the base class is disconnected. Otherwise the user count is lowered,
        /// the handlers are removed and the link is disposed. The SQL tab is then rebuilt, which
        /// leaves it showing the setup label.
        /// </summary>
        public override void Disconnect(string reason = "")
        {
            DesiredConnectionState = OzDesiredConnectionState.Disconnected;

            if (DatabaseConnection == null)
            {
                base.Disconnect();
                return;
            }

            DatabaseConnection.ActiveUsers--;

            if (DatabaseConnection.ActiveUsers < 1)
            {
                OzConnectionManager.Instance.ConstraintProtectedItems.DeleteProtectionFlag(DatabaseConnection);
            }
            unsubscribeFromEvents();
            disposeDatabaseConnection();
            updateSQLConsole();

            base.Disconnect();
        }

        public OzEnabledType Enabled { get; set; }

        #region Connection status

        /// <summary>
        /// Reports the link's state, or Disconnected when there is no link.
        /// </summary>
        public virtual OzConnectionState ConnectionState
        {
            get {
                if (DatabaseConnection == null)
                {
                    return OzConnectionState.Disconnected;
                }
                return DatabaseConnection.ConnectionState;  }
        }

        /// <summary>
        /// Reports the link's state text, or an empty string when there is no link.
        /// </summary>
        public virtual string ConnectionStateInfo
        {
            get {
                if (DatabaseConnection == null)
                {
                    return "";
                }
                return (DatabaseConnection.ConnectionStateInfo); }
        }

        public void ConnectionLost(string reason = "")
        {

        }

        #endregion

        #region OzConnEvents

        public event EventHandler<OzConnEventArgs> OnConnecting;
        public event EventHandler<OzConnEventArgs> OnConnected;
        public event EventHandler<OzConnEventArgs> OnDisconnecting;
        public event EventHandler<OzConnEventArgs> OnDisconnected;
        public event EventHandler<OzConnStateTextArgs> OnStatusTextChanged;
        public event EventHandler OnDisposed;

        /// <summary>
        /// Attaches the four handlers, which forward the link's events as this reporter's own
        /// events.
        /// </summary>
        void subscribeForEvents()
        {
            if (DatabaseConnection == null)
            {
                return;
            }

            DatabaseConnection.OnConnecting += DbConn_OnConnecting;
            DatabaseConnection.OnConnected += DbConn_OnConnected;
            DatabaseConnection.OnDisconnected += DbConn_OnDisconnected;
            DatabaseConnection.OnDisconnecting += DbConn_OnDisconnecting;
        }

        void unsubscribeFromEvents()
        {
            if (DatabaseConnection == null)
            {
                return;
            }
            DatabaseConnection.OnConnecting -= DbConn_OnConnecting;
            DatabaseConnection.OnConnected -= DbConn_OnConnected;
            DatabaseConnection.OnDisconnected -= DbConn_OnDisconnected;
        }

        void DbConn_OnConnecting(object sender, OzConnEventArgs e)
        {
			OnConnecting.Raise(sender, e);
        }

        /// <summary>
        /// Logs, raises OnConnected, then runs the idempotent table creation script, and finally
        /// loads the connection-name map. Both follow every reconnect.
        /// </summary>
        void DbConn_OnConnected(object sender, OzConnEventArgs e)
        {
            OzLogger.Log(M.LogSource, LogLevel.Info, "Database connection established. " + DatabaseConnection.ToString());
			OnConnected.Raise(sender, e);
            executeDatabaseInit();
            loadConnectionIDs();
        }

        void DbConn_OnDisconnecting(object sender, OzConnEventArgs e)
        {
			OnDisconnecting.Raise(sender, e);
        }

        /// <summary>
        /// Only logs and forwards the event. The cached connection IDs and connectionIDsLoaded stay
        /// as they are.
        /// </summary>
        void DbConn_OnDisconnected(object sender, OzConnEventArgs e)
        {
            OzLogger.Log(M.LogSource, LogLevel.Info, "Database connection lost. " + DatabaseConnection.ToString());
			OnDisconnected.Raise(sender, e);
        }
        #endregion
        #endregion

        #region Execute SQL Code

        /// <summary>
        /// Empty commands are skipped. Any exception from queueing the command is logged together
        /// with the SQL text and is not rethrown, so a reporting failure does not reach the message
        /// callbacks.
        /// </summary>
        void execute(string SQLCommand)
        {
            try
            {
                if (string.IsNullOrEmpty(SQLCommand))
                {
                    return;
                }
                executeOnDatabase(SQLCommand);
            }
            catch (Exception ex)
            {
                OzLoggerAdvanced.LogException(M.LogSource, ex, "Error during execution sql command: "+SQLCommand);
            }
        }

        /// <summary>
        /// Commands are always queued with Later set and tagged with this reporter's log source.
        /// Without a link, the command is handed straight to the failed-query manager.
        /// </summary>
        protected virtual void executeOnDatabase(string SQLCommand)
        {
            OzSQLCommand Command = OzC_Database.CreateSQLCommand(SQLCommand);
            Command.Later = true; // we should use later - it will prevent overloading db
            Command.LogSource = M.LogSource;

            if (DatabaseConnection != null)
            {
                DatabaseConnection.Execute(Command);
            }
            else
            {
                _failedQueryManager.HandleFailedSQLExecution(Command);
            }
        }

        /// <summary>
        /// Uses the script with existence checks, so it can run on every connect without errors.
        /// </summary>
        void executeDatabaseInit()
        {
            string SQLCommand = GetSampleTableToExecute();
            execute(SQLCommand);
        }

        #endregion

        #region CCT
        /// <summary>
        /// Tab order is SQL console (only while a link exists), Configure, Events, Table layout
        /// (when the layout text is non-null), then Failed queries, which is always added.
        /// </summary>
        public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
        {
            var tabs = new List<OzProvidedTabPage>();

            OzProvidedTabPage sqlTab=createTab_SQLConsole();
            if(sqlTab!=null)
            {
                tabs.Add(sqlTab);
            }
            tabs.Add(OzGPC_EntityDetails.createTab_Configure(this));
            tabs.Add(OzGPC_EntityDetails.createTab_Events(this));
            OzProvidedTabPage helpTab=createHelp();
            if(helpTab!=null)
            {
                tabs.Add(helpTab);
            }
            tabs.Add(createTabPage_FailedQueries());
            return tabs;
        }

        /// <summary>
        /// Keyed by this reporter's ID. It is created in InitLoadedOrCreated, which must run before
        /// any command can fall back to it.
        /// </summary>
        void createFailedQueryManager()
        {
            _failedQueryManager = new OzDatabaseFailedQueryManager(ID);
        }

        private void disposeFailedQueryManager()
        {
            if (_failedQueryManager == null)
            {
                return;
            }
            _failedQueryManager.Dispose();
            _failedQueryManager = null;
        }

        protected OzProvidedTabPage createTabPage_FailedQueries()
        {
            // The link passed here may be null when the tab is built before Connect.
            OzGPC_NavigationPanel_DatabaseQueries x = new OzGPC_NavigationPanel_DatabaseQueries(DatabaseConnection, _failedQueryManager);
            x.CSS.Box.Height = "100%";
            x.CSSUpdate();
            return new OzProvidedTabPage("Failed", x, "databases_top_menu.svg", OzVisibility.Guest, iconClass:"");
        }

        /// <summary>
        /// Returns null while there is no link. GetTabs then leaves out the SQL tab. The container
        /// is kept in a field so updateSQLConsole can swap its content later.
        /// </summary>
        protected OzProvidedTabPage createTab_SQLConsole()
        {
            if (DatabaseConnection == null)
            {
                return (null);
            }
            sqlGPC = createSQLGPC();
            sqlConsoleContainer = new OzGPC_Container();
            sqlConsoleContainer.CSS.Box.Width = "100%";
            sqlConsoleContainer.CSSUpdate();
            sqlConsoleContainer.Content = sqlGPC;

            return new OzProvidedTabPage("SQL", sqlConsoleContainer, "databases_top_menu.svg", OzVisibility.AdminOnly, iconClass:"OzRedControlButton OzControlButton");
        }

        OzGPC_Container sqlConsoleContainer;
        OzGPC sqlGPC;

        /// <summary>
        /// Shows a label when there is no link. Otherwise it resets the saved queries and returns
        /// the link's own test control.
        /// </summary>
        OzGPC createSQLGPC()
        {
            if (DatabaseConnection == null)
            {
                return (new OzGPC_Label("Please setup a database connection!"));
            }
            setupSQLTemplates();

            return(DatabaseConnection.GetTestGPC());
        }

        void setupSQLTemplates()
        {
            if (DatabaseConnection == null)
            {
                return;
            }
            // Clear comes first, so each rebuild leaves exactly one saved template.
            DatabaseConnection.SavedQueryManager.Clear();
            DatabaseConnection.SavedQueryManager.Add(new OzSQLTemplate("select * from messagereport;"));
        }

        /// <summary>
        /// Does nothing until the SQL tab has been built at least once. It then disposes the old
        /// content before putting the new one in.
        /// </summary>
        void updateSQLConsole()
        {
            if(sqlConsoleContainer==null)
            {
                return;
            }
            if (sqlConsoleContainer.Content!=null)
            {
                sqlConsoleContainer.Content.Dispose();
            }
            sqlGPC=createSQLGPC();
            sqlConsoleContainer.Content = sqlGPC;
            sqlConsoleContainer.Refresh();
        }

        /// <summary>
        /// Wraps the layout text in a pre element so its line breaks and column notes show as
        /// written.
        /// </summary>
        protected OzProvidedTabPage createHelp()
        {
            string s = GetSampleTableToDisplay();

            if (s == null)
            {
                return (null);
            }
            OzGPC_HtmlRaw x = new OzGPC_HtmlRaw("<pre>" + s + "</pre>");
            return new OzProvidedTabPage("Table layout", x, "databases_top_menu.svg", OzVisibility.Guest, iconClass: "");
        }
        #endregion

        #region Query
        /// <summary>
        /// Each CREATE runs only when sysobjects has no user table with that name. The index mid on
        /// m(id) sits inside BEGIN...END, so it is created only together with m.
        /// </summary>
        string GetSampleTableToExecute()
        {
            return "\r\nif not exists (select * from sysobjects where name='connection' and xtype='U')\r\nCREATE TABLE connection\r\n(\r\n    id int,\r\n    name varchar(64)\r\n);\r\n\r\nif not exists (select * from sysobjects where name='m' and xtype='U')\r\nBEGIN\r\nCREATE TABLE m      \r\n(\r\n    id bigint,\r\n    fc int,           \r\n    fa varchar(24),  \r\n    tc int,           \r\n    ta varchar(24),   \r\n    m varchar(2048),  \r\n    dc datetime,     \r\n    ds datetime,      \r\n    dd datetime,      \r\n    r varchar(256),  \r\n    e varchar(256),   \r\n    c int,           \r\n    s int           \r\n);\r\n\r\nCREATE INDEX mid on m(id);\r\nEND;\r\n";
        }

        /// <summary>
        /// Same layout without the existence checks, with a note on each column. This is the text
        /// shown on the Table layout tab.
        /// </summary>
        string GetSampleTableToDisplay()
        {
            return "\r\nCREATE TABLE connection\r\n(\r\n    id int,\r\n    name varchar(64)\r\n);\r\n\r\nCREATE TABLE m        -- messages\r\n(\r\n    id bigint,\r\n    fc int,           -- from connection\r\n    fa varchar(24),   -- from address\r\n    tc int,           -- to connection\r\n    ta varchar(24),   -- to address\r\n    m varchar(2048),  -- message\r\n    dc datetime,      -- created date\r\n    ds datetime,      -- submitted date\r\n    dd datetime,      -- delivered date\r\n    r varchar(256),   -- submit reference\r\n    e varchar(256),   -- error message\r\n    c int,            -- pdu count\r\n    s int             -- status code: \r\n                      --  1 - submit success\r\n                      --  2 - submit failed \r\n                      --  3 - delivered \r\n                      --  4 - delivery failed\r\n);\r\n\r\nCREATE INDEX mid on m(id);\r\n";
        }
        #endregion

        #region Events

        /// <summary>
        /// These callbacks write nothing. A row appears only once submission succeeds or fails.
        /// </summary>
        protected override void PerformMessageCreated(OzMessageDeliveryTask task, OzC source)
        {
        }

        protected override void PerformMessageForwardedByEngine(OzMessageDeliveryTask task, OzC source, OzC destination)
        {
        }

        /// <summary>
        /// Inserts a row with status 1. Single quotes are doubled in every text field, and dates
        /// use yyyy-MM-dd HH:mm:ss. dc gets the earlier of the creation date and the submit result
        /// date, so it is never later than ds. The submit reference goes into r.
        /// </summary>
        protected override void PerformMessageSubmitted(OzMessageDeliveryTask task, OzSubmitReport submitReport, OzC creatorConnection, OzC throughConnection)
        {
            StringBuilder Builder = new StringBuilder(2048);
            Builder.Append("INSERT INTO m (id,fc,fa,tc,ta,m,dc,ds,r,c,s) VALUES ('");
            Builder.Append(getIDFromDate(task.Message.CreateDate));
            Builder.Append("','");
            Builder.Append(getConnectionID(creatorConnection.ID));
            Builder.Append("','");
            Builder.Append(task.Message.FromAddress.Replace("'", "''"));
            Builder.Append("','");
            Builder.Append(getConnectionID(throughConnection.ID));
            Builder.Append("','");
            Builder.Append(task.Message.ToAddress.Replace("'", "''"));
            Builder.Append("','");
            Builder.Append(CyneTraStrings.GetFrontWithDots(task.Message.Text, 1024).Replace("'", "''"));
            Builder.Append("','");
            Builder.Append(getMin(task.Message.CreateDate, submitReport.SubmitResultDate).ToString("yyyy-MM-dd HH:mm:ss"));
            Builder.Append("','");
            Builder.Append(submitReport.SubmitResultDate.ToString("yyyy-MM-dd HH:mm:ss"));
            Builder.Append("','");
            Builder.Append(CyneTraStrings.GetFrontWithDots(submitReport.StatusMessage, 128).Replace("'", "''"));
            Builder.Append("','");
            // Quotes are doubled here too, because the pducount tag value comes from the message
            // unchanged.
            Builder.Append(getPDUCount(task).Replace("'", "''"));
            Builder.Append("','1');");
            string SQLCommand = Builder.ToString();

            execute(SQLCommand);
        }

        /// <summary>
        /// Returns the earlier date. When both are equal, second is returned.
        /// </summary>
        DateTime getMin(DateTime first, DateTime second)
        {
            if (second > first)
            {
                return first;
            }
            return second;
        }

        /// <summary>
        /// Uses the pducount tag when it is set and non-empty, otherwise "1".
        /// </summary>
        string getPDUCount(OzMessageDeliveryTask t)
        {
            string c = t.Message.Tags.GetTag("pducount");
            if (!string.IsNullOrEmpty(c))
            {
                return c;
            }
            return "1";
        }

        /// <summary>
        /// Same as the success insert, except that the status message goes into e instead of r, and
        /// s is 2.
        /// </summary>
        protected override void PerformMessageSubmitFailed(OzMessageDeliveryTask task, OzSubmitReport submitReport, OzC creatorConnection, OzC throughConnection)
        {
            StringBuilder Builder = new StringBuilder(2048);
            Builder.Append("INSERT INTO m (id,fc,fa,tc,ta,m,dc,ds,e,c,s) VALUES ('");
            Builder.Append(getIDFromDate(task.Message.CreateDate));
            Builder.Append("','");
            Builder.Append(getConnectionID(creatorConnection.ID));
            Builder.Append("','");
            Builder.Append(task.Message.FromAddress.Replace("'", "''"));
            Builder.Append("','");
            Builder.Append(getConnectionID(throughConnection.ID));
            Builder.Append("','");
            Builder.Append(task.Message.ToAddress.Replace("'", "''"));
            Builder.Append("','");
            Builder.Append(CyneTraStrings.GetFrontWithDots(task.Message.Text, 1024).Replace("'", "''"));
            Builder.Append("','");
            Builder.Append(getMin(task.Message.CreateDate, submitReport.SubmitResultDate).ToString("yyyy-MM-dd HH:mm:ss"));
            Builder.Append("','");
            Builder.Append(submitReport.SubmitResultDate.ToString("yyyy-MM-dd HH:mm:ss"));
            Builder.Append("','");
            Builder.Append(CyneTraStrings.GetFrontWithDots(submitReport.StatusMessage, 128).Replace("'", "''"));
            Builder.Append("','");
            Builder.Append(getPDUCount(task).Replace("'", "''"));
            Builder.Append("','2');");
            string SQLCommand = Builder.ToString();

            execute(SQLCommand);
        }

        /// <summary>
        /// Ticks of 2000-01-01, set in InitLoadedOrCreated. Until then it is 0, and IDs would be
        /// raw tick counts.
        /// </summary>
        long dt2000;
        /// <summary>
        /// Row key: ticks since 2000-01-01. One tick is 100 ns, so a message created at 2000-01-01
        /// 00:00:01 gets ID 10000000. Two messages created in the same tick get the same ID.
        /// </summary>
        long getIDFromDate(DateTime d)
        {
            return(d.Ticks - dt2000);
        }

        /// <summary>
        /// Finds the row by recomputing the ID from the report's CreateDate. Only a report carrying
        /// the exact creation time of the message updates its row. The row is then set to s=3 with
        /// the delivery date in dd.
        /// </summary>
        protected override void PerformMessageDelivered(string taskID, OzDeliveryReport deliveryReport, OzC creatorConnection, OzC throughConnection)
        {
            StringBuilder Builder = new StringBuilder(2048);
            Builder.Append("UPDATE m SET s='3', dd='");
            Builder.Append(deliveryReport.DeliveryDate.ToString("yyyy-MM-dd HH:mm:ss"));
            Builder.Append("' WHERE id='");
            Builder.Append(getIDFromDate(deliveryReport.CreateDate));
            Builder.Append("';");
            string SQLCommand = Builder.ToString();

            execute(SQLCommand);
        }

        /// <summary>
        /// Same lookup as for delivered messages. Sets s=4, stores the delivery date in dd and puts
        /// the status message into e.
        /// </summary>
        protected override void PerformMessageDeliveryFailed(string taskID, OzDeliveryReport deliveryReport, OzC creatorConnection, OzC throughConnection)
        {
            StringBuilder Builder = new StringBuilder(2048);
            Builder.Append("UPDATE m SET s='4', dd='");
            Builder.Append(deliveryReport.DeliveryDate.ToString("yyyy-MM-dd HH:mm:ss"));
            Builder.Append("', e='");
            Builder.Append(CyneTraStrings.GetFrontWithDots(deliveryReport.StatusMessage, 128).Replace("'", "''"));
            Builder.Append("' WHERE id='");
            Builder.Append(getIDFromDate(deliveryReport.CreateDate));
            Builder.Append("';");
            string SQLCommand = Builder.ToString();

            execute(SQLCommand);
        }
        #endregion

        #region connection ids
        /// <summary>
        /// Maps connection name to integer ID, mirroring the connection table. It is created in
        /// InitLoadedOrCreated and is also the lock object. It must therefore exist before any
        /// submit callback runs.
        /// </summary>
        Dictionary<string, int> ConnectionIDs;
        bool connectionIDsLoaded;
        void createConnectionIDs()
        {
            ConnectionIDs = new Dictionary<string, int>();
        }

        /// <summary>
        /// Reads the table with ExecuteAndWait and merges the rows. A name already in the map keeps
        /// its ID. connectionIDsLoaded becomes true only when every row parses. A parse error or a
        /// failed query is logged, and the flag stays false so loading is tried again later. Rows
        /// merged before the failure stay in the map.
        /// </summary>
        void loadConnectionIDs()
        {
            string SQLCommand = "SELECT id,name FROM connection";

            try
            {
                OzSQLCommand Command = OzC_Database.CreateSQLCommand(SQLCommand);
                Command.Later = true; // we should use later - it will prevent overloading db
                Command.LogSource = M.LogSource;

                OzSQLCommand ResultCommand = DatabaseConnection.ExecuteAndWait(Command);
                if (ResultCommand.Results == null)
                {
                    return;
                }
                // getConnectionID calls this while it already holds the same lock. C# locks are
                // re-entrant, so the nested lock does not block.
                lock (ConnectionIDs)
                {
                    for(int i=0; i<ResultCommand.Results.Length; i++)
                    {
                        int id=Int32.Parse(ResultCommand.Results[i][0]);
                        string n=ResultCommand.Results[i][1];
                        if(!ConnectionIDs.ContainsKey(n))
                        {
                            ConnectionIDs.Add(n, id);
                        }
                    }
                    connectionIDsLoaded = true;
                }
            }
            catch (Exception ex)
            {
                OzLoggerAdvanced.LogException(M.LogSource, ex, "Error during execution sql command: " + SQLCommand);
            }
        }

        /// <summary>
        /// Under the lock, the stored IDs are loaded first if they have not been loaded and the
        /// link is connected. A known name returns its ID. A new name gets the next ID, is cached,
        /// and a connection row is queued for it. The ID is returned even if that insert later
        /// fails.
        /// </summary>
        int getConnectionID(string connectionName)
        {
            lock (ConnectionIDs)
            {
                if (!connectionIDsLoaded && IsDatabaseReady())
                {
                    loadConnectionIDs();
                }
                if (ConnectionIDs.ContainsKey(connectionName))
                {
                    return (ConnectionIDs[connectionName]);
                }
                int c_id = getNextConnectionID();
                ConnectionIDs.Add(connectionName, c_id);

                string query = "INSERT INTO connection (id,name) VALUES ('" + c_id.ToString() + "','" + connectionName.Replace("'", "''") + "')";
                execute(query);

                return c_id;
            }
        }

        /// <summary>
        /// Returns 0 for an empty map, otherwise the largest ID plus one. For example, IDs 0, 1 and
        /// 4 give 5.
        /// </summary>
        int getNextConnectionID()
        {
            if (ConnectionIDs.Count==0)
            {
                return (0);
            }
            return (ConnectionIDs.Values.ToArray().Max() + 1);
        }
        #endregion

        #region main

        public OzMessageReporter_SQLServer_Fast()
        {
        }

        /// <summary>
        /// dt2000 is set before anything else, so IDs are correct from the first callback. After
        /// base initialisation, the connection type and a new SQL Server generator are put into
        /// Config.DB. The failed-query manager and the ID map are then created.
        /// </summary>
        override protected void InitLoadedOrCreated(OzCreateAction createAction)
        {
            dt2000 = new DateTime(2000, 1, 1).Ticks;
            base.InitLoadedOrCreated(createAction);
            Config.DB.ConnectionType = OzDatabaseConnectionType.SQLServer;
            Config.DB.ConnectionDetails = new OzDatabaseConnStringGen_SQLServer();

            createFailedQueryManager();
            createConnectionIDs();
        }

        /// <summary>
        /// Only the failed-query manager is disposed here.
        /// </summary>
        override protected void SafeDispose()
        {
            disposeFailedQueryManager();
        }
        #endregion
    }
}
