/*
 * Records a copy of each message event in a database by filling user-configured SQL templates with
 * values from the delivery task, the submit report and the delivery report. The Perform* hooks are
 * the entry points; each does nothing when its template is empty, otherwise
 * convertTaskIntoSQLAndExecute runs the keyword replacement chain in buildSQLString and
 * executeOnDatabase queues the resulting command. Connect builds a private database connection
 * from the configured type, subscribes to its events and re-raises them as this reporter's own;
 * Disconnect undoes those steps and disposes it. The failed-query manager is created at
 * initialisation and passed to each new connection, and GetTabs builds the charts, SQL console,
 * configuration, help and failed-query tabs around the same connection.
 */
namespace Ozeki {
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Text;
    using System.Text.RegularExpressions;

    /// <summary>
    /// The class is a data contract, and within it only _config is marked DataMember, so the
    /// database connection, failed-query manager and log file state are rebuilt after loading
    /// rather than restored.
    /// </summary>
    [OzA_NiceTypeName("Database SMS Reporter"), OzA_Icon("directory_server.png"), OzA_Description("The database reporting connection can be used to save a copy of each message that goes through the system. This information can be used for billing, accounting or other purposes."), OzA_FormHeader(DescriptionLabel = "Please setup your database connection for reporting"), DataContract(Name = "OzMessageReporter_Database", Namespace = "Ozeki")]
    public class OzMessageReporter_Database : OzMessageReporter, IOzConnectionManagement {
        /// <summary>
        /// Created in InitLoadedOrCreated and disposed in SafeDispose; it is handed to every
        /// connection built by createDatabaseConnection, and executeOnDatabase gives it commands
        /// directly while no connection exists.
        /// </summary>
        private OzDatabaseFailedQueryManager _failedQueryManager;
        /// <summary>
        /// Stays null until the SQL tab is first built; updateSQLConsole checks this and does
        /// nothing before then.
        /// </summary>
        private OzGPC_Container sqlConsoleContainer;
        private OzGPC sqlGPC;

        #region configuration options
        /// <summary>
        /// Read through the Config property, which creates a default instance when this is null.
        /// </summary>
        [DataMember]
        public OzConf_MessageReporter_Database _config;

        /// <summary>
        /// Null while disconnected; Connect replaces it with a fresh instance each time and
        /// Disconnect disposes and clears it.
        /// </summary>
        public OzC_Database DatabaseConnection;

        /// <summary>
        /// Counts report rows per day between two days given as text, comparing
        /// date_format(datecreated,'%Y-%m-%d') as strings, which sort in date order because the
        /// year comes first. The where text is appended right before GROUP BY, so a non-empty value
        /// needs its own leading connector such as "and " and a trailing space; an empty string
        /// leaves the plain date filter.
        /// </summary>
        public virtual String SQL_MessageCount(String fromday, String today, String where) {
            return "SELECT date_format(datecreated,'%Y-%m-%d') as day,count(*) as Cnt FROM messagereport WHERE " +
                "date_format(datecreated,'%Y-%m-%d')>='" + fromday + "' and " + "date_format(datecreated,'%Y-%m-%d')<='" + today + "' " + where + "GROUP BY day ORDER BY day desc";
        }

        /// <summary>
        /// Uses the same date filter and where handling as SQL_MessageCount but groups by status.
        /// </summary>
        public virtual String SQL_DeliveryState(String fromday, String today, String where) {
            return "SELECT status,count(*) as Cnt FROM messagereport WHERE " +
                "date_format(datecreated,'%Y-%m-%d')>='" + fromday + "' and " + "date_format(datecreated,'%Y-%m-%d')<='" + today + "' " + where + "GROUP BY status ORDER BY status desc";
        }


        #endregion

        /// <summary>
        /// Provided tabs
        /// </summary>
        protected OzProvidedTabPage createTabpage_Visualization() {
            OzDatabaseReportingVisualization summery = new OzDatabaseReportingVisualization();
            // The chart control is given this reporter as its data source.
            summery.DataSource = this;

            return new OzProvidedTabPage("Charts", summery, "BarChart_top_menu.svg", OzVisibility.Visible, "OzGreenControlButton OzControlButton");
        }

        private void createFailedQueryManager() {
            // Keyed by this reporter's ID.
            _failedQueryManager = new OzDatabaseFailedQueryManager(ID);
        }
        private void disposeFailedQueryManager() {
            // Guarded and cleared afterwards, so a second call does nothing.
            if (_failedQueryManager == null) { return; }
            _failedQueryManager.Dispose();
            _failedQueryManager = null;
        }


        /// <summary>
        /// Provided tabs
        /// </summary>
        protected OzProvidedTabPage createTabPage_FailedQueries() {
            // Receives the current DatabaseConnection, which is null when the reporter is
            // disconnected.
            OzGPC_NavigationPanel_DatabaseQueries databasePanel = new OzGPC_NavigationPanel_DatabaseQueries(DatabaseConnection, _failedQueryManager);
            databasePanel.CSS.Box.Height = "100%";
            databasePanel.CSSUpdate();

            return new OzProvidedTabPage("Failed", databasePanel, "databases_top_menu.svg", OzVisibility.SystemUsersOnly, "");
        }

