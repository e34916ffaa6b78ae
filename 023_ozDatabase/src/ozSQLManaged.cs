using System;
using System.Collections;
using System.Text.RegularExpressions;
using CyneTra;
using System.Collections.Generic;
using System.IO;
using System.Data.Common;
using System.Threading;
using System.Runtime.InteropServices;
using System.Data;
using System.Data.Odbc;

namespace ozDatabase
{
	/// <summary>
	/// Thread module that manages a database connection, queueing SQL to a file while disconnected.
	/// </summary>
	public class ozSQLManaged : OzThreadModule
	{
		private enum CONNECTION_STATE
		{
			CONNECTED,
			DISCONNECTED
		}
		private const int WM_SQLLOG_CLOSE = 1;
		private const int WM_SQLLOG_CONNECT = 2;
		private const int WM_SQLLOG_DB_CONNECTED = 3;
		private const int WM_SQLLOG_EXECUTEQUERY = 4;
		private const int WM_SQLLOG_GETRESULTS = 5;
		private const int WM_SQLLOG_GETRESULTS_MAX = 6;
		private object lockObj = new object();
		private CONNECTION_STATE startupstate = CONNECTION_STATE.DISCONNECTED;
		private CONNECTION_STATE currentstate = CONNECTION_STATE.DISCONNECTED;
		private CONNECTION_STATE desiredstate = CONNECTION_STATE.DISCONNECTED;
		public enum LOGLEVELS
		{
			CONNECTION_STATE,
			CONNECTION_STATE_AND_SQL_COMMANDS
		};

		public ozSQLManaged(string Name) : base(Name)
		{

		}

		#region Timers
		private HeartBeatEntry reconnectTimer;
		private const int reconnectInterval = 20; // 20 seconds for now.
		#endregion

		#region File handling parameters
		private string sqlQueueFile;
		private string sqlUnprocessedFile;
		#endregion

		#region General object references
		private OzLogger myLogger = null;
		private OzHeartBeat heartbeat;
		private ozSQL sql = null;
		private Dictionary<string, StreamWriter> fileHandles = new Dictionary<string, StreamWriter>();
		#endregion

		#region Logging switches
		public LOGLEVELS loglevel = LOGLEVELS.CONNECTION_STATE;
		#endregion

		public void configure(string dbConnectionType, string dbConnectionString, OzLogger logwriter, OzHeartBeat heartBeat, LOGLEVELS logLevel)
		{
			configure(dbConnectionType, dbConnectionString, logwriter, heartBeat, logLevel, 30);
		}
		public void configure(string dbConnectionType, string dbConnectionString, OzLogger logwriter, OzHeartBeat heartBeat, LOGLEVELS logLevel, int SQLCommandTimeout) {
			configure(ozSQL.ConnectionTypeNameToDBConnectionType(dbConnectionType),dbConnectionString,logwriter,heartBeat,logLevel,SQLCommandTimeout);
		}
		public void configure(int dbConnectionType, string dbConnectionString, OzLogger logwriter, OzHeartBeat heartBeat, LOGLEVELS logLevel, int SQLCommandTimeout)
		{
			loglevel = logLevel;

			heartbeat = heartBeat;
			myLogger = logwriter;

			/* Always defer this to the directory containing the OzLogger file. OzLogger logs serve as a de facto "AppDataDir". */
			string logDir = Path.GetDirectoryName(myLogger.Filename);
			// Queue and unprocessed files sit beside the log file and are named after the thread,
			// so two modules with different names never share a file.
			sqlQueueFile = logDir + CyneTraStrings.FileSep + ThreadName + "_toproc.sql";
			sqlUnprocessedFile = logDir + CyneTraStrings.FileSep + ThreadName + "_unprocessed.sql";

			// Reconfiguring drops an open connection before replacing the ozSQL instance.
			if (sql != null && sql.connected)
				sql.disConnect();

			sql = new ozSQL(dbConnectionType, dbConnectionString, logwriter, lockObj);

			sql.onLogQuery = logQuery;
			sql.onStateChange = OnStateChange;
			sql.commandTimeout = SQLCommandTimeout;

			// Connecting is only recorded here; the actual connect is posted from OnStarted once
			// the thread processes messages.
			if (isEnabled())
				startupstate = CONNECTION_STATE.CONNECTED;
		}

