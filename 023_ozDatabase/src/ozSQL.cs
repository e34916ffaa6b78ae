/*
 * Wraps one ADO.NET DbConnection whose provider class (OLE DB, ODBC, SQL Server, Oracle, or a file
 * command type) is picked from an integer type code, and runs plain SQL text against it. connect
 * builds the provider connection from connectionString, hooks its StateChange event and records
 * the open state in fConnected, which the event handler and disConnect also update. The query
 * methods create a matching DbCommand on dbConnection, so they need a successful connect first,
 * and they run their reader inside a lock on the caller-supplied lockObj. The mExec and mGet
 * family returns rows as strings with a bool and error text instead of throwing, while printSQL,
 * PrintSqlToCsv and PrintSqlToXml render results as HTML, semicolon-separated text or XML. Errors
 * and executed queries go out through the onLog and onLogQuery callbacks, with passwords masked in
 * logged connection strings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Data.OracleClient;
using System.Data.SqlClient;
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using CyneTra;

namespace ozDatabase
{
    public delegate void ContectionErrorEventHandler(object sender, ConnectionErrorEventArgs e);
    public delegate void onDisconnectedType();
    /// <summary>
    /// One signature serves both the general log callback and the query-only log callback; each
    /// receives a finished string.
    /// </summary>
    public delegate void onLogType(string logEntry);
    public delegate void onStateChangeType(object sender, StateChangeEventArgs args);
    /// <summary>
    /// Used by printSQL to turn column names into header text before they are HTML-encoded.
    /// </summary>
    public delegate string trType(string texttotranslate);

    public class ozSQL
    {
        public const int CONNECTION_TYPE_ODBC = 0;
        public const int CONNECTION_TYPE_OLEDB = 1;
        public const int CONNECTION_TYPE_SQLSERVER = 2;
        public const int CONNECTION_TYPE_MYSQL = 3;
        public const int CONNECTION_TYPE_ORACLE = 5;
        public const int CONNECTION_TYPE_SQLFILE = 6;
        public const bool CONNECTION_OPEN = true;
        public const bool CONNECTION_CLOSED = false;

        public onStateChangeType onStateChange;
        public onLogType onLog;
        public onLogType onLogQuery;
        public onDisconnectedType onDisconnected;

        /// <summary>
        /// Caller-supplied object that every reader-executing method locks on, so instances sharing
        /// the same object never execute concurrently against their connections.
        /// </summary>
        private object lockObj;
        public DbConnection dbConnection = null;
        /// <summary>
        /// Copied into DbCommand.CommandTimeout (seconds) only by the main mExec; the print methods
        /// keep the provider default.
        /// </summary>
        public int commandTimeout = 30;
        public string connectionString = "Provider=SQLNCLI;Server=YourServer;Database=YourDatabase;UID=YourUsername;PWD=YourPassword;";
        /// <summary>
        /// Selects both the connection class in connect and the command class in every query
        /// method, so it must match the syntax of connectionString.
        /// </summary>
        public int connectionStringType = CONNECTION_TYPE_OLEDB;
        /// <summary>
        /// Set true only when Open leaves the connection Open; cleared by a failed connect, by a
        /// Broken or Closed state change, and by a successful Close in disConnect.
        /// </summary>
        private bool fConnected;
        public ozError myError;


        /// <summary>
        /// Sentinel for the limit parameter of mExec meaning every row is read.
        /// </summary>
        private const int NO_LIMIT = (-1);

        /// <summary>
        /// Reports the cached flag only; it does not query dbConnection, so it reflects the last
        /// observed state change.
        /// </summary>
        public bool connected
        {
            get
            {
                return fConnected;
            }
        } // connected


        #region Static toolkit functions
        /// <summary>
        /// Case-insensitive, so "oledb" and "OleDb" both match. Unlike getConnectionType it knows
        /// neither "SQL" nor "FILE", and any unknown name, including those, falls back to OLE DB.
        /// </summary>
        public static int ConnectionTypeNameToDBConnectionType(string name)
        {
            switch (name.ToUpper(CultureInfo.InvariantCulture))
            {
                case "OLEDB":
                    return CONNECTION_TYPE_OLEDB;
                case "ODBC":
                    return CONNECTION_TYPE_ODBC;
                case "ORACLE":
                    return CONNECTION_TYPE_ORACLE;
                case "MYSQL":
                    return CONNECTION_TYPE_MYSQL;
                case "SQLSERVER":
                    return CONNECTION_TYPE_SQLSERVER;
            }
            return CONNECTION_TYPE_OLEDB;
        }  // ConnectionTypeNameToDBConnectionType

        /// <summary>
        /// Lists four display names; MySQL and the file type are not offered even though type codes
        /// exist for them.
        /// </summary>
        public static ArrayList availableTypes()
        {
            return new ArrayList() { "Odbc", "OleDb", "Oracle", "SQLServer" };
        } // availableTypes

        /// <summary>
        /// Only stores settings and creates the error reporter; no connection is opened until
        /// connect is called.
        /// </summary>
        public ozSQL(int DBConnectionType, string DBConnectionString, OzLogger logger, object lockObj)
        {
            connectionString = DBConnectionString;
            connectionStringType = DBConnectionType;
            myError = new ozError(logger);
            this.lockObj = lockObj;
        } // constructor

        /// <summary>
        /// getConnectionTypeName returns "ODBC" for code 0, which still matches "Odbc" because the
        /// string overload compares in lower case.
        /// </summary>
        public static bool checkProviderTypeForConnectionString(string connectionString, int connectionStringType, out string assumedConnectionStringType, out string errorMessage)
        {
            return checkProviderTypeForConnectionString(connectionString, getConnectionTypeName(connectionStringType), out assumedConnectionStringType, out errorMessage);
        } // checkProviderTypeForConnectionString

        /// <summary>
        /// Guesses the provider from keywords: a string containing "driver" is taken as ODBC,
        /// otherwise one containing "provider" as OLE DB, otherwise nothing is assumed and the
        /// check passes. For example "Driver={X};Server=s" with type "OleDb" returns false with a
        /// message naming Odbc. "driver" is tested first, so a string with both words is assumed
        /// ODBC.
        /// </summary>
        public static bool checkProviderTypeForConnectionString(string connectionString, string connectionStringType, out string assumedConnectionStringType, out string errorMessage)
        {
            assumedConnectionStringType = "";
            if (connectionString.ToLower().Contains("driver"))
                assumedConnectionStringType = "Odbc";
            else if (connectionString.ToLower().Contains("provider"))
                assumedConnectionStringType = "OleDb";
            // An empty guess never fails the check, so SQL Server or Oracle strings without either
            // keyword always pass.
            if (assumedConnectionStringType.Length > 0 && connectionStringType.ToLower() != assumedConnectionStringType.ToLower())
            {
                errorMessage = "Using " + connectionStringType + " type of provider instead of assumed tpye " + assumedConnectionStringType + ".";
                return false;
            }
            errorMessage = "";
            return true;
        } // checkProviderTypeForConnectionString

        #endregion


        /// <summary>
        /// disConnect's result is ignored; after a two-second pause connect builds a fresh
        /// connection, and its outcome is what gets returned.
        /// </summary>
        public bool reconnect()
        {
            disConnect();
            System.Threading.Thread.Sleep(2000);
            return connect();
        } // reconnect

        /// <summary>
        /// Returns true only when Open succeeds and the state reads Open; every exception is caught
        /// and turned into a logged error and false.
        /// </summary>
        public bool connect()
        {
            try
            {
                // A new provider object is created on every call, replacing whatever dbConnection
                // held before.
                dbConnection = getConnectionBaseClass(connectionStringType);
                dbConnection.ConnectionString = connectionString;
                // Subscribed before Open so the Closed-to-Open transition and any later break
                // reach OnStateChange.
                dbConnection.StateChange += new StateChangeEventHandler(OnStateChange);
                // The connection string is logged with pwd/password values masked by hidePassword.
                log(myError.Report(6021, "CONNTYPE", getConnectionTypeName(connectionStringType), "CONNSTRING", hidePassword(connectionString))); // Attempting connection ...
                dbConnection.Open();
                if (dbConnection.State == ConnectionState.Open) // we re online
                {
                    log(myError.Report(6022)); // Connection established.
                    fConnected = true;
                }
            }
            catch (Exception e)
            {
                log(myError.Report(6001, "MSG", e.Message, "CONNSTRING", hidePassword(getConnectionTypeAndString()))); // Error connecting SQL Server

                string errorMessage, assumedConnectionStringType;
                // Adds a hint to the log when the connection string's keywords suggest a different
                // provider than the configured type, a common cause of Open failing.
                if (!checkProviderTypeForConnectionString(connectionString, connectionStringType, out assumedConnectionStringType, out errorMessage))
                    log(errorMessage);

                fConnected = false;
            }
            return fConnected;
        } // connect

        private void OnDisconnected()
        {
            log(myError.Report(6023)); // Connection closed.
            if (onDisconnected != null)
                onDisconnected();
        } // OnDisconnected

        /// <summary>
        /// Broken and Closed both count as a disconnect: the flag is cleared and the disconnect
        /// callback fires before the caller's onStateChange sees the same event.
        /// </summary>
        private void OnStateChange(object sender, StateChangeEventArgs args)
        {
            if (((DbConnection)sender).State == ConnectionState.Broken || ((DbConnection)sender).State == ConnectionState.Closed)
            {
                fConnected = false;
                OnDisconnected();
            }
            if (onStateChange != null)
                onStateChange(sender, args);
        } // OnStateChange

        /// <summary>
        /// Convenience overload that discards the error text.
        /// </summary>
        public bool disConnect()
        {
            string errorMessage; return disConnect(out errorMessage);
        } // disConnect

        /// <summary>
        /// Returns true with an empty message when there is no connection. On an exception the
        /// error is logged, false is returned and dbConnection is left unchanged, not disposed or
        /// nulled.
        /// </summary>
        public bool disConnect(out string errorMessage)
        {
            if (dbConnection != null)
            {
                try
                {
                    //detach the event
                    if (onStateChange != null && onStateChange != null)
                        dbConnection.StateChange -= new StateChangeEventHandler(OnStateChange);

                    //force closed connection
                    if (dbConnection.State != ConnectionState.Closed)
                    {
                        dbConnection.Close();
                        // The flag is only cleared once Close really reports Closed.
                        if (dbConnection.State == ConnectionState.Closed)
                            fConnected = false;
                    }

                    dbConnection.Dispose();
                    // Nulling the field makes a second disConnect a no-op that returns true.
                    dbConnection = null;
                }
                catch (Exception e)
                {
                    errorMessage = myError.Report(6002, "CONNSTRING", hidePassword(connectionString), "MSG", e.Message);
                    log(errorMessage);
                    return false;
                }
            }
            errorMessage = ""; return true;
        } // disConnect

        /// <summary>
        /// Reads the first column of the first row and parses it as an int. A query with no rows
        /// returns false, possibly with an empty errorMessage; a NULL cell arrives as "" and fails
        /// int.Parse, whose exception message becomes errorMessage.
        /// </summary>
        public bool mGet(string SQL, out int result, out string errorMessage)
        {
            result = 0;
            string strResult;
            bool success = mGet(SQL, out strResult, out errorMessage);
            if (success)
            {
                try
                {
                    int intResult = int.Parse(strResult);
                    result = intResult;
                }
                catch (Exception e)
                {
                    errorMessage = e.Message;
                    success = false;
                }
            }
            return success;
        } // mGet

        /// <summary>
        /// found is false both on SQL error and on an empty result, so callers must check
        /// errorMessage to tell them apart. A NULL first cell yields "" with found true.
        /// </summary>
        public bool mGet(string SQL, out string result, out string errorMessage)
        {
            result = "";
            ArrayList Data;
            bool found = false;
            if (mExec(SQL, out Data, out errorMessage))
            {
                if (Data.Count > 0)
                {
                    string[] row = (string[])Data[0];
                    if (row.Length > 0)
                    {
                        result = row[0];
                        found = true;
                    }
                }
            }
            return found;
        } // mGet

        public bool mExec(string SQL, out string errorMessage)
        {
            // For statements whose rows are not needed; the rows are still read into a discarded
            // list.
            ArrayList Data; return mExec(SQL, out Data, out errorMessage);
        } // mExec

        public bool mExec(string SQL, out ArrayList resultSet, out string errorMessage)
        {
            string[] columnames; return mExec(SQL, out resultSet, out columnames, out errorMessage);
        } // mExec

        /// <summary>
        /// Copies the list results into an ArrayList of string[] rows plus a string[] of names.
        /// Rows gathered before a failure are still copied, so resultSet can be partial when false
        /// is returned.
        /// </summary>
        public bool mExec(string SQL, out ArrayList resultSet, out string[] columnames, out string errorMessage)
        {
            resultSet = new ArrayList();
            List<List<string>> rowList = new List<List<string>>();
            List<string> columnList = new List<string>();

            bool success = mExec(SQL, rowList, columnList, out errorMessage);

            columnames = new string[columnList.Count];
            for (int i = 0; i < columnList.Count; i++)
                columnames[i] = columnList[i];

            for (int i = 0; i < rowList.Count; i++)
            {
                string[] row = new string[rowList[i].Count];
                for (int j = 0; j < rowList[i].Count; j++)
                    row[j] = rowList[i][j];

                resultSet.Add(row);
            }

            return success;
        } // mExec

        /// <summary>
        /// Runs without a row limit.
        /// </summary>
        public bool mExec(string SQL, List<List<string>> resultSet, List<string> columnames, out string errorMessage)
        {
            return mExec(SQL, NO_LIMIT, resultSet, columnames, out errorMessage);
        } // mExec

        public bool mExec(string SQL, int limit, List<List<string>> resultSet, List<string> columnames, out string errorMessage)
        {
            int recordsAffected; return mExec(SQL, limit, resultSet, columnames, out recordsAffected, out errorMessage);
        } // mExec

        /// <summary>
        /// Core executor the other mExec and mGet overloads end in. It normalises and logs the SQL,
        /// runs a reader under lockObj and appends every row as strings to the caller's lists,
        /// which are not cleared first. Column names are added only when at least one row is
        /// returned, so an empty result leaves columnames untouched.
        /// </summary>
        public bool mExec(string SQL, int limit, List<List<string>> resultSet, List<string> columnames, out int recordsAffected, out string errorMessage)
        {
            bool b1st = false;
            int recordCount = 0;
            recordsAffected = 0;
            try
            {
                // Whitespace is collapsed before logging and execution, so the logged text is
                // exactly what is sent.
                SQL = PrepareSQLCommand(SQL);
                log(SQL);
                logQuery(SQL);
                using (DbCommand dbCommand = getCommandBaseClass(connectionStringType))
                {
                    dbCommand.CommandTimeout = commandTimeout;
                    dbCommand.Connection = dbConnection;
                    dbCommand.CommandText = SQL;

                    lock (lockObj)
                    {
                        using (DbDataReader dbReader = dbCommand.ExecuteReader())
                        {
                            // Taken before reading rows; its meaning (row count for DML, often -1
                            // for SELECT) depends on the provider.
                            recordsAffected = dbReader.RecordsAffected;
                            // Read is evaluated before the limit test, so at the limit one extra
                            // row is fetched and dropped. With limit 2: rows 1 and 2 are stored,
                            // the third Read succeeds, 2 < 2 fails and the loop ends.
                            while (dbReader.Read() && (limit == NO_LIMIT || recordCount < limit))
                            {
                                recordCount++;
                                int cols = dbReader.FieldCount;
                                if (!b1st)
                                {
                                    b1st = true; // firstline
                                    for (int i = 0; i < dbReader.FieldCount; i++)
                                    {
                                        string key = dbReader.GetName(i);
                                        columnames.Add(key);
                                    }
                                }
                                List<string> values = new List<string>();
                                for (int f = 0; f < cols; f++)
                                {
                                    // Values are stringified with ToString, so DBNull becomes ""
                                    // and numbers and dates use the current culture's format.
                                    string fld = dbReader.GetValue(f).ToString();
                                    values.Add(fld);
                                }
                                resultSet.Add(values);
                            }
                        }
                    }
                }
                errorMessage = "";
                return true;
            }
            catch (Exception e)
            {
                // The inner exception's message is appended because providers often put the
                // specific database error there.
                string message = e.Message; if (e.InnerException != null) message = message + ". Specific error: " + e.InnerException.Message + ".";
                errorMessage = myError.Report(6003, "SQL", SQL, "MSG", message);
                log(errorMessage);   // Error executing SQL Query
                return false;
            }
        } // mExec


        /// <summary>
        /// Copies every DataTable column name and cell into an OzDisplayTable by row and column
        /// index, then returns the text that its Print writes into a StringBuilder.
        /// </summary>
        public static string printDataTable(DataTable dt)
        {
            OzDisplayTable table = new OzDisplayTable();
            foreach (DataColumn c in dt.Columns)
                table.AddColumn(c.ColumnName);
            int colIndex = 0;
            int rowIndex = 0;
            // fill the result set
            foreach (DataRow r in dt.Rows)
            {
                colIndex = 0;
                foreach (DataColumn c in dt.Columns)
                {
                    table.Add(rowIndex, colIndex, r[c].ToString());
                    colIndex++;
                }
                rowIndex++;
            }
            // print out the result set
            StringBuilder Display = new StringBuilder();
            table.Print(Display);
            return Display.ToString();
        } // printDataTable

        #region SQL output utilites

        /// <summary>
        /// Identity translator used when printSQL is called without one.
        /// </summary>
        private string trnone(string tr)
        {
            return tr;
        } // trnone

        public string printSQL(string sql, bool filterFields = false)
        {
            return printSQL(sql, new trType(trnone), filterFields);
        } // printSQL

        /// <summary>
        /// Renders the result as an HTML table with encoded headers and cells; an empty string
        /// returns "". Unlike mExec the SQL is neither normalised nor logged. On an exception the
        /// encoded message is appended to whatever HTML was already built, so the table may be left
        /// unclosed.
        /// </summary>
        public string printSQL(string sql, trType tr, bool filterFields = false)
        {
            if (sql != "")
            {
                DbCommand dbCommand = getCommandBaseClass(connectionStringType);
                dbCommand.Connection = dbConnection;
                dbCommand.CommandText = sql;
                StringBuilder result = new StringBuilder();
                try
                {
                    lock (lockObj)
                    {
                        using (DbDataReader dbReader = dbCommand.ExecuteReader())
                        {
                            result.Append("<table border=1><tr bgcolor=#cecece>");
                            for (int i = 0; i < dbReader.FieldCount; i++)
                            {
                                result.Append("<td>");
                                result.Append(WebUtility.HtmlEncode(tr(dbReader.GetName(i))));
                                result.Append("</td>");
                            }
                            result.Append("</tr>");
                            // allow query on thoose columns
                            if (filterFields)
                            {
                                result.Append("<tr>");
                                for (int i = 0; i < dbReader.FieldCount; i++)
                                {
                                    result.Append("<td>");
                                    result.Append(String.Format("<input type='text' name='p_{0}' value='' size='10'>", WebUtility.HtmlEncode(dbReader.GetName(i))));
                                    result.Append("</td>");
                                }
                                result.Append("</tr>");
                            }
                            while (dbReader.Read())
                            {
                                result.Append("<tr>");         // row is started
                                for (int i = 0; i < dbReader.FieldCount; i++)
                                {
                                    result.Append("<td>");         // cell is started
                                    string value = dbReader.GetValue(i).ToString();
                                    result.Append(WebUtility.HtmlEncode(value));
                                    result.Append("</td>");        // " cell is ended
                                }
                                result.Append("</tr>");        // " row is ended
                            }
                            result.Append("</table>");
                        }
                    }
                }
                catch (Exception e)
                {
                    result.Append(WebUtility.HtmlEncode(e.Message));
                }
                return result.ToString();
            }
            else
                return "";
        } // printSQL

        /// <summary>
        /// Writes semicolon-terminated fields, one line per row, with a trailing ";" after the last
        /// field too. Header names are written raw while values pass through PrepareValue. On error
        /// the exception message is appended after any lines already written.
        /// </summary>
        public string PrintSqlToCsv(string sql, bool header = true)
        {
            if (string.IsNullOrEmpty(sql))
                return "";

            DbCommand dbCommand = getCommandBaseClass(connectionStringType);
            dbCommand.Connection = dbConnection;
            dbCommand.CommandText = sql;
            StringBuilder result = new StringBuilder();
            try
            {
                lock (lockObj)
                {
                    using (DbDataReader dbReader = dbCommand.ExecuteReader())
                    {
                        if (header)
                        {
                            for (int i = 0; i < dbReader.FieldCount; i++)
                            {
                                result.Append(dbReader.GetName(i));
                                result.Append(";");
                            }
                            result.AppendLine();
                        }
                        while (dbReader.Read())
                        {
                            for (int i = 0; i < dbReader.FieldCount; i++)
                            {
                                result.Append(PrepareValue(dbReader.GetValue(i).ToString()));
                                result.Append(";");  
                            }
                            result.AppendLine();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                result.Append(e.Message);
            }
            return result.ToString();
        } // PrintSqlToCsv

        /// <summary>
        /// Writes into the caller's writer: one itemName element per row, with a child element per
        /// column named after it and holding the value text. The return value is "" on success or
        /// the exception message; a failure mid-row leaves elements opened on the writer.
        /// </summary>
        public string PrintSqlToXml(string sql, string itemName, XmlTextWriter xm)
        {
            if (string.IsNullOrEmpty(sql))
                return "";

            DbCommand dbCommand = getCommandBaseClass(connectionStringType);
            dbCommand.Connection = dbConnection;
            dbCommand.CommandText = sql;
            StringBuilder result = new StringBuilder();
            try
            {
                lock (lockObj)
                {
                    using (DbDataReader dbReader = dbCommand.ExecuteReader())
                    {
                        while (dbReader.Read())
                        {
                            xm.WriteStartElement(itemName);
                            for (int i = 0; i < dbReader.FieldCount; i++)
                            {
                                xm.WriteStartElement(dbReader.GetName(i)); // "FieldName"
                                xm.WriteString(dbReader.GetValue(i).ToString());
                                xm.WriteEndElement();
                            }
                            xm.WriteEndElement();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                result.Append(e.Message);
            }
            return result.ToString();
        } // PrintSqlToXml

        /// <summary>
        /// Makes a value fit on one CSV line without breaking columns. Environment.NewLine is
        /// replaced first so a Windows line break becomes one space: "a;b\r\nc" becomes "a,b c".
        /// </summary>
        private string PrepareValue(string value)
        {
            value = value.Replace(Environment.NewLine, " ");
            value = value.Replace("\n", " ");
            value = value.Replace("\r", " ");
            value = value.Replace("\t", " ");
            value = value.Replace(";", ",");
            return value;
        } // PrepareValue
        #endregion


        #region Log, ConncetionType and ConnectionString utilites

        /// <summary>
        /// Both log helpers silently drop the entry when no callback is attached.
        /// </summary>
        private void log(string logEntry)
        {
            if (onLog != null)
                onLog(logEntry);
        } // log

        private void logQuery(string logEntry)
        {
            if (onLogQuery != null)
                onLogQuery(logEntry);
        } // logQuery

        /// <summary>
        /// Masks the value after pwd= or password=, case-insensitively, up to the next ';' while
        /// keeping the key: "Server=s;PWD=abc;UID=u" becomes "Server=s;PWD=***;UID=u". Null or
        /// empty input is returned as is.
        /// </summary>
        private static string hidePassword(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;
            return Regex.Replace(text, "((?:pwd|password)\\s*=\\s*)[^;]*", "$1***", RegexOptions.IgnoreCase);
        } // hidePassword

        /// <summary>
        /// Returns the raw string unmasked; connect masks it before logging.
        /// </summary>
        public string getConnectionTypeAndString()
        {
            return getConnectionTypeName(connectionStringType) + ";" + connectionString;
        } // getConnectionTypeAndString


        /// <summary>
        /// Lower-cases with the invariant culture so the match does not depend on the machine's
        /// locale. It accepts "sql" as an alias of "sqlserver" and "file" for the file type;
        /// anything else is treated as OLE DB.
        /// </summary>
        public static int getConnectionType(string typeName)
        {
            switch (typeName.ToLower(CultureInfo.InvariantCulture))
            {
                case "oledb":
                    return CONNECTION_TYPE_OLEDB;      //1,
                case "odbc":
                    return CONNECTION_TYPE_ODBC;       //0,
                case "sql":
                    return CONNECTION_TYPE_SQLSERVER;  //2,
                case "sqlserver":
                    return CONNECTION_TYPE_SQLSERVER;  //2,
                case "mysql":
                    return CONNECTION_TYPE_MYSQL;      //3,
                case "oracle":
                    return CONNECTION_TYPE_ORACLE;     //5,
                case "file":
                    return CONNECTION_TYPE_SQLFILE;    //6
            }
            // unknown type
            return CONNECTION_TYPE_OLEDB;      //1
        } // getConnectionType

        /// <summary>
        /// Any code without its own name, such as 4, is reported as "OleDb", matching the fallback
        /// used for connections and commands.
        /// </summary>
        public static string getConnectionTypeName(int connectionType)
        {
            switch (connectionType)
            {
                case CONNECTION_TYPE_OLEDB: return "OleDb";     // 1
                case CONNECTION_TYPE_ODBC: return "ODBC";      // 0
                case CONNECTION_TYPE_SQLSERVER: return "SQLServer"; // 2
                case CONNECTION_TYPE_MYSQL: return "MySQL";     // 3
                case CONNECTION_TYPE_ORACLE: return "Oracle";    // 5
                case CONNECTION_TYPE_SQLFILE: return "File";  // 6
            }
            return "OleDb";      //1;
        } // getConnectionTypeName

        public static DbConnection getConnectionBaseClass(string connectionType)
        {
            return getConnectionBaseClass(getConnectionType(connectionType));
        } // getConnectionBaseClass

        /// <summary>
        /// MySQL and the file type have no case here and get an OleDbConnection.
        /// </summary>
        public static DbConnection getConnectionBaseClass(int connectionType)
        {
            switch (connectionType)
            {
                case CONNECTION_TYPE_OLEDB: return new OleDbConnection();
                case CONNECTION_TYPE_ODBC: return new OdbcConnection();
                case CONNECTION_TYPE_SQLSERVER: return new SqlConnection();
                case CONNECTION_TYPE_ORACLE: return new OracleConnection();
                default: return new OleDbConnection();
            }
        } // getConnectionBaseClass

        public static DbCommand getCommandBaseClass(string connectionType)
        {
            return getCommandBaseClass(getConnectionType(connectionType));
        } // getCommandBaseClass

        /// <summary>
        /// The file type gets ozSQLFileCommand here, while MySQL still falls through to
        /// OleDbCommand.
        /// </summary>
        public static DbCommand getCommandBaseClass(int connectionType)
        {
            switch (connectionType)
            {
                case CONNECTION_TYPE_OLEDB:
                    return new OleDbCommand();
                case CONNECTION_TYPE_ODBC:
                    return new OdbcCommand();
                case CONNECTION_TYPE_SQLSERVER:
                    return new SqlCommand();
                case CONNECTION_TYPE_ORACLE:
                    return new OracleCommand();
                case CONNECTION_TYPE_SQLFILE:
                    return new ozSQLFileCommand();
                default:
                    return new OleDbCommand();
            }
        } // getCommandBaseClass

        /// <summary>
        /// Replaces every control character 0x00 to 0x1F, tabs and line breaks included, with a
        /// space, then collapses whitespace runs: "SELECT *\r\n\tFROM t" becomes "SELECT * FROM t".
        /// This applies inside quoted literals as well.
        /// </summary>
        private string PrepareSQLCommand(string s)
        {
            s = Regex.Replace(s, "[\\x00-\\x1f]", " ");
            s = Regex.Replace(s, "\\s+", " ");
            return s;
        } // PrepareSQLCommand

        #endregion

    }

}