        protected OzProvidedTabPage createHelp() {
            // GetSampleTable returns null in this class, so the table layout tab only appears when
            // a derived reporter overrides it; GetTabs skips a null result.
            String tableLayout = GetSampleTable();
            if (tableLayout == null) {
                return null;
            }

            // The pre element keeps the whitespace alignment of the sample table text.
            OzGPC_HtmlRaw RawHtml = new OzGPC_HtmlRaw("<pre>" + tableLayout + "</pre>");

            return new OzProvidedTabPage("Table layout", RawHtml, "databases_top_menu.svg", OzVisibility.SystemUsersOnly, "");
        }

        protected virtual String GetSampleTable() {
            return null;
        }


        protected OzProvidedTabPage createTabpage_HelpKeywords() {
            OzGPC_HtmlRaw KeyWordTable = new OzGPC_HtmlRaw(getSQLKeys());

            return new OzProvidedTabPage("Keywords", KeyWordTable, "databases_top_menu.svg", OzVisibility.SystemUsersOnly, "");
        }

        /// <summary>
        /// Builds the keyword help table shown to users. The actual substitution happens in the
        /// replace methods called by buildSQLString, so a keyword added there needs a row here as
        /// well to appear in the help.
        /// </summary>
        private String getSQLKeys() {
            StringBuilder sSql = new StringBuilder();
            sSql.Append("<TABLE border=1 cellspacing=0 cellpadding=5>");
            // The header row's fourth argument is placed inside the opening TR tag, giving it a
            // grey background.
            sSql.Append(toTR("Keyword", "Description", "Example", "bgcolor=#cecece"));
            sSql.Append(toTR("$messageid", "The message ID string assigned to the message by Ozeki", "x343dGdd2343", ""));
            sSql.Append(toTR("$datecreated", "The date, the message was created", "2020-12-11 08:39:24", ""));
            sSql.Append(toTR("$requestedconnection", "The connection requested by routing", "AnySMSConnection@localhost", ""));
            sSql.Append(toTR("$toconnection", "The connection that was used to deliver the message to the network", "GSMModem1@localhost", ""));
            sSql.Append(toTR("$toaddress", "The recipient address", "+44 7700 900123", ""));
            sSql.Append(toTR("$fromconnection", "The connection that created the message", "admin@localhost", ""));
            sSql.Append(toTR("$formaddress", "The sender address", "admin@localhost", ""));
            sSql.Append(toTR("$messagetext", "The message text", "hello world", ""));
            sSql.Append(toTR("$route", "The name of the route used for selecting the destination connection", "myroute1", ""));

            sSql.Append(toTR("$datedeliverytoconnectionsuccess", "The time and date, when the message was delivered to the connection (e.g. network).", "2020-12-11 08:40:44", ""));
            sSql.Append(toTR("$datedeliverytoconnectionfailed", "The time and date, when the message delivery attempt failed.", "2020-12-11 08:40:44", ""));
            sSql.Append(toTR("$deliverytoconnectionreference", "The reference ID returned by the connection.", "4555455:412", ""));
            sSql.Append(toTR("$deliverytoconnectionstatusmessage", "A possible error message or information related to the message submission status.", "submitted failed due to network error", ""));

            sSql.Append(toTR("$datedeliverytorecipientsuccess", "The time and date, when the message was successfully delivered to the recipient address.", "2020-12-12 18:42:11", ""));
            sSql.Append(toTR("$datedeliverytorecipientfailed", "The time and date, when the message delivery failed.", "2020-12-12 18:42:11", ""));
            sSql.Append(toTR("$deliverytorecipientstatusmessage", "A possible error message or information related to the message delivery status.", "delivery failed due to timeout", ""));

            sSql.Append("</TABLE>");

            return sSql.ToString();
        }

        private string toTR(string keyword, string description, string example, string color = "") {
            // Cell text is concatenated as given, so the keyword, description and example strings
            // appear in the page exactly as written above.
            return "<TR " + color + "><TD>" + keyword + "</TD>" + "<TD>" + description + "</TD>" + "<TD>" + example + "</TD></TR>";
        }

        #region sql tester
        protected OzProvidedTabPage createTab_SQLConsole() {
            // Without a connection no SQL tab is produced.
            if (DatabaseConnection == null) { return null; }

            // Both the control and its container are kept in fields so updateSQLConsole can swap
            // the content after the connection changes.
            sqlGPC = createSQLGPC();

            sqlConsoleContainer = new OzGPC_Container();
            sqlConsoleContainer.CSS.Box.Width = "100%";
            sqlConsoleContainer.CSSUpdate();

            sqlConsoleContainer.Content = sqlGPC;

            return new OzProvidedTabPage("SQL", sqlConsoleContainer, "databases_top_menu.svg", OzVisibility.Visible, "OzRedControlButton OzControlButton");
        }

        private OzGPC createSQLGPC() {
            if (DatabaseConnection == null) {
                // Shown when the console is rebuilt after Disconnect cleared the connection.
                return new OzGPC_Label("Please setup a database connection!");
            }
            setupSQLTemplates();
            // The console itself is supplied by the database connection.
            return DatabaseConnection.GetTestGPC();
        }

        private void setupSQLTemplates() {
            if (DatabaseConnection == null) { return; }
            // Seeds the sample query only when the saved query list is empty, so queries a user
            // has saved are not overwritten or duplicated on each rebuild.
            if (DatabaseConnection.SavedQueryManager.Count > 0) { return; }
            DatabaseConnection.SavedQueryManager.Add(new OzSQLTemplate("select * from messagereport;"));
        }