		// Called when the thread is ready to process messages
		protected override void OnStarted()
		{
			if (startupstate == CONNECTION_STATE.CONNECTED)
				PostPriorityMessage(this, WM_SQLLOG_CONNECT, null, null);
		}

		// Called when the thread gets the exit message
		protected override void OnStopRequested()
		{
			// Open writers are flushed and closed on stop so that buffered queued statements reach
			// the disk.
			foreach(string fileName in fileHandles.Keys)
			{
				StreamWriter outFile = fileHandles[fileName];
				outFile.Flush();
				outFile.Close();
			}

			PostMessage(this, WM_SQLLOG_CLOSE, null, null, false);
		}

		public void onReconfigured()
		{
			// Close then connect are posted in order, so the reconnect uses the new settings after
			// the old connection is shut.
			PostMessage(this, WM_SQLLOG_CLOSE, null, null, false);
			PostMessage(this, WM_SQLLOG_CONNECT, null, null, false);
		}

		private void makeConnection()
		{
			// Closing first cancels any pending reconnect timer and resets both states before a
			// new attempt.
			closeConnection();

			if (isEnabled())
			{
				// The desired state must be set before connecting so that a state change during
				// connect triggers a reconnect request.
				desiredstate = CONNECTION_STATE.CONNECTED;

				if (sql.connect())
				{
					currentstate = CONNECTION_STATE.CONNECTED;
					// Replay of queued SQL is posted as a message rather than run here, so it
					// happens on the worker thread after this handler returns.
					PostMessage(this, WM_SQLLOG_DB_CONNECTED, null, null, false);
					return;
				}
				requestReconnect();
			}
		}

		private void requestReconnect()
		{
			if (reconnectTimer == null)
			{
				sql.myError.Report(myLogger, 6026, "INTERVAL", reconnectInterval.ToString());

				// Only one reconnect timer exists at a time; the null check keeps repeated
				// failures from stacking timers every twenty seconds.
				reconnectTimer = heartbeat.Add(2, TimeSpan.FromSeconds(reconnectInterval), 1, this);
			}
		}

		private void cancelReconnectRequest()
		{
			if (reconnectTimer != null)
			{
				heartbeat.Del(reconnectTimer);
				reconnectTimer = null;
			}
		}

		private void closeConnection()
		{
			cancelReconnectRequest();
			// desiredstate is cleared before disConnect so the Closed event raised by it does not
			// request a reconnect.
			desiredstate = CONNECTION_STATE.DISCONNECTED;
			currentstate = CONNECTION_STATE.DISCONNECTED;

			sql.disConnect();
			sql.myError.Report(myLogger, 6023);
		}

		private void OnStateChange( object sender, StateChangeEventArgs args )
		{
			// Only Broken and Closed count as a drop; a reconnect is requested only when the
			// connection is supposed to be up, so a deliberate close does not restart it.
			if (((DbConnection)sender).State == ConnectionState.Broken || ((DbConnection)sender).State == ConnectionState.Closed)
			{
				sql.myError.Report(myLogger, 6028);
				currentstate = CONNECTION_STATE.DISCONNECTED;

				if (desiredstate == CONNECTION_STATE.CONNECTED)
					requestReconnect();
			}
		}

		private void runSQLFromFile()
		{
			List<string> queries = sqlFromFile();

			try
			{
				// The queue file is deleted before the lines are posted; statements that fail
				// again while disconnected are written to a freshly created queue file rather than
				// being lost with the old one.
				File.Delete(sqlQueueFile);

				// Each replayed line is posted as a normal execute message, so it runs after any
				// messages already waiting and is re-queued if the connection drops again.
				foreach(string query in queries)
					PostMessage(this, WM_SQLLOG_EXECUTEQUERY, query, null, false);
			}
			catch (Exception e)
			{
				sql.myError.Report(myLogger, 6004, "FILENAME", sqlQueueFile, "MSG", e.Message);
			}
		}

