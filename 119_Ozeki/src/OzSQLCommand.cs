/*
 * Represents one SQL command together with its execution outcome: SQL text, timing, success flag,
 * affected row count, error text, and fetched rows stored as column names plus string rows. The
 * Fetch methods and ResultFirstLine reshape those rows into lists or name-to-value dictionaries.
 * Data members are stored under the contract name OzDatabaseOperationResult. The log source,
 * completion event and exception object live only in memory.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Data;
using System.Threading;

namespace Ozeki
{
    /// <summary>
    /// Stored data refers to this contract name, so changing Name stops commands saved under the
    /// current name from loading.
    /// </summary>
    [DataContract(Name = "OzDatabaseOperationResult", Namespace = "Ozeki")]
    [OzA_NiceTypeName("SQL")]
    public class OzSQLCommand : OzManagedItem
    {
        public OzLogSource LogSource;
        public ManualResetEvent ExecutionCompleted;

        /// <summary>
        /// Created and Tries are set only here; a deserialized command keeps its stored values for
        /// both.
        /// </summary>
        public OzSQLCommand()
        {
            initConstruct();
            init();
        }

        public OzSQLCommand(string sql): this()
        {
            this.SQL = sql;
        }

        private void initConstruct()
        {
            this.Created = OzDateTime.Now;
            Tries = 0;
        }

        /// <summary>
        /// ExecutionCompleted is not a data member, and deserialization does not run the
        /// constructor that would create it. This override recreates it instead.
        /// </summary>
        protected override void OnDeserialized()
        {
            base.OnDeserialized();
            this.init();
        }

        private void init()
        {
            this.ExecutionCompleted = new ManualResetEvent(false);
        }

        [DataMember()]
        [OzA_List("SQL")]
        public string SQL { get; set; }
        [DataMember()]
        [OzA_List("Created on")]
        public DateTime Created { get; set; }
        [DataMember]
        public DateTime? ExecutedDate { get; set; }
        /// <summary>
        /// The execution time is in milliseconds
        /// </summary>
        [DataMember()]
        [OzA_List("Execution time (ms)")]
        public int ExecutionTime { get; set; }
        [DataMember()]
        public string CommandType;

        // Fetch Results
        [DataMember]
        public string[] ColumnNames;
        [DataMember()]
        [OzA_List("Success")]
        public bool? IsSuccess { get; set; }
        [DataMember()]
        [OzA_List("Records affected")]
        public int? RecordsAffected { get; set; }
        [DataMember]
        public string[][] Results;

        /// <summary>
        /// Number of rows the fetch methods use. It is zero when Results is null or IsSuccess is
        /// false. A null IsSuccess does not count as failure, so a command with IsSuccess null and
        /// three rows gives 3.
        /// </summary>
        public int Count
        {
            get
            {
                if (this.Results == null)
                {
                    return 0;
                }

                if (this.IsSuccess == false)
                {
                    return 0;
                }

                return this.Results.Length;
            }
        }

        /// <summary>
        /// List of string[]
        /// </summary>
        public List<string[]> FetchAll()
        {
            // The list holds the same row arrays as Results, not copies, so editing a returned row
            // edits the command.
            int count = this.Count;
            List<string[]> result = new List<string[]>(count);

            if (count == 0)
            {
                return result;
            }

            for (int i = 0; i < count; i++)
            {
                result.Add(this.Results[i]);
            }
            return result;
        }

        /// <summary>
        /// Builds one dictionary per row, keyed by ColumnNames. ColumnNames must be set whenever
        /// Count is above zero. A duplicate column name makes Add throw, and a row shorter than
        /// ColumnNames throws IndexOutOfRangeException.
        /// </summary>
        public List<Dictionary<string, string>> FetchAssoc()
        {
            int count = this.Count;
            List<Dictionary<string, string>> result = new List<Dictionary<string, string>>(count);

            if (count == 0)
            {
                return result;
            }

            for (int i = 0; i < count; i++)
            {
                Dictionary<string, string> dict = new Dictionary<string, string>();
                for (int j = 0; j < this.ColumnNames.Length; j++)
                {
                    dict.Add(this.ColumnNames[j], this.Results[i][j]);
                }
                result.Add(dict);
            }
            return result;
        }

        /// <summary>
        /// Unlike FetchAssoc, this ignores Count and IsSuccess and indexes Results directly. So x
        /// must be a valid row index, and Results and ColumnNames must both be non-null.
        /// </summary>
        public Dictionary<string, string> FetchAssocAt(int x)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            for (int j = 0; j < this.ColumnNames.Length; j++)
            {
                dict.Add(this.ColumnNames[j], this.Results[x][j]);
            }
            return dict;
        }

        /// <summary>
        /// Returns the first row keyed by column name, or null when there are no rows or no column
        /// names. Any exception, such as a null Results or a duplicate column name, also yields
        /// null. IsSuccess is not consulted.
        /// </summary>
        public Dictionary<string, object> ResultFirstLine
        {
            get
            {
                try
                {
                    if (this.Results.Length == 0 || this.ColumnNames == null)
                    {
                        return null;
                    }

                    Dictionary<string, object> result = new Dictionary<string, object>();
                    for (int i = 0; i < this.ColumnNames.Length; i++)
                    {
                        string columnName = this.ColumnNames[i];
                        result.Add(columnName, this.Results[0][i]);
                    }
                    return result;
                }
                catch
                {
                    return null;
                }
            }
        }

        public Exception ExceptionObject;

        public override string ToString()
        {
            return this.SQL;
        }

        [DataMember]
        public bool Later;

        [DataMember]
        [OzA_List("Execution number")]
        public int Tries { get; set; }

        [DataMember]
        [OzA_List("Error")]
        public string ErrorMessage { get; set; }
    }

}