        /// <summary>
        /// Called at the end of Connect and Disconnect, because the connection the console was
        /// built from has been replaced or disposed.
        /// </summary>
        private void updateSQLConsole() {
            if (sqlConsoleContainer == null) { return; }

            if (sqlConsoleContainer.Content != null) {
                // The old console belongs to the previous connection, so it is disposed before the
                // new content is assigned.
                sqlConsoleContainer.Content.Dispose();
            }

            sqlGPC = createSQLGPC();
            sqlConsoleContainer.Content = sqlGPC;

            sqlConsoleContainer.Refresh();
        }

        #endregion


        #region database connection managements

        /// <summary>
        /// These events let the reporter behave like a connection for IOzConnectionManagement; they
        /// are raised by the forwarding handlers below with the inner connection's sender and
        /// arguments.
        /// </summary>
        public event EventHandler<OzConnEventArgs> OnConnecting;
        public event EventHandler<OzConnEventArgs> OnConnected;
        public event EventHandler<OzConnEventArgs> OnDisconnecting;
        public event EventHandler<OzConnEventArgs> OnDisconnected;

        /// <summary>
        /// Connect subscribes after creating the connection, and Disconnect unsubscribes before
        /// disposing it, so the handlers never stay attached to a disposed instance.
        /// </summary>
        private void subscribeForEvents() {
            if (DatabaseConnection == null) { return; }
            DatabaseConnection.OnConnecting += DbConn_OnConnecting;
            DatabaseConnection.OnConnected += DbConn_OnConnected;
            DatabaseConnection.OnDisconnected += DbConn_OnDisconnected;
            DatabaseConnection.OnDisconnecting += DbConn_OnDisconnecting;
        }

        private void unsubscribeFromEvents() {
            if (DatabaseConnection == null) { return; }
            DatabaseConnection.OnConnecting -= DbConn_OnConnecting;
            DatabaseConnection.OnConnected -= DbConn_OnConnected;
            DatabaseConnection.OnDisconnected -= DbConn_OnDisconnected;
            DatabaseConnection.OnDisconnecting -= DbConn_OnDisconnecting;
        }

        private void DbConn_OnConnecting(object sender, OzConnEventArgs e) {
            OnConnecting.Raise(sender, e);
        }
        private void DbConn_OnConnected(object sender, OzConnEventArgs e) {
            // The established message is logged here when the connection reports Connected later;
            // Connect writes the same line itself when it finds the connection already connected.
            OzLogger.Log(M.LogSource, LogLevel.Info, "Database connection established. " + DatabaseConnection.ToString());
            OnConnected.Raise(sender, e);
        }
        private void DbConn_OnDisconnecting(object sender, OzConnEventArgs e) {
            OnDisconnecting.Raise(sender, e);
        }
        private void DbConn_OnDisconnected(object sender, OzConnEventArgs e) {
            OzLogger.Log(M.LogSource, LogLevel.Info, "Database connection lost. " + DatabaseConnection.ToString());
            OnDisconnected.Raise(sender, e);
        }

        #endregion



        [OzA_Details_ControlTable("Connection", Type = typeof(OzGPC_Container), Section = "Connection", Order = -2)]
        public OzGPC ConnectionState_GPC {
            get {
                // A new switch control is built each time the property is read.
                return new OzGPC_ConnectionConnectSwitch(this, new OzGPC_MessageBox("", "", OzMessageBoxType.Ok));
            }
        }

        public event EventHandler<OzConnStateTextArgs> OnStatusTextChanged;
        public event EventHandler OnDisposed;

        public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r) {
            // Tabs appear in the order they are added to the list.
            List<OzProvidedTabPage> l = new List<OzProvidedTabPage>();
            l.Add(createTab_SQLConsole());

            l.Add(createTabpage_Visualization());
            l.Add(OzGPC_EntityDetails.createTab_Configure(this));
            l.Add(OzGPC_EntityDetails.createTab_Events(this));

            OzProvidedTabPage helpTable = createHelp();
            if (helpTable != null) {
                l.Add(helpTable);
            }

            OzProvidedTabPage helpkeyWords = createTabpage_HelpKeywords();
            if (helpTable != null) {
                l.Add(helpkeyWords);
            }

            l.Add(createTabPage_FailedQueries());
            return l;
        }

        /// <summary>
        /// This reporter always reports the standard connection mode.
        /// </summary>
        public OzConnectionMode ConnectionMode {
            get {
                return OzConnectionMode.Standard;
            }
        }

        [OzA_Form("MessageReporterConfig")]
        public OzConf_MessageReporter_Database Config {
            // Creates a default configuration on first access, so callers never receive null.
            get {
                if (_config == null) {
                    _config = new OzConf_MessageReporter_Database();
                }
                return _config;
            }
            set {
                _config = value;
            }
        }

        protected override Boolean HandleOnUpdated(OzUpdateEventType type) {
            // A configuration change rebuilds the connection: Disconnect disposes the old one and
            // Connect creates a new one from the updated DBType and DB settings.
            if (type == OzUpdateEventType.Configuration) {
                Disconnect();
                Connect();
            }
            return base.HandleOnUpdated(type);
        }

        #region connect disconnect database