		private void sqlIntoFile(string sqlString, string fileName)
		{
			StreamWriter outFile = null;

			try
			{
				// Each statement is flattened to a single line because the queue file is read back
				// one line per statement.
				string writeString = CyneTraStrings.SingleLine(sqlString);

				// Writers stay open and cached per file name so repeated writes while disconnected
				// reuse one handle; each write is flushed so a crash keeps it.
				if (fileHandles.ContainsKey(fileName))
					outFile = fileHandles[fileName];
				else
				{
					if (File.Exists(fileName))
						outFile = File.AppendText(fileName);
					else
						outFile = File.CreateText(fileName);
					fileHandles.Add(fileName,outFile);
				}

				outFile.WriteLine(writeString);
				outFile.Flush();
			}
			catch(Exception e)
			{
				sql.myError.Report(myLogger, 6005, "FILENAME", fileName, "MSG", e.Message);

				try
				{
					if(outFile != null)
						outFile.Close();
				}
				catch
				{
				}

				// On a write error the cached writer is dropped so the next write reopens the file
				// instead of reusing a broken handle.
				if (fileHandles.ContainsKey(fileName))
					fileHandles.Remove(fileName);
			}
		}

		/// <returns>Returns an array of lines in the queue file.</returns>
		private List<string> sqlFromFile()
		{
			List<string>sqlQueue = new List<string>();

			try
			{
				// Closes the existing StreamWriter since opening it for reading will crash.
				if (fileHandles.ContainsKey(sqlQueueFile) )
				{
					StreamWriter outFile = fileHandles[sqlQueueFile];
					outFile.Flush();
					outFile.Close();
					fileHandles.Remove(sqlQueueFile);
				}

				if (File.Exists(sqlQueueFile))
				{
					StreamReader reader = File.OpenText(sqlQueueFile);

					string itemString = null;
					while ((itemString = reader.ReadLine()) != null)
						sqlQueue.Add(itemString);

					reader.Close();
				}

				return sqlQueue;
			}
			catch(Exception e)
			{
				sql.myError.Report(myLogger, 6006, "FILENAME", sqlQueueFile, "MSG", e.Message);
				return sqlQueue;
			}
		}

		public void logQuery(string sqlQuery)
		{
			if (loglevel == LOGLEVELS.CONNECTION_STATE_AND_SQL_COMMANDS)
				sql.myError.Report(myLogger, 6027, "SQL", sqlQuery);
		}

		protected void executeSQL(string sqlToExecute)
		{
			//if we have no connection, we'll put this SQL in a file for future use
			if (currentstate == CONNECTION_STATE.DISCONNECTED)
				sqlIntoFile(sqlToExecute, sqlQueueFile);
			else
			{
				using (DbCommand cmd = ozSQL.getCommandBaseClass(sql.connectionStringType))
				{
					try
					{
						cmd.Connection = sql.dbConnection;
						cmd.CommandText = sqlToExecute;
						logQuery(cmd.CommandText);
						// lockObj is shared with the ozSQL instance, so this command does not run
						// at the same time as its own work on the connection.
						lock (lockObj)
						{
							cmd.ExecuteNonQuery();
						}
					}
					catch (Exception e)
					{
						string errorMessage;
						//Check for duplicates. If we find one, re-do our SQL with a new primary key
						//for the record in question. This provides for sanity across multiple servers.
						if (e is OdbcException)
						{
							if (e.Message.Contains("Duplicate entry"))
							{
								//Gets id string. Rehash if there is a regex match on the string.
								string regexIdString = "\\) values \\('(.*?)',";
								Match matches = Regex.Match(sqlToExecute, regexIdString);
								if (matches.Success && e.Message.Contains(matches.Groups[1].ToString()))
								{
									string oldId = matches.Groups[1].ToString();
									string newId = Guid.NewGuid().ToString();
									//Substitutes the new ID in at all points of the old ID.
									sqlToExecute = sqlToExecute.Replace(oldId, newId);
									// The retry recurses with a fresh GUID; each further duplicate
									// adds another level, and the caller's message sees only the
									// final outcome.
									executeSQL(sqlToExecute);
									return;
								}
							}
						}
						errorMessage = e.Message;
						if (e.InnerException != null)
							errorMessage = errorMessage + ". Specific error: " + e.InnerException.Message + ".";

						sql.myError.Report(myLogger, 6009, "SQL", sqlToExecute, "REASON", errorMessage);

						// Any other failure is treated as a lost connection: the state is marked
						// down, the connection closed and a reconnect scheduled.
						currentstate = CONNECTION_STATE.DISCONNECTED;
						// The failed statement goes to the unprocessed file, not the queue file,
						// so it is not replayed after reconnecting.
						sqlIntoFile(sqlToExecute, sqlUnprocessedFile);
						closeConnection();
						requestReconnect();
					}
				}
			}
		}

