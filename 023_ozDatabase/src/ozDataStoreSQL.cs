/*
 * Maps the data-store operations onto one SQL table reached through an ozSQL connection, building
 * each statement as text for SQL Server, MySQL or Oracle. Values are always written as quoted
 * string literals and column names are quoted per server type, while the table name is inserted as
 * given. Records are keyed by a column named after the table with the suffix _ID, which updateDBD
 * creates when the table does not yet exist. Cursor reads load the whole table into memory in
 * moveToFirst and then step through it with getNext.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using CyneTra;

namespace ozDatabase
{
    public class ozDataStoreSQL : ozDataStore
    {
        public enum ServerType { SQLServer, MySQL, Oracle };
        private class recordFile
        {
        }

        /// <summary>
        /// Shared connection used by every query; the two-argument connect replaces it.
        /// </summary>
        private ozSQL fDB;
        private string fTableName;
        private ServerType sqlType;
        private int cursor;
        /// <summary>
        /// Column names from the last moveToFirst, in the same order as the values in each row of
        /// SelectResultSet.
        /// </summary>
        private string[] columnames;
        /// <summary>
        /// Rows of the last SELECT *, each a string array, filled by moveToFirst and read by
        /// getNext.
        /// </summary>
        private ArrayList SelectResultSet;

        public ozDataStoreSQL(ozSQL dbconn, ServerType sqlformat, string tablename, OzLogger defaultLogger)
        {
            this.sqlType = sqlformat;
            this.fDB = dbconn;
            this.fTableName = tablename;
            this.logger = defaultLogger;
        }

        public override ConnectionState connect(string connectionSTring)
        {
            // The connection comes in through the constructor, so this overload does no work and
            // always reports CONNECTED.
            return ConnectionState.CONNECTED;
        }

        public ConnectionState connect(int connectionType, string connectionString)
        {

            // Replaces any connection passed to the constructor; the state returned follows
            // fDB.connect().
            fDB = new ozSQL(connectionType, connectionString, this.logger, new Object());
            if (fDB.connect())
                return ConnectionState.CONNECTED;
            else
                return ConnectionState.NOT_CONNECTED;
        }
        
        public override int recordCount()
        {
            int recordCount;
            string errorMessage;
            string query = "SELECT count(*) FROM " + fTableName;
            if (!fDB.mGet(query, out recordCount, out errorMessage))
            {
                error.Report(ozError.ERROR_CANNOT_EXECUTE_SQL, "SQL", query, "MSG", errorMessage);
                // -1 tells callers the count failed, as distinct from an empty table's 0.
                return -1;
            }
            
            return recordCount;
        }

        /// <summary>
        /// Doubles single quotes so a value stays inside its '...' literal: O'Brien becomes
        /// O''Brien. Null becomes an empty string.
        /// </summary>
        private static string quoteSQL(string value)
        {
            if (value == null)
                return "";
            return value.Replace("'", "''");
        }

        private string quoteValue(string value)
        {
            string quoted = quoteSQL(value);
            if (sqlType == ServerType.MySQL)
                quoted = quoted.Replace("\\", "\\\\");
            return quoted;
        }

        private string quoteName(string name)
        {
            switch (sqlType)
            {
                case ServerType.MySQL:
                    // Each server gets its own identifier quotes, with embedded quote characters
                    // doubled. On SQL Server col]x becomes [col]]x], on MySQL col becomes `col`,
                    // and on Oracle name becomes "NAME" because the name is uppercased first.
                    return "`" + name.Replace("`", "``") + "`";
                case ServerType.Oracle:
                    return "\"" + name.ToUpperInvariant().Replace("\"", "\"\"") + "\"";
                default:
                    return "[" + name.Replace("]", "]]") + "]";
            }
        }

        public override bool insert(ozRecord record, out string id, out string errorMessage)
        {

            StringBuilder command = new StringBuilder();
            command.Append("INSERT INTO " + fTableName + " (");
            bool first = true;
            StringBuilder values = new StringBuilder();

            // The column and value lists are built in the same loop, so their order always
            // matches. Example: keys A and B with values 1 and x give INSERT INTO T ([A],[B])
            // VALUES ('1','x') on SQL Server.
            foreach (string key in record.items.Keys)
            {
                if (first)
                    first = false;
                else
                {
                    command.Append(",");
                    values.Append(",");
                }
                command.Append(quoteName(key));
                values.Append("'" + quoteValue(record[key]) + "'");
            }

            command.Append(") VALUES (" + values.ToString() + ")");

            bool result = fDB.mExec(command.ToString(), out errorMessage);
            if (result)
            {
                // The new key is read back with a second query on the same connection, only after
                // the insert succeeds.
                string query = "SELECT @@IDENTITY AS id";
                return fDB.mGet(query, out id, out errorMessage);
            }
            else
            {
                // On a failed insert the id is "0" and errorMessage holds the message from mExec.
                id = "0";
                return result;
            }
        }

        public override bool moveToFirst(out string errorMessage)
        {
            // Set before the query so the first getNext returns row 0.
            this.cursor = -1;
            string query = "SELECT * FROM " + fTableName;
            // Must run before getNext, which reads SelectResultSet without loading it.
            return fDB.mExec(query, out this.SelectResultSet, out this.columnames, out errorMessage);
        }

        public override bool getNext(out ozRecord rec, out string id, out string errorMessage)
        {
            errorMessage = "";
            this.cursor++;
            if (this.cursor >= SelectResultSet.Count)
            {
                rec = null;
                id = "";
                return false;
            }
            rec = new ozRecord();

            rec.fromStringArrays(columnames, (string[])SelectResultSet[cursor]);

            // The id is read from the column named after the table, such as Users_ID for table
            // Users, so fromStringArrays must have filled it under that exact name.
            id = rec[fTableName + "_ID"];

            return true;
        }

        public override bool getRecord(out ozRecord rec, string id, out string errorMessage)
        {
            rec = new ozRecord();
            string query = "SELECT * FROM " + fTableName + " WHERE " + fTableName + "_ID='" + quoteValue(id) + "'";
            ArrayList recordList;
            string[] recordColumns;
            bool result = fDB.mExec(query, out recordList, out recordColumns, out errorMessage);
            // A successful query with no rows also gives false, so a missing id and a failed query
            // differ only in errorMessage.
            if (result && recordList.Count > 0)
            {
                
                // Only the first row is used, even if several match.
                string[] recordValues = (string[])recordList[0];
                for (int i = 0; i < recordColumns.Length; i++)
                    rec.items.Add(recordColumns[i], recordValues[i]);
            }
            else
            {
                result = false;
            }
            
            return result;
        }


        public override bool update(ozRecord rec, string id, out string errorMessage)
        {

            StringBuilder command = new StringBuilder();
            command.Append("UPDATE " + fTableName + " SET");
            bool first = true;

            foreach (string key in rec.items.Keys)
            {
                // The match ignores case, so Users_ID, USERS_ID and users_id are all skipped; the
                // key comes from the id argument instead.
                if (string.Equals(key, fTableName + "_ID", StringComparison.OrdinalIgnoreCase))
                    continue;

                if (first)
                    first = false;
                else
                    command.Append(",");

                // Every column in rec is written, except the key column.
                command.Append(" " + quoteName(key) + "='" + quoteValue(rec[key]) + "'");
            }

            // The id is compared as a quoted string, as in getRecord and delete.
            command.Append(" WHERE " + fTableName + "_ID='" + quoteValue(id) + "'");

            return fDB.mExec(command.ToString(), out errorMessage);
        }

        public override bool delete(string id, out string errorMessage)
        {
            return fDB.mExec("DELETE FROM "+fTableName+" WHERE "+fTableName+"_ID='"+quoteValue(id)+"'", out errorMessage);
        }


        // Database Definition functions

        public override bool updateDBD(Dictionary<string, string> columnDefinitions, out string errorMessage)
        {
            // An existing table is left as it is: no columns are added or changed, and the call
            // returns true.
            if (!tableExists())
            {
                StringBuilder createCommand = new StringBuilder();
                createCommand.Append("CREATE TABLE " + fTableName + " (");

                // Every server type gets a generated key column.
                switch (sqlType)
                {
                    case ServerType.SQLServer:
                        createCommand.Append(fTableName + "_ID int IDENTITY (1,1)");
                        break;
                    case ServerType.MySQL:
                        createCommand.Append(fTableName + "_ID int not null auto_increment primary key");
                        break;
                    case ServerType.Oracle:
                        createCommand.Append(fTableName + "_ID NUMBER GENERATED BY DEFAULT AS IDENTITY PRIMARY KEY");
                        break;
                }

                // Each definition becomes "name type" on its own line, and names are not quoted
                // here. Example on MySQL with table Users and Name = varchar(50): CREATE TABLE
                // Users (Users_ID int not null auto_increment primary key,\r\nName varchar(50)).
                foreach (string key in columnDefinitions.Keys)
                {
                    createCommand.Append(",\r\n");
                    createCommand.Append(key + " ");
                    createCommand.Append(getDBColumnType(columnDefinitions[key]));
                }

                createCommand.Append(")");
                return fDB.mExec(createCommand.ToString(), out errorMessage);
            }
            errorMessage = "";
            return true;
        }

        private bool tableExists()
        {
            string errorMessage;
            ArrayList selectResult;
            // sysobjects exists only on SQL Server. Other servers are asked whether the table can
            // be read, and a failed query means the table is missing.
            if (sqlType != ServerType.SQLServer)
                return fDB.mExec("SELECT count(*) FROM " + fTableName, out selectResult, out errorMessage);
            // Type 'U' limits the match to user tables. One row is enough to count as existing,
            // and a failed query counts as missing.
            string query = "SELECT name FROM sysobjects WHERE name = '" + quoteValue(fTableName) + "' AND type = 'U'";
            if (!fDB.mExec(query, out selectResult, out errorMessage))
                return false;
            if (selectResult.Count > 0)
                return true;
            return false;
        }

        private string getDBColumnType(string entityColumnTypeName)
        {

            // Type names pass through unchanged, so columnDefinitions must already hold
            // server-specific types.
            return entityColumnTypeName;
        }

    }
}