        /// <summary>
        /// Method is responsbile for creating the connection to the database, optionally
        /// you can override this method
        /// </summary>
        protected virtual void createDatabaseConnection() {
            // Any existing connection is closed first, so the reporter owns only one at a time.
            disposeDatabaseConnection();

            // Config.DBType is instantiated by reflection, so it must name a type with a
            // parameterless constructor; the result is used through OzC_Database.
            object o = Activator.CreateInstance(Config.DBType);
            DatabaseConnection = o as OzC_Database;

            // The link name is the reporter name plus a suffix, so a reporter named Reporter1 gets
            // a connection named Reporter1_link.
            DatabaseConnection.ConfigOfDBConnection.Name = Name + "_link";

            DatabaseConnection.ConfigOfDBConnection.DB = Config.DB;
            DatabaseConnection.Name = DatabaseConnection.ConfigOfDBConnection.Name;

            // Messaging is turned off on the inner connection before it is started.
            DatabaseConnection.MessagingDisabled = true;
            DatabaseConnection.Start();

            // From here on the reporter logs under the connection's log source, so both write
            // their entries under the same source.
            M.LogSource = DatabaseConnection.M.LogSource;
            // Commands the connection cannot run go to the reporter's shared manager, which
            // outlives each connection.
            DatabaseConnection.FailedQueryManager = _failedQueryManager;
        }


        /// <summary>
        /// Method is responsbile for closing connection to the database, optionally
        /// you can override this method
        /// </summary>
        protected virtual void disposeDatabaseConnection() {
            // Disconnect, Stop and Dispose run in that order; clearing the field afterwards makes
            // ConnectionState and ConnectionStateInfo report the disconnected values.
            if (DatabaseConnection == null) { return; }
            DatabaseConnection.Disconnect();
            DatabaseConnection.Stop();
            DatabaseConnection.Dispose();
            DatabaseConnection = null;
        }

        private bool IsDatabaseReady() {
            // True only when a connection exists and reports Connected.
            if (DatabaseConnection == null) { return false; }
            if (DatabaseConnection.ConnectionState != OzConnectionState.Connected) { return false; }
            return true;
        }



        public OzDesiredConnectionState DesiredConnectionState { get; set; }

        protected override bool IsConfigured() {
            // A reporter counts as configured only when DB settings exist and carry a non-empty
            // connection string.
            if (Config.DB == null) { return false; }
            return !string.IsNullOrEmpty(Config.DB.ConnectionString);
        }

        public override void Connect() {
            // The desired state is recorded before any work, so it is set even if the method
            // returns early.
            DesiredConnectionState = OzDesiredConnectionState.Connected;
            createDatabaseConnection();
            // Covers an override of createDatabaseConnection that leaves no connection; the
            // reporter then runs its own Disconnect path.
            if (DatabaseConnection == null) {
                OzLogger.Log(M.LogSource, LogLevel.Error, "No database connection is configured. Cannot connect database messaging.");
                Disconnect();
                return;
            }
            // The user counter and the protection registration are paired with Disconnect, which
            // decrements the counter and removes the flag once it drops below 1.
            DatabaseConnection.ActiveUsers++;
            OzConnectionManager.Instance.ConstraintProtectedItems.AddProtectedModifiableItem(DatabaseConnection);

            subscribeForEvents();

            // The inner Connect is only called when the connection is not yet connected; otherwise
            // the log line that DbConn_OnConnected would write is written directly.
            if (DatabaseConnection.ConnectionState != OzConnectionState.Connected) {
                DatabaseConnection.Connect();
            } else {
                OzLogger.Log(M.LogSource, LogLevel.Info, "Database connection established. " + DatabaseConnection.ToString());
            }

            // Rebuilds the SQL console against the new connection before the base class finishes
            // connecting.
            updateSQLConsole();

            base.Connect();
        }

        public override void Disconnect(string reason = "") {
            DesiredConnectionState = OzDesiredConnectionState.Disconnected;

            // With no connection, only the base class disconnect runs.
            if (DatabaseConnection == null) {
                base.Disconnect();
                return;
            }

            // With a single user the counter goes from 1 to 0, so the protection flag is deleted
            // before the connection is disposed.
            DatabaseConnection.ActiveUsers--;
            if (DatabaseConnection.ActiveUsers < 1) {
                OzConnectionManager.Instance.ConstraintProtectedItems.DeleteProtectionFlag(DatabaseConnection);
            }
            // Handlers are detached before disposal so events from the closing connection are not
            // forwarded.
            unsubscribeFromEvents();
            disposeDatabaseConnection();

            updateSQLConsole();

            base.Disconnect();
        }

        public OzEnabledType Enabled { get; set; }

        public virtual OzConnectionState ConnectionState {
            get {
                // Mirrors the inner connection, reporting Disconnected when none exists.
                if (DatabaseConnection == null) { return OzConnectionState.Disconnected; }
                return DatabaseConnection.ConnectionState;
            }
        }

        public virtual string ConnectionStateInfo {
            get {
                // An empty string when there is no connection.
                if (DatabaseConnection == null) { return ""; }
                return DatabaseConnection.ConnectionStateInfo;
            }
        }

        /// <summary>
        /// Has no effect in this class.
        /// </summary>
        public void ConnectionLost(string reason = "") {
        }

        #endregion


        #region Execution

        /// <param name="SQLUpdateString">A SQL Query with '$1' $2' etc blank corrosponding to the forumalted
        /// The Parts of the string which refer to known keywords are replaced with their values</param>