		/// <summary>
		/// Utility method - removes all control characters from a SQL string prior to executing.
		/// </summary>
		/// <param name="s">Required. A SQL command as built by the public methods.</param>
		/// <returns>A SQL command that is not likely to cause formatting issues on the SQL Server.</returns>
		protected string PrepareSQLCommand(string s)
		{
			try
			{
				// Control characters become spaces first, so the next step collapses them together
				// with ordinary whitespace; for example "a\r\n  b" becomes "a b".
				s = Regex.Replace(s, @"[\x00-\x1f]", " "); // Maps control characters to spaces
				s = Regex.Replace(s, @"\s+", " "); // Collapses more than one consecutive space.
			}
			catch
			{
			}

			return s;
		}

		public virtual bool isEnabled() { return true; }

		#region SQL interfaces (message calls do the actual database communication)

		public virtual bool connected
		{
			get
			{
				return (currentstate == CONNECTION_STATE.CONNECTED);
			}
		}

		#endregion

		#region SQL log messaging
		public void scheduleSQL(string sql) {
			PostMessage(this, WM_SQLLOG_EXECUTEQUERY, sql, null, false);
		}
		/// <summary>
		/// Despite the name this runs the query at once on the caller's thread, not through the
		/// message queue.
		/// </summary>
		public bool scheduleSQL(string sql, List<List<string>> resultset) {
			OzResultSet result = new OzResultSet(false, resultset);
			SqlLog_GetResults(sql, result);
			return result.Result;
		}
		public void runSQL(string sql) {
			SqlLog_ExecuteQuery(sql);
		}
		public bool runSQL(string sql, List<List<string>> resultset)
		{
			OzResultSet result = new OzResultSet(false, resultset);
			SqlLog_GetResults(sql, result);
			return result.Result;
		}
		public bool runSQLR(string sql) {
			// A limit of -1 is passed through to mExec, and the rows are discarded; only success
			// is returned.
			return runSQL(sql, -1, new List<List<string>>());
		}
		public bool runSQL(string sql, int limit, List<List<string>> resultset) {
			string errorMessage;
			int recordsAffected;

			List<string> columnNames = new List<string>();
			return runSQL(sql, limit, resultset, columnNames, out recordsAffected, out errorMessage);
		}
		public bool runSQL(string sql, int limit, List<List<string>> resultset, List<string> colnames) {
			string errorMessage;
			int recordsAffected;

			return runSQL(sql, limit, resultset, colnames, out recordsAffected, out errorMessage);
		}
		public bool runSQL(string sql, int limit, List<List<string>> resultset, List<string> colnames, out int recordsAffected, out string errorMessage) {
			resultObject result = new resultObject();
			result.columnNames = colnames;
			SqlLog_GetResultsMax(sql, limit, result, resultset);
			errorMessage = result.errorMsg;
			recordsAffected = result.recordsAffected;
			return result.success;
		}

		public void dropFile(string fileName)
		{
			try
			{
				if (fileHandles.ContainsKey (fileName)) {
					StreamWriter outFile = fileHandles [fileName];
					outFile.Flush ();
					outFile.Close ();
					File.Delete (fileName);
					fileHandles.Remove (fileName);
				}
			}
			catch(Exception e)
			{
				sql.myError.Report(myLogger, 6004, "FILENAME", fileName, "MSG", e.Message);
			}
		}
		#endregion

		#region Message-level service call implementations

