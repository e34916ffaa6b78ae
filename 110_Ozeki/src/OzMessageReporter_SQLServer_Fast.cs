/*
 * Provides a high-volume message reporter for Microsoft SQL Server and two companions: a config
 * class holding its database settings, and a plain reporter built on the shared database reporter
 * base. The fast reporter owns a private database link, which Connect builds and Disconnect or a
 * configuration update tears down, and it forwards the link's connection events. When the link
 * connects, the reporter creates the connection and m tables if they are absent and caches
 * connection names as integer IDs. Each submit result inserts one m row keyed by creation ticks,
 * and a delivery report later updates that row through the same key. Commands go through the link,
 * or to a failed-query manager when there is no link; that manager also backs the Failed tab.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Ozeki;

namespace Ozeki;

/// <summary>
/// Config stored with the fast reporter: DB holds the connection settings, and DBType names the
/// link class that createDatabaseConnection instantiates.
/// </summary>
[OzA_NiceTypeName("Database reporter config", ShortName = "SQL config")]
[OzA_Icon("OzSystemConfig_icon.svg", Mini16x16 = "")]
[DataContract(Name = "OzConf_MessageReporter_Database_Fast", Namespace = "Ozeki")]
[KnownType("GetKnownTypes")]
public class OzConf_MessageReporter_Database_Fast : OzConf
{
    #region Static ctor

    /// <summary>
    /// Runs once before the type is first used, so the known-type list is filled before any
    /// serialization asks for it.
    /// </summary>
    static OzConf_MessageReporter_Database_Fast()
    {
        loadKnownTypes();
    }
    #endregion

    #region Constructors

    public OzConf_MessageReporter_Database_Fast()
    {
    }

    protected override void InitLoadedOrCreated(OzCreateAction createAction)
    {
        DB = new OzConf_Database();
        DBType = typeof (OzC_Database_SQLServer);
    }

    #endregion

    #region Known types

    private const string TabPageSQL = "SQL";
    private const string GROUPBOX_Create = "Create";
    private const string GROUPBOX_SubmitReport = "Submit report";
    private const string GROUPBOX_DeliveryReport = "Delivery report";
    /// <summary>
    /// Not serialized, because it has no DataMember; createDatabaseConnection overwrites it with
    /// the SQL Server link type before creating the link.
    /// </summary>
    public Type DBType;
    private static Type[] _knownTypes;

    private static void loadKnownTypes()
    {
        // Scans every loaded assembly through reflection for types derived from the generator base
        // class.
        _knownTypes = OzReflection.FindDerivedTypesInAllAssemblies(
            typeof (OzDatabaseConnectionStringGenerator), false);
    }

    [OzA_DoNotObfuscate]
    private static Type[] GetKnownTypes()
    {
        return _knownTypes;
    }

    #endregion

    #region Properties
    
    /// <summary>
    /// This is the only serialized member of the config, and it appears both on the edit form and
    /// in list views.
    /// </summary>
    [DataMember]
    [OzA_Form("DB")]
    [OzA_List("DB")]
    public OzConf_Database DB { get; set; }

    #endregion
}

/// <summary>
/// Writes compact rows to m instead of using the wide messagereport layout. The sending and
/// receiving connections are stored as integer IDs from the connection table, and the status is
/// stored as a number. Only submit results and delivery reports produce SQL.
/// </summary>
[OzA_NiceTypeName(
    "MS SQL Fast", 
    ShortName = "MS SQL Fast",
    LCFrist = "MS SQL Fast",
    Plural = "MS SQL Fast")]
[OzA_Icon("OzDatabaseConnection_SQLExpress.svg", Mini16x16 = "OzDatabaseConnection_SQLExpressMini.svg")]
[OzA_Description("The database reporting connection can be used to save a copy of each message that goes through the system. This reporting option is recommended for high performance systems.")]
[OzA_FormHeader(
    DescriptionLabel = "Please setup your database connection for reporting")]
[DataContract(
    Name = "OzMessageReporter_SQLServer_Fast",
    Namespace = "Ozeki")]
public class OzMessageReporter_SQLServer_Fast : OzMessageReporter, IOzConnectionManagement
{
    
    /// <summary>
    /// _config is the serialized field; Config wraps it and creates a default on first access, so
    /// Config never returns null.
    /// </summary>
    [DataMember]
    public OzConf_MessageReporter_Database_Fast _config;

    /// <summary>
    /// A new control is built on every read and bound to this reporter, for the Connection section
    /// of the details page.
    /// </summary>
    [OzA_Details_ControlTable("Connection", Type = typeof(OzGPC_Container), Section = "Connection", Order = -2)]
    public OzGPC ConnectionState_GPC
    {
        get
        {
            return new OzGPC_ConnectionConnectSwitch(this, new OzGPC_MessageBox(""));
        }
    }

    #region IOzConnectionManagement
    /// <summary>
    /// Private link to the database; it is null whenever the reporter is disconnected, and
    /// ConnectionState, the SQL tab and executeOnDatabase all check for that.
    /// </summary>
    private OzC_Database DatabaseConnection;

    public OzConnectionMode ConnectionMode
    {
        get { return OzConnectionMode.ManualOnly; }
    }
    #endregion
    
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

    #region OzMessageReporter_Database
    /// <summary>
    /// A configuration change rebuilds the link: Disconnect disposes the old link and Connect
    /// creates a new one from the current Config.DB. This also reconnects a reporter that was
    /// disconnected before the change. Other update types go straight to the base.
    /// </summary>
    protected override bool HandleOnUpdated(OzUpdateEventType type)
    {
        if (type == OzUpdateEventType.Configuration)
        {
            Disconnect("");
            Connect();
        }
        return base.HandleOnUpdated(type);
    }

    #endregion

    #region Database connection

    /// <summary>
    /// Always starts by disposing any existing link, so repeated calls never leave two links open.
    /// DBType is forced to the SQL Server link before reflection creates the instance, whatever
    /// value was stored.
    /// </summary>
    protected virtual void createDatabaseConnection()
    {
        disposeDatabaseConnection();

        Config.DBType = typeof (OzC_Database_SQLServer);

        object o =  Activator.CreateInstance(Config.DBType);
        DatabaseConnection = o as OzC_Database;

        // The link is named after this reporter with a _link suffix and takes its settings from
        // Config.DB.
        DatabaseConnection.ConfigOfDBConnection.Name = Name+"_link";
        DatabaseConnection.ConfigOfDBConnection.DB = Config.DB;

        DatabaseConnection.Name = DatabaseConnection.ConfigOfDBConnection.Name;
        DatabaseConnection.MessagingDisabled = true;

        DatabaseConnection.Start();

        // From here on, this reporter logs under the link's log source, and the link reports
        // failed queries to the same manager that the Failed tab shows. _failedQueryManager is
        // created in InitLoadedOrCreated, which must run before Connect.
        M.LogSource = DatabaseConnection.M.LogSource;
        DatabaseConnection.FailedQueryManager = _failedQueryManager;
    }

    /// <summary>
    /// Disconnects, stops and disposes the link in that order, then clears the field so that later
    /// calls do nothing.
    /// </summary>
    protected virtual void disposeDatabaseConnection()
    {
        if (DatabaseConnection==null)
        {
            return;
        }
        DatabaseConnection.Disconnect("");
        DatabaseConnection.Stop();
        DatabaseConnection.Dispose();
        DatabaseConnection = null;
    }

    /// <summary>
    /// True only when a link exists and reports Connected; getConnectionID uses this to avoid
    /// loading IDs from a link that cannot answer.
    /// </summary>
    private bool IsDatabaseReady()
    {
        if (DatabaseConnection == null || DatabaseConnection.ConnectionState != OzConnectionState.Connected)
        {
            return false;
        }
        return true;
    }

    #endregion

    #region Overrides of OzMessageReporter

    /// <summary>
    /// The reporter counts as configured only when Config.DB exists and has a non-empty connection
    /// string.
    /// </summary>
    protected override bool IsConfigured()
    {
        if (Config.DB==null)
        {
            return false;
        }
        return !string.IsNullOrEmpty(Config.DB.ConnectionString);
    }

    #endregion

    #region IOzConnectionManagement
    public OzDesiredConnectionState DesiredConnectionState { get; set; }

    /// <summary>
    /// Order matters. The link is created, counted as a user, protected in the connection manager
    /// and subscribed before its own Connect, so its Connected event reaches DbConn_OnConnected and
    /// triggers table setup. If the link already reports Connected, no Connect call is made and
    /// only the log line is written.
    /// </summary>
    public override void Connect()
    {
        DesiredConnectionState = OzDesiredConnectionState.Connected;
        createDatabaseConnection();
        if (DatabaseConnection == null)
        {
            OzLogger.Log(M.LogSource, LogLevel.Error, "No database connection is configured. Cannot connect database messaging.");
            Disconnect("");
            return;
        }
        // Paired with the decrement in Disconnect, which removes the protection flag added next
        // once the count drops below 1.
        DatabaseConnection.ActiveUsers++;
        OzConnectionManager.Instance.ConstraintProtectedItems.AddProtectedModifiableItem(DatabaseConnection);
        subscribeForEvents();

        if (DatabaseConnection.ConnectionState != OzConnectionState.Connected)
        {
            DatabaseConnection.Connect();
        }
        else
        {
            OzLogger.Log(M.LogSource, LogLevel.Info, "Database connection established. " + DatabaseConnection);
        }
        // Rebuilds the SQL console content against the new link, if that tab has been built.
        updateSQLConsole();

        base.Connect();
    }

    /// <summary>
    /// Records the desired state first, then releases the link. The user count goes down, and
    /// protection is removed once no users remain. Events are unsubscribed before disposal, so the
    /// teardown does not forward Disconnecting or Disconnected to this reporter's listeners. With
    /// no link, only the base Disconnect runs.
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

    /// <summary>
    /// Mirrors the link's state; with no link, the reporter reports Disconnected.
    /// </summary>
    public virtual OzConnectionState ConnectionState
    {
        get
        {
            if (DatabaseConnection == null)
            {
                return OzConnectionState.Disconnected;
            }
            return DatabaseConnection.ConnectionState;
        }
    }

    /// <summary>
    /// Returns empty text when there is no link.
    /// </summary>
    public virtual string ConnectionStateInfo
    {
        get
        {
            if (DatabaseConnection == null)
            {
                return "";
            }
            return DatabaseConnection.ConnectionStateInfo;
        }
    }

    public void ConnectionLost(string reason = "")
    {
    }

    public event EventHandler<OzConnEventArgs> OnConnecting;
    public event EventHandler<OzConnEventArgs> OnConnected;
    public event EventHandler<OzConnEventArgs> OnDisconnecting;
    public event EventHandler<OzConnEventArgs> OnDisconnected;
    public event EventHandler<OzConnStateTextArgs> OnStatusTextChanged;
    public event EventHandler OnDisposed;

    /// <summary>
    /// Forwards the link's four connection events through the Db-Conn handlers below; it must be
    /// called on the same link that unsubscribeFromEvents later detaches from.
    /// </summary>
    private void subscribeForEvents()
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

    /// <summary>
    /// Removes exactly the handlers added in subscribeForEvents, so it has to run while
    /// DatabaseConnection still refers to that link, before disposal clears the field.
    /// </summary>
    private void unsubscribeFromEvents()
    {
        if (DatabaseConnection == null)
        {
            return;
        }
        DatabaseConnection.OnConnecting -= DbConn_OnConnecting;
        DatabaseConnection.OnConnected -= DbConn_OnConnected;
        DatabaseConnection.OnDisconnected -= DbConn_OnDisconnected;
        DatabaseConnection.OnDisconnecting -= DbConn_OnDisconnecting;
    }

    private void DbConn_OnConnecting(object sender, OzConnEventArgs e)
    {
        OnConnecting.Raise(sender, e);
    }

    /// <summary>
    /// Table creation runs before ID loading because loadConnectionIDs reads the connection table
    /// that executeDatabaseInit creates when it is missing.
    /// </summary>
    private void DbConn_OnConnected(object sender, OzConnEventArgs e)
    {
        OzLogger.Log(M.LogSource, LogLevel.Info, "Database connection established. " + DatabaseConnection);
        OnConnected.Raise(sender, e);
        executeDatabaseInit();
        loadConnectionIDs();
    }

    private void DbConn_OnDisconnecting(object sender, OzConnEventArgs e)
    {
        OnDisconnecting.Raise(sender, e);
    }

    private void DbConn_OnDisconnected(object sender, OzConnEventArgs e)
    {
        OzLogger.Log(M.LogSource, LogLevel.Info, "Database connection lost. " + DatabaseConnection);
        OnDisconnected.Raise(sender, e);
    }
    #endregion

    #region DB handling

    /// <summary>
    /// Maps connection names to the integers stored in fc and tc; the dictionary object itself is
    /// the lock for all access.
    /// </summary>
    private Dictionary<string, int> ConnectionIDs;
    /// <summary>
    /// Set only after a SELECT from the connection table has filled the cache; until then,
    /// getConnectionID retries the load whenever the link is ready.
    /// </summary>
    private bool connectionIDsLoaded;

    /// <summary>
    /// Skips null or empty commands and logs any exception together with the failing SQL text
    /// instead of throwing, so an error while sending does not propagate into the Perform methods.
    /// </summary>
    private void execute(string SQLCommand)
    {
        try
        {
            if (string.IsNullOrEmpty(SQLCommand))
            {
                return;
            }
            executeOnDatabase(SQLCommand);
        }
        catch (Exception e)
        {
            OzLoggerAdvanced.LogException(M.LogSource, e, "Error during execution sql command: "+SQLCommand);
        }
    }

    /// <summary>
    /// Without a link, the command is not dropped; it is handed to the failed-query manager, the
    /// same one the link was given.
    /// </summary>
    protected virtual void executeOnDatabase(string SQLCommand)
    {
        OzSQLCommand command = OzC_Database.CreateSQLCommand(SQLCommand);
        command.Later = true;
        command.LogSource = M.LogSource;
        if (DatabaseConnection != null)
        {
            DatabaseConnection.Execute(command);
        }
        else
        {
            _failedQueryManager.HandleFailedSQLExecution(command);
        }
    }

    /// <summary>
    /// Created once at initialization and never replaced, so every lock on ConnectionIDs uses the
    /// same object.
    /// </summary>
    private void createConnectionIDs()
    {
        ConnectionIDs = new Dictionary<string, int>();
    }

    /// <summary>
    /// Blocks on ExecuteAndWait for the id,name rows. Existing cache entries win: a name already
    /// present keeps its ID and the database row is ignored. Example: rows (0,A),(1,B) give A→0 and
    /// B→1. A null result, or a parse error caught below, returns without setting
    /// connectionIDsLoaded, so a later lookup retries the load.
    /// </summary>
    private void loadConnectionIDs()
    {
        string command = "SELECT id,name FROM connection";
        try
        {
            OzSQLCommand qPrepared = OzC_Database.CreateSQLCommand(command);
            qPrepared.Later = true;
            qPrepared.LogSource = M.LogSource;
            OzSQLCommand resultque = DatabaseConnection.ExecuteAndWait(qPrepared);
            if (resultque.Results == null)
            {
                return;
            }
            lock (ConnectionIDs)
            {
                for (int i = 0; i < resultque.Results.Length; i++)
                {
                    int id = int.Parse(resultque.Results[i][0]);
                    string name = resultque.Results[i][1];
                    if (!ConnectionIDs.ContainsKey(name))
                    {
                        ConnectionIDs.Add(name,id);
                    }
                }
                connectionIDsLoaded = true;
            }
        }
        catch (Exception e)
        {
            OzLoggerAdvanced.LogException(M.LogSource, e, "Error during execution sql command: " + command);
        }
    }

    /// <summary>
    /// Under the cache lock, this loads the cache lazily if needed and the link is connected, then
    /// returns the cached ID. Otherwise it allocates the next ID, caches it and sends an INSERT
    /// into connection. loadConnectionIDs takes the same lock again, which C# lock allows on the
    /// same thread.
    /// </summary>
    private int getConnectionID(string connectionName)
    {
        lock (ConnectionIDs)
        {
            if (!connectionIDsLoaded && IsDatabaseReady())
            {
                loadConnectionIDs();
            }
            if (ConnectionIDs.ContainsKey(connectionName))
            {
                return ConnectionIDs[connectionName];
            }
            int ID = getNextConnectionID();
            ConnectionIDs.Add(connectionName,ID);
            // The name has its single quotes doubled so it stays one literal; the ID is also
            // written in quotes, and SQL Server converts it into the int column.
            string createid = "INSERT INTO connection (id,name) VALUES ('" + ID + "','" + connectionName.Replace("'", "''") + "')";
            execute(createid);
            return ID;
        }

    }

    /// <summary>
    /// The next ID is one above the largest cached ID, or 0 for an empty cache; for cached IDs {0,
    /// 3, 5} it returns 6.
    /// </summary>
    private int getNextConnectionID()
    {
        if (ConnectionIDs.Count == 0)
        {
            return 0;
        }
        return ConnectionIDs.Values.ToArray().Max() + 1;
    }
    /// <summary>
    /// Runs the guarded CREATE script every time the link connects; the existence checks leave
    /// existing tables untouched on repeat runs.
    /// </summary>
    private void executeDatabaseInit()
    {
        string sampletable;
        sampletable = GetSampleTableToExecute();
        execute(sampletable);
    }

    #endregion

    #region GUI objects

    /// <summary>
    /// Tab order is: SQL console (only while a link exists), Configure, Events, Table layout, then
    /// Failed queries.
    /// </summary>
    public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
    {
        List<OzProvidedTabPage> tabs = new List<OzProvidedTabPage>();
        OzProvidedTabPage sqlTab = createTab_SQLConsole();
        if (sqlTab != null)
        {
            tabs.Add(sqlTab);
        }
        tabs.Add(OzGPC_EntityDetails.createTab_Configure(this));
        tabs.Add(OzGPC_EntityDetails.createTab_Events(this));
        OzProvidedTabPage helpTab = createHelp();
        if (helpTab != null)
        {
            tabs.Add(helpTab);
        }
        tabs.Add(createTabPage_FailedQueries());
        return tabs;
    }

    #region Failed queries

    /// <summary>
    /// Built on every GetTabs call from the current link, which may be null, and the failed-query
    /// manager.
    /// </summary>
    protected OzProvidedTabPage createTabPage_FailedQueries()
    {
        OzGPC_NavigationPanel_DatabaseQueries queriesPanel = new OzGPC_NavigationPanel_DatabaseQueries(DatabaseConnection, _failedQueryManager);
        queriesPanel.CSS.Box.Height = "100%";
        queriesPanel.CSSUpdate();
        return new OzProvidedTabPage("Failed", queriesPanel, "databases_top_menu.svg");
    }
    private void createFailedQueryManager()
    {
        // Keyed by this reporter's ID; it is created at initialization and released only in
        // SafeDispose, so it survives reconnects.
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

    #endregion


    #region SQL Console
    /// <summary>
    /// Returns null when there is no link, so GetTabs omits the tab. The container is kept in a
    /// field so that updateSQLConsole can swap its content when the link changes.
    /// </summary>
    protected OzProvidedTabPage createTab_SQLConsole()
    {
        if (DatabaseConnection == null)
        {
            return null;
        }
        sqlGPC = createSQLGPC();
        sqlConsoleContainer = new OzGPC_Container();
        sqlConsoleContainer.CSS.Box.Width = "100%";
        sqlConsoleContainer.CSSUpdate();
        sqlConsoleContainer.Content = sqlGPC;
        return new OzProvidedTabPage("SQL", sqlConsoleContainer, "databases_top_menu.svg", OzVisibility.Visible, "OzRedControlButton OzControlButton");
    }

    private OzGPC_Container sqlConsoleContainer;
    private OzGPC sqlGPC;
    private OzDatabaseFailedQueryManager _failedQueryManager;

    /// <summary>
    /// With no link, the console shows a prompt label instead of the link's test control.
    /// </summary>
    private OzGPC createSQLGPC()
    {
        if (DatabaseConnection == null)
        {
            return new OzGPC_Label("Please setup a database connection!");
        }
        setupSQLTemplates();
        return DatabaseConnection.GetTestGPC();
    }

    /// <summary>
    /// Clears the list before adding, so each rebuild leaves exactly one saved query instead of
    /// accumulating copies.
    /// </summary>
    private void setupSQLTemplates()
    {
        if (DatabaseConnection == null)
        {
            return;
        }
        DatabaseConnection.SavedQueryManager.Clear();
        DatabaseConnection.SavedQueryManager.Add(new OzSQLTemplate("select * from messagereport;"));
    }

    /// <summary>
    /// Does nothing until the SQL tab has been built once. After that, it disposes the old content,
    /// builds new content for the current link (a prompt label after Disconnect) and refreshes the
    /// container.
    /// </summary>
    private void updateSQLConsole()
    {
        if (sqlConsoleContainer==null)
        {
            return;
        }
        if (sqlConsoleContainer.Content != null)
        {
            sqlConsoleContainer.Content.Dispose();
        }
        sqlGPC = createSQLGPC();
        sqlConsoleContainer.Content = sqlGPC;
        sqlConsoleContainer.Refresh();
    }
    #endregion

    #region Help

    /// <summary>
    /// Wraps the commented layout in pre tags so its line breaks and column alignment survive in
    /// the page.
    /// </summary>
    protected OzProvidedTabPage createHelp()
    {
        string content = GetSampleTableToDisplay();
        if (content==null)
        {
            return null;
        }
        OzGPC_HtmlRaw links = new OzGPC_HtmlRaw("<pre>"+ content +"</pre>");
        return new OzProvidedTabPage("Table layout", links, "databases_top_menu.svg");
    }

    /// <summary>
    /// Runs on every connect. The sysobjects checks with xtype 'U' look for an existing user table
    /// by name, so each CREATE runs only when its table is missing. The index on m(id) sits inside
    /// the same BEGIN/END block, so it is created only together with the table.
    /// </summary>
    private string GetSampleTableToExecute()
    {
        return @"
if not exists (select * from sysobjects where name='connection' and xtype='U')
CREATE TABLE connection
(
    id int,
    name varchar(64)
);

if not exists (select * from sysobjects where name='m' and xtype='U')
BEGIN
CREATE TABLE m      
(
    id bigint,
    fc int,           
    fa varchar(24),  
    tc int,           
    ta varchar(24),   
    m varchar(2048),  
    dc datetime,     
    ds datetime,      
    dd datetime,      
    r varchar(256),  
    e varchar(256),   
    c int,           
    s int           
);

CREATE INDEX mid on m(id);
END;
";
    }

    /// <summary>
    /// Display-only copy of the same layout, with column notes and without the existence checks; it
    /// is used only by createHelp and never sent to the database.
    /// </summary>
    private string GetSampleTableToDisplay()
    {
        return @"
CREATE TABLE connection
(
    id int,
    name varchar(64)
);

CREATE TABLE m        -- messages
(
    id bigint,
    fc int,           -- from connection
    fa varchar(24),   -- from address
    tc int,           -- to connection
    ta varchar(24),   -- to address
    m varchar(2048),  -- message
    dc datetime,      -- created date
    ds datetime,      -- submitted date
    dd datetime,      -- delivered date
    r varchar(256),   -- submit reference
    e varchar(256),   -- error message
    c int,            -- pdu count
    s int             -- status code: 
                      --  1 - submit success
                      --  2 - submit failed 
                      --  3 - delivered 
                      --  4 - delivery failed
);

CREATE INDEX mid on m(id);
";
    }

    #endregion

    #endregion

    #region DB Messaging
    /// <summary>
    /// Nothing is written when a message is created or forwarded; the m row first appears with the
    /// submit result.
    /// </summary>
    protected override void PerformMessageCreated(OzMessageDeliveryTask task, OzC source)
    {
    }

    protected override void PerformMessageForwardedByEngine(OzMessageDeliveryTask task, OzC source, OzC destination)
    {
    }

    /// <summary>
    /// Inserts one m row with status 1. The id comes from the message's creation ticks and is the
    /// key that delivery reports later update. fc and tc are cached connection IDs, and looking
    /// them up may first insert new connection rows. Text values have their single quotes doubled.
    /// </summary>
    protected override void PerformMessageSubmitted(OzMessageDeliveryTask task, OzSubmitReport submitReport, OzC creatorConnection, OzC throughConnection)
    {

        StringBuilder sb = new StringBuilder(2048);
        sb.Append(@"INSERT INTO m (id,fc,fa,tc,ta,m,dc,ds,r,c,s) VALUES ('");
        sb.Append(getIDFromDate(task.Message.CreateDate));
        sb.Append("','");
        sb.Append(getConnectionID(creatorConnection.ID));
        sb.Append("','");
        sb.Append(task.Message.FromAddress.Replace("'", "''"));
        sb.Append("','");
        sb.Append(getConnectionID(throughConnection.ID));
        sb.Append("','");
        sb.Append(task.Message.ToAddress.Replace("'", "''"));
        sb.Append("','");
        sb.Append(CyneTraStrings.GetFrontWithDots(task.Message.Text, 1024).Replace("'", "''"));
        sb.Append("','");
        // dc is the earlier of the creation time and the submit result time, so dc never lies
        // after ds. Example: created 10:00:05 with a result at 10:00:03 gives dc = ds = 10:00:03.
        sb.Append(getMin(task.Message.CreateDate, submitReport.SubmitResultDate).ToString("yyyy-MM-dd HH:mm:ss"));
        sb.Append("','");
        sb.Append(submitReport.SubmitResultDate.ToString("yyyy-MM-dd HH:mm:ss"));
        sb.Append("','");
        sb.Append(CyneTraStrings.GetFrontWithDots(submitReport.StatusMessage, 128).Replace("'", "''"));
        sb.Append("','");
        sb.Append(getPDUCount(task));
        sb.Append(@"','1');");
        string sqlcommand = sb.ToString();
        execute(sqlcommand);
    }

    private DateTime getMin(DateTime a, DateTime b)
    {
        if (b > a)
        {
            return a;
        }
        return b;
    }

    /// <summary>
    /// Uses the pducount tag when it is present, with quotes doubled; otherwise it returns 1.
    /// </summary>
    private string getPDUCount(OzMessageDeliveryTask t)
    {
        string pducount = t.Message.Tags.GetTag("pducount");
        if (!string.IsNullOrEmpty(pducount))
        {
            return pducount.Replace("'", "''");
        }
        return "1";
    }

    /// <summary>
    /// Same row layout as the success insert, except that the status message goes to e instead of r
    /// and the status code is 2.
    /// </summary>
    protected override void PerformMessageSubmitFailed(OzMessageDeliveryTask task, OzSubmitReport submitReport, OzC creatorConnection, OzC throughConnection)
    {
        StringBuilder sb = new StringBuilder(2048);
        sb.Append(@"INSERT INTO m (id,fc,fa,tc,ta,m,dc,ds,e,c,s) VALUES ('");
        sb.Append(getIDFromDate(task.Message.CreateDate));
        sb.Append("','");
        sb.Append(getConnectionID(creatorConnection.ID));
        sb.Append("','");
        sb.Append(task.Message.FromAddress.Replace("'", "''"));
        sb.Append("','");
        sb.Append(getConnectionID(throughConnection.ID));
        sb.Append("','");
        sb.Append(task.Message.ToAddress.Replace("'", "''"));
        sb.Append("','");
        sb.Append(CyneTraStrings.GetFrontWithDots(task.Message.Text, 1024).Replace("'", "''"));
        sb.Append("','");
        sb.Append(getMin(task.Message.CreateDate, submitReport.SubmitResultDate).ToString("yyyy-MM-dd HH:mm:ss"));
        sb.Append("','");
        sb.Append(submitReport.SubmitResultDate.ToString("yyyy-MM-dd HH:mm:ss"));
        sb.Append("','");
        sb.Append(CyneTraStrings.GetFrontWithDots(submitReport.StatusMessage, 128).Replace("'", "''"));
        sb.Append("','");
        sb.Append(getPDUCount(task));
        sb.Append(@"','2');");
        string sqlcommand = sb.ToString();
        execute(sqlcommand);
    }

    /// <summary>
    /// Tick count of the fixed reference date set in InitLoadedOrCreated; subtracting it keeps row
    /// keys smaller than raw tick counts.
    /// </summary>
    private long dt2000;

    /// <summary>
    /// Ticks are 100 ns units, so a creation time one second after the reference gives 10,000,000.
    /// Times before the reference give negative IDs, and equal creation times give equal IDs.
    /// </summary>
    private long getIDFromDate(DateTime d)
    {
        return d.Ticks - dt2000;
    }

    /// <summary>
    /// Finds the row through the report's CreateDate, which must equal the message's creation time
    /// to the tick; otherwise no row matches and nothing is updated. Sets status 3 and the delivery
    /// date dd.
    /// </summary>
    protected override void PerformMessageDelivered(string taskID, OzDeliveryReport deliveryReport, OzC creatorConnection, OzC throughConnection)
    {
        StringBuilder sb = new StringBuilder(2048);
        sb.Append(@"UPDATE m SET s='3', dd='");
        sb.Append(deliveryReport.DeliveryDate.ToString("yyyy-MM-dd HH:mm:ss"));
        sb.Append(@"' WHERE id='");
        sb.Append(getIDFromDate(deliveryReport.CreateDate));
        sb.Append(@"';");
        string sqlcommand = sb.ToString();
        execute(sqlcommand);
    }

    /// <summary>
    /// Uses the same match as the delivered update, and sets status 4, dd and the error text e with
    /// its quotes doubled.
    /// </summary>
    protected override void PerformMessageDeliveryFailed(string taskID, OzDeliveryReport deliveryReport, OzC creatorConnection, OzC throughConnection)
    {
        StringBuilder sb = new StringBuilder(2048);
        sb.Append(@"UPDATE m SET s='4', dd='");
        sb.Append(deliveryReport.DeliveryDate.ToString("yyyy-MM-dd HH:mm:ss"));
        sb.Append(@"', e='");
        sb.Append(CyneTraStrings.GetFrontWithDots(deliveryReport.StatusMessage, 128).Replace("'", "''"));
        sb.Append(@"' WHERE id='");
        sb.Append(getIDFromDate(deliveryReport.CreateDate));
        sb.Append(@"';");
        string sqlcommand = sb.ToString();
        execute(sqlcommand);
    }

    #endregion

    #region Overrides of OzItem

    /// <summary>
    /// dt2000 is set first so getIDFromDate is ready. Config.DB is changed only after the base
    /// call, and the connection type and generator are reset to SQL Server on every load. The
    /// failed-query manager and an empty ID cache are created here because Connect and
    /// getConnectionID both depend on them.
    /// </summary>
    protected override void InitLoadedOrCreated(OzCreateAction createAction)
    {
        dt2000 = (new DateTime(2000, 1, 1)).Ticks; 
        base.InitLoadedOrCreated(createAction);
        Config.DB.ConnectionType = OzDatabaseConnectionType.SQLServer;
        Config.DB.ConnectionDetails = new OzDatabaseConnStringGen_SQLServer();
        createFailedQueryManager();
        createConnectionIDs();
    }

    #endregion

    protected override void SafeDispose()
    {
        disposeFailedQueryManager();
    }
}

/// <summary>
/// Plain SQL Server reporter on the shared database reporter base. It uses the wide messagereport
/// table and the same queries as the SQLExpress variant, and differs only in connection type,
/// generator and link class.
/// </summary>
[OzA_NiceTypeName(
    "MS SQL Reporting",
    ShortName = "MS SQL",
    LCFrist = "MS SQL",
    Plural = "MS SQL")]
[OzA_Icon("OzDatabaseConnection_SQLExpress.svg", Mini16x16 = "OzDatabaseConnection_SQLExpressMini.svg")]
[OzA_Description("The MS SQL reporting connection can be used to save a copy of each SMS message that goes through the system. This information can be used for billing, accounting or other purposes.")]
[OzA_FormHeader(
    DescriptionLabel = "Please setup your MS SQL connection for reporting")]
[DataContract(
    Name = "OzMessageReporter_SQLServer",
    Namespace = "Ozeki")]
public class OzMessageReporter_SQLServer : OzMessageReporter_Database
{

    #region Constructors

    /// <summary>
    /// Applied at construction, so new instances already carry SQL Server settings before loading.
    /// </summary>
    public OzMessageReporter_SQLServer()
    {
        Config.DB.ConnectionType = OzDatabaseConnectionType.SQLServer;
        Config.DB.ConnectionDetails = new OzDatabaseConnStringGen_SQLServer();
    }

    protected override void InitLoadedOrCreated(OzCreateAction createAction)
    {
        // Set before the base call so DBType is in place when the inherited initialization runs.
        Config.DBType = typeof(OzC_Database_SQLServer);
        base.InitLoadedOrCreated(createAction);
    }
        
    #endregion

    #region Override database handling

    protected override string GetSampleTable()
    {
        return @"
CREATE TABLE messagereport
(
    logid int IDENTITY (1,1),
    messageid varchar(64),
    fromconnection varchar(64),
    fromaddress varchar(64),
    requestedconnection varchar(64),
    toconnection varchar(64),
    toaddress varchar(64),
    messagetext varchar(1024),
    route varchar(64),
    datecreated varchar(30),
    datedeliverytoconnectionsuccess varchar(30),
    datedeliverytoconnectionfailed varchar(30),
    deliverytoconnectionreference varchar(256),
    deliverytoconnectionstatusmessage varchar(1024),
    datedeliverytorecipientsuccess varchar(30),
    datedeliverytorecipientfailed varchar(30),
    deliverytorecipientstatusmessage varchar(1024),
    status varchar(64),
    pducount int
) 
";
    }

    public override string SQL_MessageCount(
        string fromday, 
        string today, 
        string where)
    {
        // Style 23 gives yyyy-mm-dd text, so the inclusive range comparison against fromday and
        // today works as a text comparison; the result is one row per day, newest first.
        return "SELECT "+
               "convert(varchar,convert(date,"+
               "datecreated), 23) as day,"+
               "count(*) as Cnt " +
               "FROM messagereport " +
               "WHERE convert(varchar,convert(date,datecreated), 23)>='" +
               quoteLiteral(fromday) + 
               "' and convert(varchar,convert(date,datecreated), 23)<='" +
               quoteLiteral(today) + 
               "' " + where + "" +
               "GROUP BY convert(varchar,convert(date,"+
               "datecreated), 23) "+
               "ORDER BY convert(varchar,convert(date,datecreated), 23) desc";
    }

    public override string SQL_DeliveryState(
        string fromday, 
        string today, 
        string where)
    {
        // Counts rows per status within the same inclusive day range.
        return "SELECT status,"+
               "count(*) as Cnt " +
               "FROM messagereport " +
               "WHERE convert(varchar,convert(date,datecreated), 23)>='" +
               quoteLiteral(fromday) + 
               "' and convert(varchar,convert(date,datecreated), 23)<='" +
               quoteLiteral(today) + 
               "' " + where + "" +
               "GROUP BY status " +
               "ORDER BY status desc";
    }

    /// <summary>
    /// Doubles single quotes, e.g. it's becomes it''s; null stays null and adds nothing to the
    /// query text.
    /// </summary>
    private static string quoteLiteral(string value)
    {
        return value == null ? null : value.Replace("'", "''");
    }
    #endregion
}