        private void convertTaskIntoSQLAndExecute(
            string taskID, OzMessageDeliveryTask task, String SQLUpdateString,
            String Source = "", String Destination = "",
            OzSubmitReport SubmitReport = null, OzDeliveryReport DeliveryReport = null) {
            // Declared outside the try block so the catch can include the command text in the log;
            // it stays null if building the command threw.
            String sqlCommand = null;

            try {
                sqlCommand = convertTaskIntoSQL(taskID, task, SQLUpdateString, Source, Destination, SubmitReport, DeliveryReport);
                // An empty result was already logged by convertTaskIntoSQL, so it is skipped
                // without another message.
                if (string.IsNullOrEmpty(sqlCommand)) { return; }
                executeOnDatabase(sqlCommand);
            }
            catch (Exception eRep) {
                OzLoggerAdvanced.LogException(M.LogSource, eRep, "Error during execution sql command: " + sqlCommand);
            }
        }


        private string convertTaskIntoSQL(
            String taskID, OzMessageDeliveryTask task, String SQLUpdateString,
            String Source, String Destination,
            OzSubmitReport SubmitReport, OzDeliveryReport DeliveryReport) {

            string SQLString = SQLUpdateString;
            // Null connection IDs are turned into empty text before substitution.
            if (Source == null) { Source = ""; }
            if (Destination == null) { Destination = ""; }

            string CompleteSQLString = buildSQLString(SQLString, taskID, task, Source, Destination, SubmitReport, DeliveryReport);
            if (string.IsNullOrEmpty(CompleteSQLString)) {
                OzLogger.Log(M.LogSource, LogLevel.Error, "Cannot execute SQL command. The command seems to be empty.");
                return null;
            }
            return CompleteSQLString;
        }

        protected virtual void executeOnDatabase(string SQLCommand) {
            // The daily text log is written before the command is queued, so the file has the
            // statement even when execution later fails.
            writeDailySQL(SQLCommand);
            OzSQLCommand c = OzC_Database.CreateSQLCommand(SQLCommand);
            c.Later = true;
            c.LogSource = M.LogSource;
            if (DatabaseConnection != null) {
                DatabaseConnection.Execute(c);
            } else {
                // Without a live connection the command goes straight to the failed-query manager.
                _failedQueryManager.HandleFailedSQLExecution(c);
            }
        }


        #endregion
        #region build string

        /// <summary>
        /// Plain substring replacement is used throughout, so the order of steps matters:
        /// $messageid is filled with the task ID first, which leaves nothing for the later
        /// $messageid replacement in replaceStandardKeywords, and within each step a longer keyword
        /// such as $operatornames or $currentdatetime is replaced before its shorter prefix
        /// $operator or $currentdate.
        /// </summary>
        private String buildSQLString(String inSQLString, String taskID, OzMessageDeliveryTask task, String Source, String Destination,
            OzSubmitReport SubmitReport, OzDeliveryReport deliveryReport) {

            String outSQLString = replaceTaskID(inSQLString, taskID, Source, Destination);

            outSQLString = replaceOzeki10Keywords(outSQLString, task);

            outSQLString = replaceStandardKeywords(outSQLString, task);

            outSQLString = replaceSubmitReport(outSQLString, SubmitReport);

            outSQLString = replaceDeliveryReport(outSQLString, deliveryReport);

            outSQLString = replaceWordsByPosition(outSQLString, task);

            outSQLString = replaceTags(outSQLString, task);
            return outSQLString;
        }

        /// <summary>
        /// Source and Destination are connection IDs supplied by the Perform hooks; each value
        /// passes through prep before it is inserted.
        /// </summary>
        private string replaceTaskID(string inSQLString, string taskID, string Source, string Destination) {
            StringBuilder sb = new StringBuilder(inSQLString);
            sb.Replace("$messageid", prep(taskID));
            sb.Replace("$toconnection", prep(Destination));
            sb.Replace("$fromconnection", prep(Source));
            return sb.ToString();
        }

        private string replaceOzeki10Keywords(string inSQLString, OzMessageDeliveryTask task) {
            // Delivery events pass no task, and then these keywords are replaced with empty text
            // instead of staying in the SQL.
            if (task == null) {
                return removeOzeki10Keywords(inSQLString);
            }
            if (task.Message == null) {
                return removeOzeki10Keywords(inSQLString);
            }
            StringBuilder sb = new StringBuilder(inSQLString);
            // Dates go through formattedDateTime using the configured format rather than through
            // prep.
            sb.Replace("$datecreated", formattedDateTime(task.CreateDate));
            sb.Replace("$requestedconnection", prep(task.RoutingResult.SelectedConnectionID));

            sb.Replace("$toaddress", prep(task.Message.ToAddress));
            sb.Replace("$fromaddress", prep(task.Message.FromAddress));
            sb.Replace("$messagetext", prep(task.Message.Text));
            sb.Replace("$route", prep(task.RoutingResult.RuleName));
            return sb.ToString();
        }

        private string removeOzeki10Keywords(string inSQLString) {
            StringBuilder sb = new StringBuilder(inSQLString);
            sb.Replace("$datecreated", "");
            sb.Replace("$requestedconnection", "");
            sb.Replace("$toaddress", "");
            sb.Replace("$fromaddress", "");
            sb.Replace("$messagetext", "");
            sb.Replace("$route", "");
            return sb.ToString();
        }



