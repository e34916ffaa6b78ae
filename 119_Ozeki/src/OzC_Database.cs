/*
 * Wraps one ADO.NET DbConnection, whose provider class is chosen by the configured database kind,
 * and runs all SQL through a dedicated worker thread while also answering chat messages that begin
 * with SQL keywords. Connecting runs on that thread, and StateChange events from the connection
 * drive the connected and disconnected callbacks; each successful open also starts a retry of
 * queued failed queries. A request goes from ExecuteAndWait or Execute through CreateSQLCommand
 * and ExecuteOnThread to DoExecute, which either appends it to a postponed-statements file or runs
 * it now through SQLExecute and LoadResult. The request's ExecutionCompleted event wakes the
 * waiting caller. Failed requests can go to a failed-query manager, which a one-minute background
 * schedule retries. PerformInitLoadedOrCreated has to run before the logging and chat methods,
 * because it creates the lists they lock and search.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Ozeki.Common;
using Ozeki.Ext;
using Ozeki.Gui;
using Oracle.ManagedDataAccess.Client;
using Ozeki.Ext.Database;
using Ozeki.Gui.Page;
using System.Text;

namespace Ozeki
{
    /// <summary>
    /// This component represents a database connection.
    /// This is a software component. It plugs into your application.
    /// It allows you to make SQL queries and manipulate database tables.
    /// You may create tables, insert rows, delete rows and query data.
    /// A database query can be executed when a message is received.
    /// The component also can forward the result in a message.
    /// </summary>
    [OzA_NiceTypeName("Database connection", ShortName = "SQL queries")]
    [OzA_Icon(@"SQL_Database_TypeIcon.svg", Mini16x16 = @"OzDatabaseConnection_Mini.svg")]
    [OzA_Description("This is a Database connection. It allows you to execute SQL queries on your database tables.")]
    [OzA_FormHeader(ButtonType = OzButtonSet.OkCancel, DisplayStyle = OzFormStyle.FullForm, DescriptionLabel = "Please provide the database configuration details. You may connect to MySQL, Microsoft SQL server, Oracle, etc.")]
    [System.Runtime.Serialization.DataContract(Name = "OzC_Database", Namespace = "Ozeki")]
    [System.Runtime.Serialization.KnownType(typeof(OzConf_C_Database))]
    public class OzC_Database : OzC_Chat, IOzTabpageProvider, IOzDatabaseConnection, IOzChat
    {
        #region FRIENDLY METHODS -----------------------------------------------

        /// <summary>
        /// The method executes the query passed and it
        /// waits until the query completes.
        /// </summary>
        /// <param name="sql">The query will be executed.
        /// Example:
        ///  "SELECT FirstName FROM Employee WHERE Id = 5"</param>
        /// <returns>This is the query result.</returns>
        public string GetString(string sql)
        {
            // ExecuteAndWait blocks until the SQL thread has finished. A failed run, and a command
            // that CreateSQLCommand rejects, both give "" here instead of an exception.
            OzSQLCommand sqlRes = ExecuteAndWait(sql);
            if (sqlRes.IsSuccess == false) return "";
            // A result with no rows or no columns also gives "". So does a NULL cell, because
            // ReadRecord turns DBNull into "", so an empty string cannot tell these cases apart.
            if (sqlRes.Results == null || sqlRes.Results.Length == 0 || sqlRes.Results[0].Length == 0) return "";
            return sqlRes.Results[0][0];
        }

        /// <summary>
        /// Gets the int data.
        /// </summary>
        /// <returns>The int data.</returns>
        /// <param name="sql">Sql.</param>
        public int GetIntData(string sql)
        {
            // Follows the same path as GetString, but every failure gives 0. This includes text
            // that Int32.TryParse rejects, such as "12.5" or "abc", so a returned 0 may not be a
            // real zero.
            OzSQLCommand sqlRes = ExecuteAndWait(sql);
            int i;
            if (sqlRes.IsSuccess == false) return 0;
            if (sqlRes.Results == null || sqlRes.Results.Length == 0 || sqlRes.Results[0].Length == 0) return 0;
            if (!Int32.TryParse(sqlRes.Results[0][0], out i))
                return 0;
            return i;
        }

        /// <summary>
        /// The method protectes an actual parameter value from SQL injection attack.
        /// You should escape all parameters manually when creating
        /// dynamic SQL queries.
        /// </summary>
        /// <param name="sql">An SQL query string built from parameters.</param>
        /// <returns>The escaped SQL query.</returns>
        public string SQLEscape(string sql)
        {
            // Escapes by the connection kind in the current configuration, so the text has to be
            // escaped again if that kind is changed.
            return SQLEscape(sql, ConfigOfDBConnection.DB.ConnectionType);
        }

        /// <summary>
        /// The value escaped for a quoted literal of the given database kind: only MySQL reads a
        /// backslash as an escape, the others end the literal at any quote unless it is doubled.
        /// </summary>
        public static string SQLEscape(string sql, OzDatabaseConnectionType connectionType)
        {
            // For every kind except MySQL, only the single quote is doubled: O'Brien becomes
            // O''Brien. Backslashes and double quotes pass through unchanged.
            if (connectionType != OzDatabaseConnectionType.MYSQL)
                return sql.Replace("'", "''");
            // The backslash is doubled first, so the backslashes added by the next two steps are
            // not doubled again. Traced on a'b\: step 1 gives a'b\\ and step 2 gives a\'b\\. In
            // the opposite order, step 2 gives a\'b and step 1 then gives a\\'b, where the quote
            // ends the literal.
            sql = sql.Replace("\\", "\\\\"); // 1 replace \ with \\
            sql = sql.Replace("'", "\\'"); // 2 replace ' with \'
            sql = sql.Replace("\"", "\\\"");  // 3 replace " with \"
            return sql;
        }

        /// <summary>
        /// True for a replacement rule that itself escapes a quote or a backslash (the default
        /// ones, e.g. ' to \' or ''): SQLEscape escapes by the database kind, so applied as well
        /// such a rule would escape twice.
        /// </summary>
        public static bool IsEscapeRule(KeyValuePair<string, string> rule)
        {
            // The key must occur in the three-character text made of single quote, double quote
            // and backslash. The value must be a backslash plus the key, or the key twice. For
            // example, (', \') and (', '') return true, while (', `) returns false.
            return "'\"\\".Contains(rule.Key) && (rule.Value == "\\" + rule.Key || rule.Value == rule.Key + rule.Key);
        }

        /// <summary>
        /// The method protects a parameter from SQL injection.
        /// The method escapes a parameter and removes the whitespaces.
        /// "SQLEscape = Trim + the changes of SQLEscape."
        /// </summary>
        /// <param name="sql">An actual parameter that will be injected to the body
        /// of an SQL query.</param>
        /// <returns>The escaped parameter.</returns>
        public string SQLEscapeAndTrim(string sql)
        {
            // Escaping replaces characters only with non-whitespace text, so trimming afterwards
            // gives the same result as trimming first. Any leading or trailing spaces in the value
            // are dropped.
            sql = SQLEscape(sql);
            return sql.Trim();
        }

        /// <summary>
        /// The method calculates
        /// the number of records in a table.
        /// </summary>
        /// <param name="tableName">The table name for obtaining number of records.</param>
        /// <returns>The number of records.</returns>
        public int GetRecordCount(string tableName)
        {
            // The table name goes into the statement exactly as given. COUNT(*) returns a single
            // row, and its first cell holds the count that is parsed below.
            string sql = "SELECT count(*) from " + tableName;
            OzSQLCommand sqlRes = ExecuteAndWait(sql);
            int i;

            if (sqlRes.IsSuccess == false) return 0;
            if (!Int32.TryParse(sqlRes.Results[0][0], out i))
                return 0;
            return i;
        }


        #endregion

        #region POWER 

        /// <summary>
        /// Attaches the two power types to this component through the base class.
        /// </summary>
        protected override void CreatePowers()
        {
            base.CreatePower(typeof(OzPowerKeepConnection));
            base.CreatePower(typeof(OzPowerEventLog));

        }

        #endregion

        #region LOGGING

        /// <summary>
        /// Extra log targets that receive every LogMessage call besides the entity's own source.
        /// The list is created in PerformInitLoadedOrCreated, and locking a null list throws, so
        /// AddLogger, RemoveLogger and LogMessage must not run before initialization.
        /// </summary>
        private List<OzLogSource> connectionLoggers = null;


        /// <summary>
        /// The method sends a log message to the loggers.
        /// </summary>
        /// <param name="level">The log level</param>
        /// <param name="msg">The message.</param>
        protected void LogMessage(LogLevel level, string msg)
        {
            // send to entity loggers
            OzLogger.Log(this.M.LogSource, level, msg);

            // send to supplementary loggers
            this.LogToSupplementaryLoggers(level, msg);
        }

        /// <summary>
        /// Skips the entity's own log source, which LogMessage already writes to, so a message is
        /// not logged twice. A logger that is already in the list is not added again.
        /// </summary>
        public void AddLogger(OzLogSource logger)
        {
            if (logger == this.M.LogSource) return;
            lock (connectionLoggers)
            {
                if (!connectionLoggers.Contains(logger))
                {
                    this.connectionLoggers.Add(logger);
                }
            }
        }

        /// <summary>
        /// Removing a logger that is not in the list does nothing. The lock is the same one the
        /// logging loop holds.
        /// </summary>
        public void RemoveLogger(OzLogSource logger)
        {
            lock (connectionLoggers)
            {
                if (this.connectionLoggers.Contains(logger))
                {
                    this.connectionLoggers.Remove(logger);
                }
            }
        }

        /// <summary>
        /// The method sends a log message to the loggers.
        /// </summary>
        /// <param name="loglevel">The log level of the message.</param>
        /// <param name="logmessage">The log message.</param>
        protected void LogToSupplementaryLoggers(LogLevel loglevel, string logmessage)
        {
            // The lock is held for the whole loop. An AddLogger or RemoveLogger call from another
            // thread therefore waits, and the list cannot change while it is being enumerated.
            lock (connectionLoggers)
            {
                foreach (OzLogSource l in connectionLoggers)
                {
                    OzLogger.Log(l, loglevel, logmessage);
                }
            }
        }


        #endregion

        #region CHAT MANAGEMENT

        /// <summary>
        /// The live provider connection. Each connect attempt replaces it, disposeDBConnection
        /// disposes it and sets it to null, and SQLExecute refuses to run while it is null or not
        /// Open.
        /// </summary>
        private DbConnection _dbConnection { get; set; }

        /// <summary>
        /// Makes sure the SQL thread exists, since it may have been disposed, and then blocks the
        /// caller until the connect attempt on that thread returns. An exception thrown there is
        /// logged, with the password hidden from the connection string, and reported as a
        /// disconnect.
        /// </summary>
        protected override void PerformConnect()
        {
            if (IsDisposed) return;

            createSQLMainThread();
            sqlMainThread.RunJobSync("OzDatabaseConnection/PerformConnect", () =>
            {
                try
                {
                    performConnectOnThread();
                }
                catch (Exception ex)
                {
                    this.LogMessage(LogLevel.Error, string.Format("Connection error. Message: {0} Connection string: {1}", ex.Message, ConfigOfDBConnection.DB.GetConnectionStringHiddenPassword()));
                    CallOnDisconnected();
                }
            });
        }

        /// <summary>
        /// Processes a connect request on the SQL thread.
        /// </summary>
        private void performConnectOnThread()
        {
            // Closes the previous connection and unsubscribes it first, so its state events cannot
            // reach this component once the new connection is in place.
            disposeDBConnection();

            this.LogMessage(LogLevel.Debug, "Connecting to database...");

            // OzDatabase_Provider maps the kind to a provider class. When no class is mapped, null
            // is returned and the attempt ends with no callback at all.
            DbConnection con = GetConnectionBaseClass(ConfigOfDBConnection.DB.ConnectionType);
            if (con == null) return;

            _dbConnection = con;
            con.ConnectionString = ConfigOfDBConnection.DB.ConnectionString;
            // Removing the handler before adding it keeps exactly one subscription on this object.
            con.StateChange -= _dbConnection_StateChange;
            con.StateChange += _dbConnection_StateChange;

            // A newly created connection object is normally Closed, so the first case is the usual
            // path.
            System.Data.ConnectionState state = con.State;
            switch (state)
            {
                case System.Data.ConnectionState.Closed:
                    try
                    {
                        if (con == null)
                        {
                            CallOnDisconnected();
                            break;
                        }

                        // After Open, the state is read again. Closed or Broken is reported as
                        // disconnected and Open as connected. Both callbacks are queued on
                        // MessageThread, so they run outside the SQL thread.
                        con.Open();//this call may block this thread

                        System.Data.ConnectionState openState = con.State;
                        if (openState == System.Data.ConnectionState.Closed || openState == System.Data.ConnectionState.Broken)
                        {
                            MessageThread.RunJobAsync("OzC_Database_Connect/" + this.ID + "/performConnectOnThread/2", CallOnDisconnected);
                        }
                        else if (openState == System.Data.ConnectionState.Open)
                        {
                            MessageThread.RunJobAsync("OzC_Database_Connect/" + this.ID + "/performConnectOnThread/1", CallOnConnected);
                        }
                        break;
                    }
                    catch (Exception exc)
                    {
                        OzLogger.Log(this.LogSource, LogLevel.Error, exc.Message);
                        // When MessageThread is null, the disconnect callback runs directly on the
                        // SQL thread.
                        if (MessageThread != null)
                        {
                            MessageThread.RunJobAsync("OzC_Database_Connect/" + this.ID + "/performConnectOnThread/3", CallOnDisconnected);
                        }
                        else
                        {
                            CallOnDisconnected();
                        }
                        break;
                    }
                // Already open: this is logged at debug level only and still reported as
                // connected.
                case System.Data.ConnectionState.Open:
                    string message = "Are you sure this connect request was necessary? The database connection was already open.";
                    this.LogMessage(LogLevel.Debug, message);
                    MessageThread.RunJobAsync("OzC_Database_Connect/" + this.ID + "//performConnectOnThread/4", CallOnConnected);
                    return;
                // Any other state, such as Connecting, Executing or Fetching, counts as a failed
                // connect.
                default:
                    string err = "Unexpected connection state. " + con.State.ToString();
                    this.LogMessage(LogLevel.Error, err);
                    MessageThread.RunJobAsync("OzC_Database_Connect/" + this.ID + "//performConnectOnThread/5", CallOnDisconnected);
                    break;
            }
        }

        #region CONNECT AND WAIT

        /// <summary>
        /// Created again by each ConnectAndWait call. Both the success handler and the failure
        /// handler set it.
        /// </summary>
        ManualResetEvent waitForConnect;

        /// <summary>
        /// Waits at most 20000 ms (20 s) for either outcome. After a timeout it returns whatever
        /// ConnectionState holds at that moment, which may still be not connected.
        /// </summary>
        public OzConnectionState ConnectAndWait()
        {
            waitForConnect = new ManualResetEvent(false);
            Connect();
            waitForConnect.WaitOne(20000);
            return this.ConnectionState;
        }

        /// <summary>
        /// Does nothing until ConnectAndWait has created the event at least once.
        /// </summary>
        private void notifyConnectionWaiter()
        {
            if (waitForConnect == null) return;
            waitForConnect.Set();
        }

        #endregion


        /// <summary>
        /// Raised by the provider on the thread that changed the state, so Open and Close done on
        /// the SQL thread report from that thread. Broken and Closed are both handled as a failure.
        /// </summary>
        private void _dbConnection_StateChange(object sender, StateChangeEventArgs e)
        {
            string msg = "Connection state changed. State: " + e.CurrentState.ToString();
            this.LogMessage(LogLevel.Debug, msg);
            if (e.CurrentState == System.Data.ConnectionState.Broken || e.CurrentState == System.Data.ConnectionState.Closed)
            {
                reportConnectionFailed();
            }
            else if (e.CurrentState == System.Data.ConnectionState.Open)
            {
                reportConnectionSuccess();
            }
        }

        /// <summary>
        /// Runs the disconnect callback, then disposes the connection, then wakes the waiter, so
        /// ConnectAndWait reads an already updated state. disposeDBConnection unsubscribes before
        /// it calls Close, so this handler is not entered again.
        /// </summary>
        private void reportConnectionFailed()
        {
            try
            {
                CallOnDisconnected();
                disposeDBConnection();
                notifyConnectionWaiter();
            }
            catch (Exception exc)
            {
                string errMes = "Error while processing connection broken event. " + exc.Message;
                this.LogMessage(LogLevel.Error, errMes);
            }
        }

        /// <summary>
        /// Queued on MessageThread in this order: the connected callback, waking any ConnectAndWait
        /// caller, and a background job that retries pending failed queries. The retry therefore
        /// starts right after a reconnect instead of waiting for the one-minute schedule.
        /// </summary>
        private void reportConnectionSuccess()
        {
            try
            {
                MessageThread.RunJobAsync("OzC_Database_Connect/" + this.ID + "/reportConnectionSuccess", () =>
                    {
                        CallOnConnected();
                        notifyConnectionWaiter();
                        OzFeatureBackground.Instance.BackgroundThreadCPUAsync.RunJobAsync("OzC_Database/" + this.ID + "/ExecuteFailedQueries", executePendingQueries);
                    });
            }
            catch (Exception exc)
            {
                string errMes = "Error while processing connection successful event. " + exc.Message;
                this.LogMessage(LogLevel.Error, errMes);
            }
        }

        #endregion

        #region MESSAGING MANAGEMENT

        /// <summary>
        /// Stored SELECT results, kept per sender and query so that SELECT NEXT can page through
        /// them. BeforeCallOnDisconnected empties the list.
        /// </summary>
        private List<OzSQLQueryResult> _resultSet;

        /// <summary>
        /// System messages are ignored, and the trimmed text is checked against the handlers in a
        /// fixed order. SELECT NEXT must be tested before SELECT, because "SELECT NEXT ..." also
        /// starts with SELECT and would otherwise run as ordinary SQL. Text that no handler claims
        /// goes to the base class.
        /// </summary>
        public override OzProcResult In(OzMessageDeliveryTask task)
        {
            if (task.Message.IsSystemMessage()) return OzProcResult.Ignored;
            string t = task.Message.Text.Trim();

            if (handleCreateTable(t, task.Message)) return OzProcResult.OK;
            if (handleSelectNext(t, task.Message)) return OzProcResult.OK;
            if (handleSelect(t, task.Message)) return OzProcResult.OK;
            if (handleInsert(t, task.Message)) return OzProcResult.OK;
            if (handleDelete(t, task.Message)) return OzProcResult.OK;

            return base.In(task);
        }

        private bool handleCreateTable(string command, OzMessage message)
        {
            // The prefix check is case-insensitive because the text is upper-cased with the
            // invariant culture first.
            if (!command.ToUpperInvariant().StartsWith("CREATE TABLE")) return false;

            ExecuteSQLCommand(command, message);

            return true;
        }

        private bool handleSelect(string command, OzMessage message)
        {
            string t = command.ToUpperInvariant();
            // SHOW and DESC are treated as row-returning queries in the same way as SELECT.
            if (!t.StartsWith("SELECT") && !t.StartsWith("SHOW") && !t.StartsWith("DESC")) return false;

            string from = message.FromAddress;
            OzSQLCommand result = ExecuteAndWait(command);
            // When execution threw, the reply is the exception message and no result is stored.
            if (result.ExceptionObject != null)
            {
                SendMessage(result.ExceptionObject.Message, message);
                return true;
            }
            OzSQLQueryResult newSQLQueryResult = createQueryResult(from, result);

            //clean up
            this._resultSet.RemoveAll(x => x.Equals(newSQLQueryResult));
            this._resultSet.Add(newSQLQueryResult);

            // The first reply is the first SelectNext of the new result. Later SELECT NEXT
            // messages continue from the stored object.
            string response = newSQLQueryResult.SelectNext();
            SendMessage(response, message);
            return true;
        }

        private bool handleSelectNext(string command, OzMessage message)
        {
            // Builds a lookup key shaped the same way as createQueryResult's. For example, "SELECT
            // NEXT * FROM t;" is lower-cased to "select next * from t;" and becomes "select * from
            // t;". That matches the entry stored for "SELECT * FROM t;", whose query
            // createQueryResult also lower-cases.
            if (!command.ToUpperInvariant().StartsWith("SELECT NEXT")) return false;

            string from = message.FromAddress;
            OzSQLQueryResult temp = new OzSQLQueryResult();

            // select next * from ...
            Regex r = new Regex("select next");
            // The pattern is lower case, so the command is lower-cased first. The count of 1
            // replaces only the first occurrence.
            temp.Query = r.Replace(command.ToLowerInvariant(), "select", 1);
            temp.From = from;

            string response = String.Empty;

            OzSQLQueryResult oldResult = _resultSet.FirstOrDefault(x => x.Equals(temp));
            // If no such query was run by this sender, or if a disconnect cleared the list, the
            // reply is "No data!".
            if (oldResult == null)
            {
                response = "No data!";
            }
            else
            {
                response = oldResult.SelectNext();
            }
            SendMessage(response, message);
            return true;
        }

        /// <summary>
        /// The query text is stored lower-cased, so a SELECT NEXT lookup ignores case.
        /// </summary>
        private OzSQLQueryResult createQueryResult(string from, OzSQLCommand result)
        {
            return new OzSQLQueryResult()
            {
                From = from,
                Query = result.SQL.ToLowerInvariant(),
                Results = result.Results
            };
        }

        private bool handleInsert(string command, OzMessage message)
        {
            if (!command.ToUpperInvariant().StartsWith("INSERT INTO")) return false;

            ExecuteSQLCommand(command, message);

            return true;
        }

        /// <summary>
        /// Shared by the CREATE TABLE, INSERT and DELETE handlers. On an exception the reply is
        /// only the exception message.
        /// </summary>
        private void ExecuteSQLCommand(string command, OzMessage message)
        {
            OzSQLCommand result = ExecuteAndWait(command);
            string response = string.Empty;

            if (result.ExceptionObject != null)
            {
                SendMessage(result.ExceptionObject.Message, message);
                return;
            }

            // The plural is used only above 1. For example, 1 gives "1 record affected", 3 gives
            // "3 records affected" and 0 gives "0 record affected". LoadResult turns a provider's
            // -1 into the row count, which is 0 for such statements.
            response = result.RecordsAffected + " record" + (result.RecordsAffected > 1 ? "s" : "") + " affected";
            SendMessage(response, message);
        }

        private bool handleDelete(string command, OzMessage message)
        {
            if (!command.ToUpperInvariant().StartsWith("DELETE")) return false;

            ExecuteSQLCommand(command, message);

            return true;
        }

        private void SendMessage(string text, OzMessage originalMessage)
        {
            // The reply goes from this entity back to the original sender's connection and
            // address.
            OzMessage msg = new OzMessage(this.ID, this.ID, originalMessage.FromConnection, originalMessage.FromAddress, text);

            // be prepared to consume the answer
            msg.Tags.AddTag("SQL", String.Empty);

            // be prepared to consume the ID tag
            if (originalMessage.Tags.ContainsTag("ID"))
            {
                // The ID tag is copied so the sender can match this reply to its request.
                string ID = originalMessage.Tags.GetTag("ID");
                msg.Tags.AddTag("ID", ID);
            }

            base.Msg.Out(msg);
        }

        public override string GetHelpMsg()
        {
            // The database examples are added after the help text of the base class.
            StringBuilder helpMessage = new StringBuilder(base.GetHelpMsg());
            helpMessage
                    .AppendLine("-----------------------------")
                    .AppendLine(" Database")
                    .AppendLine("-----------------------------");

            helpMessage
                .AppendLine("Create a table called 'myaddressbook':")
                .AppendLine("CREATE TABLE myaddressbook")
                .AppendLine("(")
                .AppendLine("name VARCHAR(255),")
                .AppendLine("phone VARCHAR(255),")
                .AppendLine("email VARCHAR(255)")
                .AppendLine(");")
                .AppendLine();
            helpMessage
                .AppendLine("Insert a record into 'myaddressbook':")
                .AppendLine("INSERT INTO myaddressbook (name, phone, email)")
                .AppendLine("VALUES (\"Johnny Example\", \"1-248-123-4567\", \"johnny.example@example.com\");")
                .AppendLine();
            helpMessage
                .AppendLine("Select a row from the 'myaddressbook' table:")
                .AppendLine("SELECT * FROM myaddressbook;")
                .AppendLine();
            helpMessage
                .AppendLine("Select the next row of a previous query result")
                .AppendLine("SELECT NEXT * FROM myaddressbook;")
                .AppendLine();
            helpMessage
                .AppendLine("Delete a record from the 'myaddressbook' table")
                .AppendLine("DELETE FROM myaddressbook WHERE name=\"Johnny Example\";");
            return helpMessage.ToString();
        }

        #endregion

        #region MESSAGING AND SPECULATIV EXECUTION

        /// <summary>
        /// Runs on the SQL thread, or on the caller's thread when there is no thread. The request's
        /// Later flag chooses between the postponed path and immediate execution.
        /// </summary>
        private void DoExecute(OzSQLCommand SQLRequest)
        {
            if (SQLRequest == null)
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Cannot execute an empty query. This is a software error. Please fix it! " + Environment.StackTrace.ToString());
                return;
            }
            if (SQLRequest.Later)
            {
                DoExecuteLater(SQLRequest);
            }
            else
            {
                DoExecuteNow(SQLRequest);
            }
        }

        private void DoExecuteLater(OzSQLCommand SQLRequest)
        {
            // Once postponing is disabled, every Later request runs immediately.
            if (_postponedDisabled) { DoExecuteNow(SQLRequest); return; }

            // When the SQL thread reports no queued messages, there is no reason to wait.
            // Statements already in the file are flushed first so that they still run before this
            // one, and then this request runs.
            if (sqlMainThread.messageCount == 0)
            {
                executePostponedNow();
                DoExecuteNow(SQLRequest);
                return;
            }

            // If the statement cannot be appended to the file, it runs immediately instead of
            // being lost.
            if (!postpone(SQLRequest))
            {
                DoExecuteNow(SQLRequest);
            }
        }

        /// <summary>
        /// Set on any file error in postpone, openPostponedFile or executePostponedNow. Nothing in
        /// this class clears it.
        /// </summary>
        bool _postponedDisabled;
        FileStream _fileLater;
        StreamWriter _streamLater;
        string _postponedFileName;
        /// <summary>
        /// Number of statements appended since the last flush. executePostponedNow resets it.
        /// </summary>
        int postponedCount;

        /// <summary>
        /// Built on first use from DataDir and then cached, so later changes to DataDir are not
        /// seen.
        /// </summary>
        string postponedFileName
        {
            get
            {
                if (_postponedFileName != null) return _postponedFileName;
                _postponedFileName = Path.Combine(this.DataDir, "postponed.sql");
                return _postponedFileName;
            }
        }


        /// <summary>
        /// Writes one statement per line and adds a ';' when it is missing. For example, "UPDATE t
        /// SET a=1" is written as "UPDATE t SET a=1;". The whole file can then be sent as a single
        /// multi-statement batch.
        /// </summary>
        private bool postpone(OzSQLCommand SQLRequest)
        {
            if (SQLRequest == null)
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Cannot postpone query. Trying to postponed an empty SQL query.");
                return false;
            }

            try
            {
                if (!openPostponedFile())
                {
                    _postponedDisabled = true;
                    return false;
                }

                string sl = SQLRequest.SQL;
                if (!sl.EndsWith(";")) sl += ";";
                _streamLater.WriteLine(sl);

                // The increment happens after the comparison. Appends 1 to 201 compare 0 to 200
                // and do nothing; the 202nd append compares 201 > 200 and flushes, and that batch
                // includes the statement just written.
                if (postponedCount++ > 200) executePostponedNow();

                return true;
            }
            catch (Exception exc)
            {
                _postponedDisabled = true;
                OzLogger.Log(LogSource, LogLevel.Error, "Cannot postpone query. Postponed SQL execution disabled. " + exc.Message);
                return false;
            }
        }


        /// <summary>
        /// Raised by the thread module when it is ready for background work, which is when the
        /// postponed file is flushed.
        /// </summary>
        void SqlMainThread_OnReadyForBackground(object sender, EventArgs e)
        {
            executePostponedNow();
        }

        /// <summary>
        /// The counter is reset even when no file is open. Closing first flushes the buffered
        /// writer to disk. The file is then read as one command with Later set to false, so it is
        /// not postponed again, and run directly.
        /// </summary>
        private void executePostponedNow()
        {
            postponedCount = 0;
            if (_fileLater == null) return;
            try
            {
                closePostponedFile();
                OzSQLCommand cmd = new OzSQLCommand(File.ReadAllText(postponedFileName));
                cmd.Later = false;
                // DoExecuteNow catches execution errors itself, so the file is deleted even when
                // the batch fails. Such a failed batch goes to fail-safe handling as a single
                // request.
                DoExecuteNow(cmd);
                File.Delete(postponedFileName);
            }
            catch (Exception exc)
            {
                _postponedDisabled = true;
                // Only reading or deleting the file reaches this catch, and it turns postponing
                // off for good.
                OzLogger.Log(LogSource, LogLevel.Error, "Cannot read postpone queries. Postponed SQL execution disabled. " + exc.Message);
            }
        }


        private bool openPostponedFile()
        {
            // Reuses the open stream, so all postponed statements go to a single handle until it
            // is closed.
            if (_fileLater != null) return true;

            string dir = Path.GetDirectoryName(postponedFileName);
            string errorMessageIfAny;
            // Uses ZenbeNex.CreateDirIfNe; a false result stops postponing and gives its message
            // to the log.
            if (!ZenbeNex.CreateDirIfNe(dir, out errorMessageIfAny))
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Cannot create directory to store postpone queries '" + dir + "'. " + errorMessageIfAny);
                return false;
            }


            // FileMode.Append keeps any text already in the file, so statements left there from
            // before are included in the next batch.
            _fileLater = new FileStream(postponedFileName, FileMode.Append);
            if (_streamLater == null) _streamLater = new StreamWriter(_fileLater);
            return true;
        }



        /// <summary>
        /// The writer is closed before the file stream so that its buffer is written. Both fields
        /// are set to null so the next postpone opens the file again.
        /// </summary>
        private void closePostponedFile()
        {
            if (_fileLater == null) return;
            _streamLater.Close();
            _fileLater.Close();
            _fileLater = null;
            _streamLater = null;
        }

        /// <summary>
        /// RecordsAffected is taken from the reader before any row is read. Column names are read
        /// only at the first row, so a result with no rows leaves ColumnNames unchanged. Results
        /// becomes an empty array rather than null when there are no rows.
        /// </summary>
        private bool LoadResult(OzSQLCommand SQLRequest, DbDataReader Reader, out string errorMessage)
        {
            if (SQLRequest == null) { errorMessage = "The SQLRequest object is null"; return false; }
            if (Reader == null) { errorMessage = "The database reader object is null"; return false; }


            bool firstRecord = false;
            int recordCount = 0;
            List<string[]> resultRows = new List<string[]>();

            SQLRequest.RecordsAffected = Reader.RecordsAffected;
            if (Reader.HasRows)
            {
                while (Reader.Read())
                {
                    recordCount++;
                    if (!firstRecord)
                    {
                        ReadColumnNames(SQLRequest, Reader);
                        firstRecord = true;
                    }
                    string[] resultRow = ReadRecord(SQLRequest, Reader);
                    resultRows.Add(resultRow);
                }
            }
            SQLRequest.Results = resultRows.ToArray();

            // Providers commonly report -1 for a SELECT, in which case the row count is used
            // instead. For example, 3 rows read with -1 reported gives 3, which the time log
            // prints as "3 records found.".
            if (SQLRequest.RecordsAffected < 1)
            {
                SQLRequest.RecordsAffected = recordCount;
            }

            errorMessage = "";
            return true;
        }

        private void ReadColumnNames(OzSQLCommand SQLRequest, DbDataReader reader)
        {
            string[] columnNames = new string[reader.FieldCount];

            for (int i = 0; i < reader.FieldCount; i++)
            {
                string name = reader.GetName(i);
                columnNames[i] = name;
            }

            SQLRequest.ColumnNames = columnNames;
        }

        /// <summary>
        /// Converts each column to text. A column that cannot be read is logged as a warning and
        /// becomes "", as do null and DBNull.
        /// </summary>
        private string[] ReadRecord(OzSQLCommand SQLRequest, DbDataReader Result)
        {
            int c = Result.FieldCount;
            string[] Data = new string[c];
            for (int i = 0; i < c; ++i)
            {
                object value;
                try { value = Result.GetValue(i); }
                catch (Exception exc)
                {
                    string msg = "Error while reading requl set. " + exc.Message;
                    OzLogger.Log(M.LogSource, LogLevel.Warn, msg);
                    if (SQLRequest.LogSource != null) OzLogger.Log(SQLRequest.LogSource, LogLevel.Warn, msg);
                    value = "";
                }
                if (value == null || value is System.DBNull) { value = ""; }


                // DateTime uses a fixed "yyyy-MM-dd HH:mm:ss" pattern and byte arrays are decoded
                // as UTF-8. Everything else uses ToString, so numbers follow the current culture's
                // format.
                if (value is DateTime)
                {
                    Data[i] = ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss");
                }
                else if (value is byte[])
                {
                    Data[i] = Encoding.UTF8.GetString((byte[])value);
                }
                else
                {
                    Data[i] = value.ToString();
                }
            }
            return Data;
        }

        private OzSQLCommand DoExecuteNow(OzSQLCommand SQLRequest)
        {
            // Any text starting with "select", in any case, counts as a query for the two
            // debug-log switches. SHOW, DESC and everything else count as manipulation.
            bool isQueryCommand = _isSelect.IsMatch(SQLRequest.SQL);
            if (ConfigOfDBConnection.DB.UseQueryCommandLog && isQueryCommand)
            {
                OzLogger.Log(this.M.LogSource, LogLevel.Debug, SQLRequest.SQL);
            }
            else if (ConfigOfDBConnection.DB.UseManipulationCommandLog && !isQueryCommand)
            {
                OzLogger.Log(this.M.LogSource, LogLevel.Debug, SQLRequest.SQL);
            }


            // The event is reset, the clock started and RecordsAffected cleared before the
            // attempt, so a retried request does not keep values from its earlier run.
            SQLRequest.ExecutionCompleted.Reset();
            var startTime = Environment.TickCount;
            SQLRequest.RecordsAffected = 0;

            string sql = cleanSQLCommandFromUnicode(SQLRequest.SQL);

            try
            {
                // The command type comes from the cleaned text, where a line break after the
                // keyword has become a space.
                SQLRequest.CommandType = IdentifySqlCommand(sql);
                // Tries grows by one on every attempt. A success with Tries above 1 is therefore a
                // retry, and it leaves the pending queue.
                SQLRequest.Tries++;

                this.SQLExecute(SQLRequest);

                SQLRequest.IsSuccess = true;

                if (SQLRequest.Tries > 1)
                {
                    this.FailedQueryManager.PendingQueries.Remove(SQLRequest);
                }
            }
            catch (Exception exp)
            {
                handleSQLRequestExecption(exp, SQLRequest, sql);
            }

            // OzEnvironmentTick.GetInterval gives the elapsed milliseconds, and the TimeSpan
            // conversion keeps that value in milliseconds.
            var intervalCount = OzEnvironmentTick.GetInterval(Environment.TickCount, startTime);
            SQLRequest.ExecutionTime = (int)TimeSpan.FromMilliseconds(intervalCount).TotalMilliseconds;
            // Set after both a success and a handled failure, which releases the WaitOne in
            // ExecuteAndWait.
            SQLRequest.ExecutionCompleted.Set();
            return SQLRequest;
        }

        /// <summary>
        /// Both checks throw, and DoExecuteNow turns that into an ordinary failed request. A new
        /// provider command is made for each call, with the timeout taken from the configuration.
        /// ExecuteReader serves both queries and data changes, so one path fills Results and
        /// RecordsAffected.
        /// </summary>
        protected virtual void SQLExecute(OzSQLCommand SQLRequest)
        {
            if (_dbConnection == null)
            {
                throw new Exception("The database is not connected. The connection object is null.");
            }
            if (_dbConnection.State != System.Data.ConnectionState.Open)
            {
                throw new Exception("The database is not connected. The query could not be executed.");
            }

            string sql = this.cleanSQLCommandFromUnicode(SQLRequest.SQL);
            using (DbCommand command = GetCommandBaseClass(ConfigOfDBConnection.DB.ConnectionType))
            {
                command.CommandTimeout = ConfigOfDBConnection.DB.CommandTimeout;
                command.Connection = _dbConnection;
                command.CommandText = sql;

                setupCommandOracle(command);//Oracle

                DbDataReader Result = command.ExecuteReader();

                if (Result != null)
                {
                    string errorMessage;
                    if (!LoadResult(SQLRequest, Result, out errorMessage))
                    {
                        string msg = "Cannot process command result. " + errorMessage + ". SQL: " + sql;
                        OzLogger.Log(this.M.LogSource, LogLevel.Error, msg);
                        if (SQLRequest.LogSource != null)
                            OzLogger.Log(SQLRequest.LogSource, LogLevel.Error, msg);
                    }
                    else
                    {
                        Result.Close();
                    }                    
                }
                // The command is detached from the shared connection before it is disposed.
                command.Connection = null;
            }
        }

        /// <summary>
        /// Only OracleCommand objects are changed. A SELECT gets an initial LONG fetch size of 1024
        /// * 64 - 1 (65535). INSERT, UPDATE and DELETE are wrapped in an anonymous block: "DELETE
        /// FROM t;" becomes "BEGIN DELETE FROM t; END;", and TrimEnd removes every trailing ';'
        /// before exactly one is added back.
        /// </summary>
        private void setupCommandOracle(DbCommand dbCommand)
        {
            OracleCommand oracleCommand = dbCommand as OracleCommand;
            if (oracleCommand == null) return;
            string sql = oracleCommand.CommandText;

            if (isDQLCommand(sql))
            {
                oracleCommand.InitialLONGFetchSize = 1024 * 64 - 1;
            }
            else if (isDMLCommand(sql))
            {
                oracleCommand.CommandText = "BEGIN " + sql.TrimEnd(';') + "; END;";
            }
        }


        /// <summary>
        /// Stores the exception on the request. A nested error is appended to the message, giving
        /// "A. Specific error: B.". The message is logged with the SQL to the entity and to the
        /// request's own log source.
        /// </summary>
        private void handleSQLRequestExecption(Exception exp, OzSQLCommand SQLRequest, string SQL)
        {
            SQLRequest.ExceptionObject = exp;

            string errorMessage = exp.Message;
            if (exp.InnerException != null)
            {
                errorMessage += ". Specific error: " + exp.InnerException.Message + ".";
            }
            string msg = string.Format("Cannot execute SQL. {0} SQL: {1}", errorMessage, SQL);
            OzLogger.Log(M.LogSource, LogLevel.Error, msg);
            if (SQLRequest.LogSource != null)
                OzLogger.Log(SQLRequest.LogSource, LogLevel.Error, msg);

            SQLRequest.ErrorMessage = errorMessage;
            SQLRequest.IsSuccess = false;

            // With fail-safe execution on, the request is given to the failed-query manager.
            // DoExecuteNow removes it from the pending list once a later try succeeds.
            if (ConfigOfDBConnection.DB.EnableFailSafeExecution)
                this.FailedQueryManager.HandleFailedSQLExecution(SQLRequest);

            // With ReconnectOnError on, every failed statement is reported as a disconnect,
            // whatever the cause was.
            if (ConfigOfDBConnection.DB.ReconnectOnError == true)
            {
                CallOnDisconnected();
            }
        }


        protected string cleanSQLCommandFromUnicode(string s)
        {
            // Replaces each character from 0x00 to 0x1F, including tab, CR and LF, with a space.
            // For example, "SELECT *\r\nFROM t" becomes "SELECT *  FROM t", with two spaces.
            return Regex.Replace(s, @"[\x00-\x1f]", " "); // Removing invalid characters
        }

        #endregion

        #region FAIL SAFE EXECUTION

        /// <summary>
        /// Handle of the one-minute retry schedule, kept so that disposeHeartBeat can unschedule
        /// it.
        /// </summary>
        private OzHeartBeatEntry hbe;

        /// <summary>
        /// Creates and owns a manager on first read when none has been assigned. A manager given
        /// through the setter is used as is and is not disposed here.
        /// </summary>
        public OzDatabaseFailedQueryManager FailedQueryManager
        {
            get
            {
                return _failedQueryManager ?? createFiledQueryManager();
            }
            set
            {
                this._failedQueryManager = value;
            }
        }

        /// <summary>
        /// Marks the manager as this entity's own, which disposeFailedQueryManager checks.
        /// </summary>
        private OzDatabaseFailedQueryManager createFiledQueryManager()
        {
            this.failedQueryManagerCreatedByMe = true;
            this._failedQueryManager = new OzDatabaseFailedQueryManager(this.ID);
            return _failedQueryManager;
        }

        /// <summary>
        /// Disposes only a manager this entity created. One assigned from outside is left to
        /// whoever assigned it.
        /// </summary>
        private void disposeFailedQueryManager()
        {
            if (this._failedQueryManager == null) return;
            if (!this.failedQueryManagerCreatedByMe) return;
            _failedQueryManager.Dispose();
        }

        /// <summary>
        /// The method schedules the periodic processing
        /// of the pending failed queries.
        /// </summary>
        private void createFailSafeExectionTimer()
        {
            // Runs executePendingQueries on the background CPU thread every minute.
            hbe = OzFeatureBackground.Instance.BackgroundThreadCPUAsync.Schedule(
                "OzC_Database/PerformInitLoadedOrCreated/PendingQueryProcessing", 
                executePendingQueries, 
                TimeSpan.FromMinutes(1), 
                false
            );
        }

        private void executePendingQueries()
        {
            // Locking the manager serializes the scheduled retry with the retry queued after each
            // reconnect. TryExecute receives this entity so it can run the queries through this
            // connection.
            lock (FailedQueryManager)
            {
                this.FailedQueryManager.PendingQueries.TryExecute(this);
            }
        }

        /// <summary>
        ///Disposes the heartbeat entry. 
        /// </summary>
        private void disposeHeartBeat()
        {
            OzFeatureBackground.Instance.BackgroundThreadCPUAsync.Unschedule(hbe);
            hbe = null;
        }

        /// <summary>
        /// The SQL console tab comes first, then the base class's tabs, then the hidden fail-safe
        /// and help tabs.
        /// </summary>
        public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
        {
            List<OzProvidedTabPage> tabpages = new List<OzProvidedTabPage>();
            var sqlTabpage = new OzProvidedTabPage("SQL", this.GetTestGPC(), "test.svg", OzVisibility.Visible, "OzRedControlButton OzControlButton", false);
            tabpages.Add(sqlTabpage);
            tabpages.AddRange(base.GetTabs(r));
            tabpages.Add(Tabpage_FailSafeExecution());

            var dbConnectionHelp = new OzProvidedTabPage("Help", new OzGPC_DatabaseConnectinHelp(), "", OzVisibility.Hidden, "OzBlueControlButton OzControlButton", false);
            tabpages.Add(dbConnectionHelp);

            return tabpages;
        }

        public OzProvidedTabPage Tabpage_FailSafeExecution()
        {
            var failSafeExecutionGPC = new OzGPC_NavigationPanel_DatabaseQueries(this, this.FailedQueryManager);

            return new OzProvidedTabPage("Fail safe execution", failSafeExecutionGPC, "", OzVisibility.Hidden, "OzBlueControlButton OzControlButton", false);
        }
        #endregion

        #region CONFIG

        protected override void CreateDefaultConfig()
        {
            // Must create an OzConf_C_Database, because ConfigOfDBConnection casts Config to that
            // type and a different type would throw.
            this.Config = new OzConf_C_Database();
        }

        [OzA_Form("Config", TabPage = "General")]
        public OzConf_C_Database ConfigOfDBConnection
        {
            // A direct cast, so it throws InvalidCastException if Config holds another type.
            get { return (OzConf_C_Database)this.Config; }
        }

        #endregion

        #region ENTITY INFO ----------------------------------------------------

        public override OzConnectionMode ConnectionMode
        { get { return OzConnectionMode.Active; } }

        public override string ConfigDescription
        {
            get
            {
                // Shows the connection string with the password hidden, so the description can be
                // displayed without exposing it.
                return this.EntityDescription.NiceTypeName + " (" + ConfigOfDBConnection.DB.GetConnectionStringHiddenPassword() + ")";
            }
        }

        protected override Boolean IsLogToFile()
        {
            return true;
        }
        protected override bool IsResetLogWhenCreated()
        {
            return false;
        }

        /// <summary>
        /// When set, MessagingMode reports NonMessaging.
        /// </summary>
        public bool MessagingDisabled = false;

        public override OzMessagingModeType MessagingMode
        {
            get
            {
                if (MessagingDisabled) return OzMessagingModeType.NonMessaging;
                return OzMessagingModeType.Mod_Execute_Normal;
            }
        }

        #endregion

        #region MENU

        /// <summary>
        /// The getter returns this entity and the setter ignores its value. The attribute shows it
        /// as the log reset button on the Advanced tab.
        /// </summary>
        [OzA_Form("ButtonResetLog",
            Type = typeof(OzGPC_Button_LogReset),
            TabPage = "Advanced",
            GroupBox = "Log reset",
            GroupBoxHidden = true,
            Order = 551,
            Label = "",
            LabelPosition = OzA.LabelPosition.Above,
            Description = "To delete all log entries, use the following button.")]
        public new OzC ButtonLogReset { get { return this; } set { } }

        #endregion

        #region DISPOSE
        protected override void SafeDispose()
        {
            // The retry schedule is stopped first, so no new retry job starts while the connection
            // and thread are being removed. Closing the postponed file does not run its
            // statements; they stay in the file, and the next open appends to them.
            disposeHeartBeat();
            disposeDBConnection();
            disposeSQLMainThread();
            disposeFailedQueryManager();
            closePostponedFile();
            base.SafeDispose();
        }

        /// <summary>
        /// The handler is removed before Close, so closing does not raise StateChange into
        /// reportConnectionFailed, which would call this method again. The second null check covers
        /// another thread that finished disposing while this one waited for the lock.
        /// </summary>
        private void disposeDBConnection()
        {
            if (_dbConnection == null) return;
            lock (_dbConnection)
            {
                if (_dbConnection == null) return;
                _dbConnection.StateChange -= _dbConnection_StateChange;
                _dbConnection.Close();
                _dbConnection.Dispose();
                _dbConnection = null;
            }
        }

        /// <summary>
        /// Setting the field to null lets createSQLMainThread build a new thread on the next
        /// connect.
        /// </summary>
        private void disposeSQLMainThread()
        {
            if (sqlMainThread == null) return;
            sqlMainThread.OnReadyForBackground -= SqlMainThread_OnReadyForBackground;
            sqlMainThread.RequestStop();
            sqlMainThread.Dispose();
            sqlMainThread = null;
        }
        #endregion

        #region INIT

        /// <summary>
        /// Every SQL statement runs on this thread one after another. While it is null,
        /// ExecuteOnThread runs statements on the caller's thread.
        /// </summary>
        protected OzThreadModule sqlMainThread;

        /// <summary>
        /// Creates the two lists before the timer and the thread, because their jobs use those
        /// lists.
        /// </summary>
        protected sealed override void PerformInitLoadedOrCreated(OzCreateAction createAction)
        {
            this.connectionLoggers = new List<OzLogSource>();
            this._resultSet = new List<OzSQLQueryResult>();
            createFailSafeExectionTimer();
            createSQLMainThread();
        }

        /// <summary>
        /// Does nothing when the thread already exists. The idle event is hooked before Start, so
        /// no ready signal is missed.
        /// </summary>
        protected void createSQLMainThread()
        {
            if (sqlMainThread != null) return;
            sqlMainThread = new OzThreadModule("Database: " + this.ID);
            sqlMainThread.OnReadyForBackground += SqlMainThread_OnReadyForBackground;
            sqlMainThread.Start(ThreadPriority.Normal);            
        }

        private OzSQLTemplate_Manager _SQLTemplateManager;
        /// <summary>
        /// Created on first read and then reused.
        /// </summary>
        public OzSQLTemplate_Manager SavedQueryManager
        {
            get
            {
                if (_SQLTemplateManager != null) return _SQLTemplateManager;
                this._SQLTemplateManager = new OzSQLTemplate_Manager(this);
                return _SQLTemplateManager;
            }
        }

        /// <summary>
        /// Passes straight through to the base class; the attribute only hides the field in the
        /// form.
        /// </summary>
        [OzA_Form("Domain",
            Visibility = OzVisibility.Hidden)]
        public override string Domain
        {
            get { return base.Domain; }
            set { base.Domain = value; }
        }

        private int _activeUsers;

        /// <summary>
        /// Negative values are clamped: for example, -3 is stored as 0.
        /// </summary>
        public int ActiveUsers
        {
            get { return _activeUsers; }
            set { _activeUsers = (value <= 0 ? 0 : value); }
        }

        #endregion

        /// <summary>
        /// Runs synchronously on the SQL thread, so closing cannot overlap a running query. A
        /// connection that is already closed is left alone. When the provider raises StateChange on
        /// Close, that handler then disposes the connection.
        /// </summary>
        protected override void PerformDisconnect()
        {
            if (sqlMainThread == null) return;
            sqlMainThread.RunJobSync("OzDatabaseConnection/PerformDisconnect", () =>
            {
                DbConnection con = this._dbConnection;
                if (con == null) return;
                try
                {
                    LogMessage(LogLevel.Debug, "Disconnecting from database...");
                    if (con.State == System.Data.ConnectionState.Closed) return;
                    con.Close();
                }
                catch (Exception exc)
                {
                    string msg = "Cannot disconnect. Message: " + exc.Message;
                    LogMessage(LogLevel.Debug, msg);
                }
            });
        }

        /// <summary>
        /// Clears stored SELECT results, so a SELECT NEXT sent after a reconnect gets "No data!".
        /// </summary>
        protected override void BeforeCallOnDisconnected()
        {
            if (_resultSet != null) _resultSet.Clear();
            base.BeforeCallOnDisconnected();
        }

        /// <summary>
        /// Creates the mapped provider class through reflection. The result is null when no class
        /// is mapped or when the class is not a DbConnection.
        /// </summary>
        public DbConnection GetConnectionBaseClass(OzDatabaseConnectionType connectionType)
        {
            var connectionClassType = OzDatabase_Provider.GetDatabaseConnectionType(connectionType);
            if (connectionClassType == null) return null;
            return Activator.CreateInstance(connectionClassType) as DbConnection;
        }

        /// <summary>
        /// Same as GetConnectionBaseClass, but for the provider's DbCommand class.
        /// </summary>
        public DbCommand GetCommandBaseClass(OzDatabaseConnectionType connectionType)
        {
            var commandClassType = OzDatabase_Provider.GetDatabaseMessagingType(connectionType);
            if (commandClassType == null) return null;
            return Activator.CreateInstance(commandClassType) as DbCommand;
        }

        #region TEST GPC
        public override OzGPC GetTestGPC()
        {
            // The test page is an SQL console that also uses the saved-query manager.
            return new OzGPC_SQLConsole(this, this.SavedQueryManager);
        }

        #endregion

        #region DETAILS CONTROLTABLE

        [OzA_Details_ControlTable("Type", Section = "Settings")]
        public string ConnectionType { get { return OzA_NiceTypeName.Get(ConfigOfDBConnection.DB.ConnectionType); } }

        [OzA_Details_ControlTable("Setup", Section = "Settings")]
        public string ConnectionString { get { return ConfigOfDBConnection.DB.GetConnectionStringHiddenPassword(); } }

        #endregion

        #region API


        /// <summary>
        /// Creates a new SQL command.
        /// Cleans the SQL text from control characters.
        /// </summary>
        /// <param name="SQL">The SQL text.</param>
        /// <param name="command">The newly created SQL command. It is null when an error occured.</param>
        /// <returns>True if the SQL command is created. False if an error occured.</returns>
        public bool CreateSQLCommand(string SQL, out OzSQLCommand command)
        {
            string mes;
            bool result;
            // The result flag mirrors command.IsSuccess, and the reason for a rejection goes to
            // the error log.
            command = CreateSQLCommand(SQL, out mes);
            if (command.IsSuccess == false)
            {
                OzLogger.Log(this.M.LogSource, LogLevel.Error, mes);
                result = false;
            }
            else
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Creates a new SQL command.
        /// Cleans the SQL automatically.
        /// Change white spaces to whitespaces.
        /// </summary>
        /// <param name="SQL">The SQL command or query.</param>
        /// <returns>The SQL command or query query.</returns>
        public static OzSQLCommand CreateSQLCommand(string SQL)
        {
            string mes;
            return CreateSQLCommand(SQL, out mes);
        }

        /// <summary>
        /// Creates a new SQL command.
        /// Cleans the SQL automatically.
        /// Change white spaces to whitespaces.
        /// </summary>
        /// <param name="SQL">The SQL command or query.</param>
        /// <param name="statusMessage">The status of the SQL command or query after this 
        /// method.</param>
        /// <returns>The SQL command or query query.</returns>
        public static OzSQLCommand CreateSQLCommand(string SQL, out string statusMessage)
        {
            // The stored text is trimmed, but the length check uses the original string. For
            // example, "  a" passes because it has 3 characters, even though only "a" is stored.
            OzSQLCommand command = new OzSQLCommand(CyneTraStrings.Trim(SQL));

            if (SQL.Length < 3)
            {
                command.IsSuccess = false;
                statusMessage = "SQL command will not be executed. Commands must be longer then 3 characters. '" + SQL + "'";
                return command;
            }
            // On acceptance, the status message is the single-line form of the SQL.
            statusMessage = CyneTraStrings.ToSingleLine(SQL);
            return command;
        }

        public OzSQLCommand ExecuteAndWait(string SQL)
        {
            OzSQLCommand command;
            // A rejected command is returned as it is, with IsSuccess false and no execution.
            if (!this.CreateSQLCommand(SQL, out command))
            {
                return command;
            }

            ExecuteAndWait(command, sqlMainThread);
            return command;
        }

        public OzSQLCommand ExecuteAndWait(OzSQLCommand req)
        {
            return ExecuteAndWait(req, sqlMainThread);
        }

        private OzSQLCommand ExecuteAndWait(OzSQLCommand req, OzThreadModule thread)
        {
            // A null or rejected request comes back untouched. WaitOne has no timeout and returns
            // once DoExecuteNow sets the request's event.
            if (req == null || req.IsSuccess == false) return req;

            req.ExecutionCompleted.Reset();
            ExecuteOnThread(thread, req, sync: true);
            req.ExecutionCompleted.WaitOne();

            // With time logging on, adds a line such as "SQL query execution took 12 ms. 3 records
            // found.".
            if (ConfigOfDBConnection.DB.UseTimeLog)
            {
                string result = BuildQueryExecutionLogMessage(req);
                OzLogger.Log(this.M.LogSource, LogLevel.Debug, result);
                if (req.LogSource != null)
                    OzLogger.Log(req.LogSource, LogLevel.Debug, result);
            }
            return req;
        }

        public void Execute(string SQL)
        {
            OzSQLCommand command;
            // A rejected command is dropped after CreateSQLCommand has logged why.
            if (!this.CreateSQLCommand(SQL, out command))
            {
                return;
            }
            Execute(command);
        }

        public void Execute(OzSQLCommand SQLRequest)
        {
            // Runs synchronously, so the caller waits for the job but gets no result object back.
            ExecuteOnThread(sqlMainThread, SQLRequest, sync: true);
        }

        private void ExecuteOnThread(OzThreadModule thread, OzSQLCommand sqlRequest, bool sync)
        {
            // With no SQL thread, which happens before initialization or after disposal, the
            // request runs on the caller's thread.
            if (thread == null)
            {
                DoExecute(sqlRequest);
            }
            else if (sync)
            {
                thread.RunJobSync("OzC_Database/ExecuteOnThread", () =>
                    {
                        DoExecute(sqlRequest);
                    });
            }
            else
            {
                thread.RunJobAsync("OzC_Database/ExecuteOnThread", () =>
                    {
                        DoExecute(sqlRequest);
                    });
            }
        }

        /// <summary>
        /// Returns the first word in lower case: "SELECT * FROM t" gives "select". Text with no
        /// space is returned unchanged, so "COMMIT" stays upper case and the time log then uses
        /// "affected.".
        /// </summary>
        private string IdentifySqlCommand(string sql)
        {
            int index = sql.IndexOf(" ");

            if (index == -1) return sql;
            return sql.Substring(0, index).ToLower();
        }

        private string BuildQueryExecutionLogMessage(OzSQLCommand result)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("SQL query execution took ");
            builder.Append(result.ExecutionTime);
            builder.Append(" ms. ");
            // Zero or negative counts add nothing after the timing text.
            if (result.RecordsAffected > 0)
            {
                string unit = (result.RecordsAffected > 1 ? " records " : " record ");
                string operation = string.Empty;
                builder.Append(result.RecordsAffected);
                builder.Append(unit);
                switch (result.CommandType)
                {
                    case "select":
                        operation = "found.";
                        break;
                    case "update":
                        operation = "updated.";
                        break;
                    case "insert":
                        operation = "inserted.";
                        break;
                    case "delete":
                        operation = "deleted.";
                        break;
                    default:
                        operation = "affected.";
                        break;
                }

                builder.Append(operation);
            }
            return builder.ToString();
        }

        private bool isDQLCommand(string sql)
        {
            // Only a leading "select" matches, in any case; leading spaces or a comment stop the
            // match.
            if (sql.ToLowerInvariant().StartsWith("select"))
            {
                return true;
            }
            return false;
        }

        private bool isDMLCommand(string sql)
        {
            // Only text starting with insert, update or delete counts here; anything else is left
            // unwrapped by setupCommandOracle.
            string s = sql.ToLowerInvariant();
            if (s.StartsWith("insert"))
            {
                return true;
            }
            else if (s.StartsWith("update"))
            {
                return true;
            }
            else if (s.StartsWith("delete"))
            {
                return true;
            }

            return false;
        }

        public virtual OzSQLCommand Count(string tableName, string columnName = "*")
        {
            //columnName must not have "double quotes" around it BECAUSE it must support * and all columns "*" version.
            string countSQL = "SELECT COUNT(" + columnName + ") AS COUNT FROM " + tableName;
            return ExecuteAndWait(countSQL);
        }

        /// <summary>
        /// Static, so every instance shares it. The pattern is anchored at the start and ignores
        /// case.
        /// </summary>
        static Regex _isSelect = new Regex("^select", RegexOptions.IgnoreCase);

        /// <summary>
        /// True only when createFiledQueryManager made the current manager, and only then is it
        /// disposed here.
        /// </summary>
        private bool failedQueryManagerCreatedByMe = false;
        private OzDatabaseFailedQueryManager _failedQueryManager;
        #endregion
    }
}