		private void SqlLog_GetResults(string MessageParam1, OzResultSet MessageParam2)
		{
			// Result queries are not queued while disconnected; the result set stays untouched and
			// Result stays false.
			if (isEnabled() && currentstate == CONNECTION_STATE.CONNECTED)
			{
				string errorMessage;
				List<string> colnames = new List<string>();
				bool result = sql.mExec(MessageParam1, MessageParam2.ResultSet, colnames, out errorMessage);
				MessageParam2.Result = result;
				if (!result)
				{
					sql.myError.Report(myLogger, 6009, "SQL", MessageParam1, "REASON", errorMessage);
					closeConnection();
					requestReconnect();
				}
			}
		}
        private void SqlLog_ExecuteQuery(string sql)
        {
            if (isEnabled())
                executeSQL(sql);
        }
		private class resultObject
		{
			public bool success = false;
			public int recordsAffected = 0;
			public string errorMsg = "";
			public List<string> columnNames = new List<string>();
		}
		// The end user never has to deal with a resultObject that isn't internal.
		private void SqlLog_GetResultsMax(string sqlcmd, int limit, resultObject resultObj, List<List<string>> resultset)
		{
			if (isEnabled())
			{
                string errorMessage;
                int recordsAffected = 0;
                bool success = sql.mExec(sqlcmd, limit, resultset, resultObj.columnNames, out recordsAffected, out errorMessage);
				resultObj.success = success;
				resultObj.errorMsg = errorMessage;
                resultObj.recordsAffected = recordsAffected;
				if (!success)
				{
					sql.myError.Report(myLogger, 6009, "SQL", sqlcmd, "REASON", errorMessage);
					closeConnection();
					requestReconnect();
				}
			}
		}
		#endregion

		protected override void OnMessage(OzThreadMessage threadMessage)
		{
			switch (threadMessage.MessageId)
			{
				case WM_SQLLOG_CONNECT:
					if (isEnabled())
						makeConnection();
					break;

				case WM_SQLLOG_CLOSE:
					if (isEnabled())
						closeConnection();
					break;

			#region SQL operations
				// EXECUTE sql command.
				case WM_SQLLOG_EXECUTEQUERY:
					SqlLog_ExecuteQuery((string)threadMessage.MessageParam1);
					break;
				case WM_SQLLOG_GETRESULTS:
					SqlLog_GetResults((string)threadMessage.MessageParam1, (OzResultSet)threadMessage.MessageParam2);
					break;

                // Run basic SQL command.
				case WM_SQLLOG_GETRESULTS_MAX:
					// The GETRESULTS_MAX message carries an object array of command, limit and
					// resultObject in that order, with the row list as the second parameter.
					string sqlCmd = (string)((object[])threadMessage.MessageParam1)[0];
					int limit = (int)((object[])threadMessage.MessageParam1)[1];
					resultObject resultObj = (resultObject)((object[])threadMessage.MessageParam1)[2];
					List<List<string>> resultSet = (List<List<string>>)threadMessage.MessageParam2;
					SqlLog_GetResultsMax(sqlCmd, limit, resultObj, resultSet);
					break;
			#endregion

				case WM_SQLLOG_DB_CONNECTED:
					runSQLFromFile();
					break;

				default:
					base.OnMessage(threadMessage);
					break;
			}
		}
	}
}

namespace ozDatabase
{
	/// <summary>
	///   Generic business object class that can be inherited from for populating user interfaces.
	/// </summary>
	public class ozRecord
	{
		/// <summary>
		///   Key is the attribute in question, value is its value. While the collection is named "items," there is little point
		///   in manipulating the attributes (through Add and Clear methods) after creating the ozRecord.
		/// </summary>
		/// <exception cref="KeyNotFoundException">Thrown if the key is not found in the ozRecord</exception>
		public string this[string key]
		{
			get
			{
				return items[key];
			}
			set
			{
				// The setter adds or overwrites, whereas the getter throws for a missing key.
				if (!items.ContainsKey(key))
					items.Add(key, value);
				else
					items[key] = value;
			}
		}

		/// <returns>A hashtable version of this class to be used primarily in SP calls.</returns>
		public ozHashtable toHashtable()
		{
			ozHashtable ret = new ozHashtable();
			foreach (string columnname in items.Keys)
				ret.Add(columnname, items[columnname]);

			return ret;
		}

		/// <summary>Fills the items from a Hashtable.</summary>
		public void fromHashtable(ozHashtable ret)
		{
			foreach (string columnname in ret.Keys)
				this.items.Add(columnname, (string)ret[columnname]);
		}

		/// <summary>Inserts a key-value pair into the ozRecord with the associations AT THE SAME INDEX.</summary>
		public void fromStringArrays(string[] keys, string[] vals)
		{
			// vals must be at least as long as keys; extra values are ignored and a duplicate key
			// throws.
			for (int i = 0; i < keys.Length; i++)
				this.items.Add(keys[i], vals[i]);
		}

		public Dictionary<string, string> items = new Dictionary<string, string>();
	}
}