        private String replaceSubmitReport(String inSQLString, OzSubmitReport SubmitReport) {
            // A missing submit report empties its keywords, the same way a missing task empties
            // the message keywords.
            if (SubmitReport == null) {
                return removeSubmitReport(inSQLString);
            }

            StringBuilder sb = new StringBuilder(inSQLString);
            // Both the success and failed keywords receive the same SubmitResultDate; the
            // configured template chooses which column it goes into.
            sb.Replace("$datedeliverytoconnectionsuccess", formattedDateTime(SubmitReport == null ? DateTime.MinValue : SubmitReport.SubmitResultDate));
            sb.Replace("$datedeliverytoconnectionfailed", formattedDateTime(SubmitReport == null ? DateTime.MinValue : SubmitReport.SubmitResultDate));

            sb.Replace("$deliverytoconnectionreference", SubmitReport == null ? "" : prep(SubmitReport.SubmitReference));
            sb.Replace("$deliverytoconnectionstatusmessage", SubmitReport == null ? "" : prep(SubmitReport.StatusMessage));


            return sb.ToString();
        }
        private String removeSubmitReport(String inSQLString) {
            StringBuilder sb = new StringBuilder(inSQLString);
            sb.Replace("$datedeliverytoconnectionsuccess", "");
            sb.Replace("$datedeliverytoconnectionfailed", "");
            sb.Replace("$deliverytoconnectionreference", "");
            sb.Replace("$deliverytoconnectionstatusmessage", "");
            return sb.ToString();
        }

        private String replaceDeliveryReport(String inSQLString, OzDeliveryReport DeliveryReport) {
            // A missing delivery report, which every event except the delivery hooks passes,
            // empties these keywords.
            if (DeliveryReport == null) {
                return removeDeliveryReport(inSQLString);
            }
            StringBuilder sb = new StringBuilder(inSQLString);
            // As with submit reports, success and failed receive the same DeliveryDate.
            sb.Replace("$datedeliverytorecipientsuccess", formattedDateTime(DeliveryReport == null ? DateTime.MinValue : DeliveryReport.DeliveryDate));
            sb.Replace("$datedeliverytorecipientfailed", formattedDateTime(DeliveryReport == null ? DateTime.MinValue : DeliveryReport.DeliveryDate));
            sb.Replace("$deliverytorecipientstatusmessage", DeliveryReport == null ? "" : prep(DeliveryReport.StatusMessage));
            return sb.ToString();
        }

        private String removeDeliveryReport(String inSQLString) {
            StringBuilder sb = new StringBuilder(inSQLString);
            sb.Replace("$datedeliverytorecipientsuccess", "");
            sb.Replace("$datedeliverytorecipientfailed", "");
            sb.Replace("$deliverytorecipientstatusmessage", "");
            return sb.ToString();
        }

        /// <summary>
        /// Fills the wider keyword set from the task and its message; with no task or message the
        /// text is returned unchanged.
        /// </summary>
        private String replaceStandardKeywords(String inSQLString, OzMessageDeliveryTask task) {
            if (task == null) { return inSQLString; }

            if (task.Message == null) { return inSQLString; }
            String textMessage = task.Message.Text;

            String uniqueId = task.Message.Tags.GetTag("ID");

            // Read once, so $now and $currentdatetime get the same value.
            String now = formattedDateTime(OzDateTime.Now);

            String from = prep(task.Message.FromAddress);
            String to = prep(task.Message.ToAddress);

            String connection = prep(task.RoutingResult.ThroughConnectionID);

            // Every $cost placeholder is filled with the literal 0.
            const string cost = "0";

            StringBuilder sb = new StringBuilder(inSQLString);
            sb.Replace("$msgid", prep(task.Message.ID));
            sb.Replace("$acceptedfordeliverytime", formattedDateTime(getCreatedTime(task)));
            // getSubmitTime and getDeliveryTime fall back to the current time when no report
            // exists yet.
            sb.Replace("$deliveredtonetworktime", formattedDateTime(getSubmitTime(task)));
            sb.Replace("$messageid", prep(uniqueId));
            sb.Replace("$deliveredtohandsettime", formattedDateTime(getDeliveryTime(task)));
            sb.Replace("$utcsenttime", formattedDateTime(getSubmitTime(task).ToUniversalTime()));
            sb.Replace("$utcreceivedtime", formattedDateTime(getDeliveryTime(task).ToUniversalTime()));

            // $sender and $originator both take the from address, and $receiver and $recipient
            // both take the to address.
            sb.Replace("$sender", from);
            sb.Replace("$originator", from);
            sb.Replace("$receiver", to);
            sb.Replace("$recipient", to);
            sb.Replace("$now", now);
            sb.Replace("$messagetype", prep(task.Message.Tags.GetTag("NG_ContentType")));
            // $operatornames must be replaced before $operator, or it would become the connection
            // ID followed by "names".
            sb.Replace("$operatornames", connection);
            sb.Replace("$operator", connection);
            sb.Replace("$subject", prep(textMessage));
            sb.Replace("$callbackid", prep(getSubmitReference(task)));
            sb.Replace("$currentdatetime", now);
            sb.Replace("$cost", cost);
            // These two use fixed formats instead of the configured DateFormatString.
            sb.Replace("$currentdate", OzDateTime.Now.ToString("yyyy-MM-dd"));
            sb.Replace("$currenttime", OzDateTime.Now.ToString("HH:mm:ss"));
            sb.Replace("$routename", prep(task.RoutingResult.ThroughConnectionID));
            sb.Replace("$messagedata", prep(textMessage));
            return sb.ToString();
        }

        private string prep(string s) {
            // Every inserted text value passes through here, which applies the configured
            // character substitutions and then the escaping for the configured database type.
            return valueReplace(s);
        }

        /// <summary>
        /// Replaces all keywords related to words by their position in the message, e.g. $1, $2,...
        /// </summary>
        private String replaceWordsByPosition(String inSQLString, OzMessageDeliveryTask task) {
            if (task == null) { return inSQLString; }

            if (task.Message == null) { return inSQLString; }

            // \W+ splits on runs of non-word characters, so "hello, world" yields "hello" and
            // "world"; text that starts with punctuation yields an empty first element, making $1
            // empty.
            Regex r = new Regex("\\W+");
            String[] separated = r.Split(task.Message.Text);

            for (int i = 0; i < separated.Length; i++) {
                // The keyword includes its trailing space, which is consumed: "'$1 '" becomes
                // "'hello'". The same space keeps "$1 " from matching inside "$11 ". $U1 inserts
                // the word in upper case, here "HELLO".
                inSQLString = inSQLString.Replace("$" + (i + 1).ToString() + " ", valueReplace(separated[i]));
                inSQLString = inSQLString.Replace("$U" + (i + 1).ToString() + " ", valueReplace(separated[i].ToUpper()));
            }

            return inSQLString;
        }

        private String replaceTags(String inSQLString, OzMessageDeliveryTask task) {
            if (task == null) { return inSQLString; }

            // Each message tag replaces both "$" plus its exact key and "$" plus its lower-cased
            // key, so a tag named Network fills $Network and $network.
            foreach (KeyValuePair<String, String> kvp in task.Message.Tags.GetTagsCopy()) {
                inSQLString = inSQLString.Replace("$" + kvp.Key, valueReplace(kvp.Value));
                inSQLString = inSQLString.Replace("$" + kvp.Key.ToLowerInvariant(), valueReplace(kvp.Value));
            }

            // can't count pdus at the moment
            inSQLString = inSQLString.Replace("$pducount", "1");

            return inSQLString;
        }


        #endregion


        /// <summary>
        /// Replaces the characters configured on the config form in the value
        /// </summary>
        private String valueReplace(String inSQLString) {
            // A null value becomes empty text. The three configured substitution pairs are applied
            // in order 1, 2, 3, each on the result of the previous one, and the escaping for the
            // configured connection type is applied last.
            if (inSQLString == null) { return ""; }
            replaceKeyValueIn(ref inSQLString, Config.ReplaceCharacter1);
            replaceKeyValueIn(ref inSQLString, Config.ReplaceCharacter2);
            replaceKeyValueIn(ref inSQLString, Config.ReplaceCharacter3);
            return OzC_Database.SQLEscape(inSQLString, Config.DB.ConnectionType);
        }

        private void replaceKeyValueIn(ref String sql, KeyValuePair<string, string> kvp) {
            // A pair with an empty replacement value, or one that OzC_Database.IsEscapeRule
            // matches, is skipped.
            if (string.IsNullOrEmpty(kvp.Value) || OzC_Database.IsEscapeRule(kvp)) { return; }
            sql = sql.Replace(kvp.Key, kvp.Value);
        }

        private DateTime getCreatedTime(OzMessageDeliveryTask task) {
            return task.Message.CreateDate;
        }

        private DateTime getSubmitTime(OzMessageDeliveryTask task) {
            // Falls back to the current time while the message has no submit report.
            if (task.Message.SubmitReport != null) {
                return task.Message.SubmitReport.SubmitResultDate;
            }
            return OzDateTime.Now;
        }

        private string getSubmitReference(OzMessageDeliveryTask task) {
            if (task.Message.SubmitReport != null) {
                return task.Message.SubmitReport.SubmitReference;
            }
            return "";
        }

        private DateTime getDeliveryTime(OzMessageDeliveryTask task) {
            // Uses the first entry of a copy of the delivery report list; an empty list falls back
            // to the current time.
            List<OzDeliveryReport> l = task.Message.GetDeliveryReportListCopy();
            if (l.Count == 0) {
                return OzDateTime.Now;
            }

            return l[0].DeliveryDate;
        }

        /// <summary>
        /// Returns the internaldatetime as a string in the datetime format requested
        /// </summary>
        private String formattedDateTime(DateTime DateOfSubmit) {
            // An invalid DateFormatString makes ToString throw a FormatException; the error is
            // logged and the default DateTime text is returned, so a command is still built.
            try {
                return (DateOfSubmit.ToString(Config.DateFormatString));
            }
            catch (Exception exp) {
                OzLogger.Log(M.LogSource, LogLevel.Error,
                    "Could not convert date time to SQL ready format. The timestamp is " + "'" + DateOfSubmit.ToString() + "'" + ". The format string provided on the config form is: " + Config.DateFormatString + ". " + exp.Message);
                return DateOfSubmit.ToString();
            }
        }

        #region emic state notificaitons

        protected override void PerformMessageCreated(OzMessageDeliveryTask task, OzC source) {
            // Each hook does nothing when its template is empty. On creation the source connection
            // is known, so $toconnection becomes empty text.
            if (string.IsNullOrEmpty(Config.SQLInsert)) { return; }
            convertTaskIntoSQLAndExecute(task.ID, task, Config.SQLInsert, source.ID, "", null, null);
        }

        protected override void PerformMessageForwardedByEngine(OzMessageDeliveryTask task, OzC source, OzC destination) {
            if (string.IsNullOrEmpty(Config.SQLUpdateOnForward)) { return; }
            // On forwarding both the source and the destination connection IDs are known.
            convertTaskIntoSQLAndExecute(task.ID, task, Config.SQLUpdateOnForward, source.ID, destination.ID, null, null);
        }

        protected override void PerformMessageSubmitted(OzMessageDeliveryTask task, OzSubmitReport submitReport, OzC creatorConnection, OzC throughConnection) {
            if (string.IsNullOrEmpty(Config.SQLUpdateOnSubmitAccepted)) { return; }
            // The source comes from the routing result and the destination is the connection name
            // held in the submit report.
            convertTaskIntoSQLAndExecute(task.ID, task, Config.SQLUpdateOnSubmitAccepted, task.RoutingResult.From.ID, submitReport.SubmittedToConnection, submitReport, null);
        }

        protected override void PerformMessageSubmitFailed(OzMessageDeliveryTask task, OzSubmitReport submitReport, OzC creatorConnection, OzC throughConnection) {
            if (string.IsNullOrEmpty(Config.SQLUpdateOnSubmitRejected)) { return; }
            convertTaskIntoSQLAndExecute(task.ID, task, Config.SQLUpdateOnSubmitRejected, task.RoutingResult.From.ID, submitReport.SubmittedToConnection, submitReport, null);
        }

        protected override void PerformMessageDelivered(string taskID, OzDeliveryReport deliveryReport, OzC creatorConnection, OzC throughConnection) {
            if (string.IsNullOrEmpty(Config.SQLUpdateOnDeliverySuccess)) { return; }
            // Delivery events carry only the task ID, so the message content keywords are emptied,
            // and the connection IDs and delivery report supply the rest.
            convertTaskIntoSQLAndExecute(taskID, null, Config.SQLUpdateOnDeliverySuccess, creatorConnection.ID, throughConnection.ID, null, deliveryReport);
        }

        protected override void PerformMessageDeliveryFailed(string taskID, OzDeliveryReport deliveryReport, OzC creatorConnection, OzC throughConnection) {
            if (string.IsNullOrEmpty(Config.SQLUpdateOnDelveryFailure)) { return; }
            convertTaskIntoSQLAndExecute(taskID, null, Config.SQLUpdateOnDelveryFailure, creatorConnection.ID, throughConnection.ID, null, deliveryReport);
        }
        #endregion



        #region Server side logfile

        /// <summary>
        /// Daily log state: the writer stays open between writes and is replaced when the date
        /// changes or after a write error.
        /// </summary>
        private bool logFileOpened = false;
        private DateTime logFileDate;
        private StreamWriter sw;

        private void initTextLogFile() {
            // Setting the date to yesterday with logFileOpened false makes the first write open a
            // file.
            logFileDate = DateTime.Now.AddDays(-1).Date;
            logFileOpened = false;
        }

        private void writeDailySQL(String sqlToExecute) {
            if (!Config.UseDailyTxtLog) { return; }


            // A write after midnight finds logFileDate earlier than today and switches to a new
            // file named for the new day.
            if (logFileDate.Date < DateTime.Now.Date || !logFileOpened) {
                openLogFile();
            }
            if (!logFileOpened) { return; }
            try {
                // A semicolon is added when missing, so every entry in the file ends as a
                // terminated statement.
                if (!sqlToExecute.EndsWith(";")) { sqlToExecute = sqlToExecute + ";"; }
                sw.WriteLine(sqlToExecute);
                sw.Flush();
            }
            catch (Exception exp) {
                OzLogger.Log(M.LogSource, LogLevel.Error, "Cannot write log entry to SQL daily log file " + "'" + sqlToExecute + "'" + exp.Message);
                // After a failed write the file is reopened for later entries; the failed entry is
                // not written again.
                openLogFile();
            }
        }

        private void openLogFile() {
            // Files live in a DailyLog folder under the instance data directory.
            String dir = Path.Combine(InstanceDataDir, "DailyLog");
            String msg = null;
            if (!ZenbeNex.CreateDirIfNe(dir, out msg)) {
                OzLogger.Log(M.LogSource, LogLevel.Error, "Cannot create directory for logging SQL commands " + "'" + dir + "'" + msg);
                logFileOpened = false;
                return;
            }

            // The date is updated before the open attempt; if opening fails, logFileOpened stays
            // false and the next write retries anyway.
            logFileDate = DateTime.Now.Date;
            // yyMMdd gives a two-digit year, month and day, so each day's commands go to their own
            // messages_yyMMdd.sql file.
            String fileName = logFileDate.ToString("yyMMdd");
            String path = Path.Combine(dir, "messages_" + fileName + ".sql");
            try {
                if (sw != null) {
                    // Errors while closing the previous writer are ignored so the new file can
                    // still be opened.
                    try { sw.Close(); }
                    catch { }
                }

                // Opened in append mode with UTF-16 (Encoding.Unicode), so restarting during the
                // same day keeps adding to the existing file.
                sw = new StreamWriter(path, true, Encoding.Unicode);
                logFileOpened = true;
            }
            catch (Exception exp) {
                OzLogger.Log(M.LogSource, LogLevel.Error, "Cannot log SQL commands into file. " + "'" + path + "'" + exp.Message);
                logFileOpened = false;
            }
        }


        #endregion
        #region constructing disposing

        protected override void InitLoadedOrCreated(OzCreateAction createAction) {
            // The base initialisation runs first; the failed-query manager is created next, before
            // any connection is built that receives it.
            base.InitLoadedOrCreated(createAction);
            createFailedQueryManager();
            initTextLogFile();
        }

        protected override void SafeDispose() {
            // Disposes the failed-query manager and clears its field.
            disposeFailedQueryManager();
        }
        #endregion
    }
}
