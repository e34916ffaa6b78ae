/*
 * Stores managed items of type T in one SQL table. The constructor derives the table name and
 * columns from T's entity description. Once the connection is connected, either at once or through
 * OnConnected, it either creates the table and seeds default entries, or reconciles an existing
 * table's columns with the code. Reads go through an OzSQLQuery built by Select. Writes build
 * INSERT, UPDATE and DELETE text and either wait for the result or queue it with Later. The
 * statements use MySQL syntax such as SHOW TABLES, DESCRIBE and MODIFY COLUMN.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;

namespace Ozeki
{
    /// <summary>
    /// The persistence object which will be used in the ItemManager class.
    /// Introduce life-cycle control module.
    /// </summary>
    /// <typeparam name="T">The type of the items (managed items must have an ID property)</typeparam>
    public class OzPersistenceSQL<T> : OzPersistence<T> where T : OzManagedItem, new()
    {
        // =================================================================
        // Initialzation of the persistence
        // =================================================================

        /// <summary>
        /// Initialization of the persistence. The create table command will executed and the default items will be added
        /// </summary>
        /// <param name="manager">The handled manager</param>
        /// <param name="databaseConnection">SQL connection</param>
        public OzPersistenceSQL(OzItemManager<T> manager, OzC_Database databaseConnection, string tableName = null) :
            base(manager)
        {
            manager.ReportLevel = OzReportLevel.Success;
            // TableName and TableInfo are set before any table work, because every statement below
            // reads them.
            LoadTableInfoFromEntityDesc(tableName);
            DB = databaseConnection;

            // With no connection, TableReady stays false and ExecuteAndWait returns null for every
            // statement.
            if (DB == null) return;

            // When the connection is not up yet, initialization waits for the first OnConnected
            // event. The handler unsubscribes itself, so initialization runs once.
            if (DB.ConnectionState != OzConnectionState.Connected)
                DB.OnConnected += _connection_OnConnected;
            else
                InitTable();
        }

        /// <summary>
        /// Initialization of the persistence after connected to database
        /// </summary>
        private void InitTable()
        {
            // An existing table is migrated rather than recreated, so its rows are kept, and
            // TableReady becomes true even if UpdateTableSchema returns false. Defaults are seeded
            // only into a newly created table. MakePersistent runs before TableReady is set,
            // because InnerMakePersistent returns early once TableReady is true. If creation
            // fails, TableReady stays false.
            if (TableExist())
            {
                UpdateTableSchema();
                TableReady = true;
            }
            else if (CreateTable())
            {
                MakePersistent();
                TableReady = true;
            }
        }

        /// <summary>
        /// Query is used for checking if the database table exist
        /// </summary>
        /// <returns>True means the table exist</returns>
        public bool TableExist()
        {
            // Any returned row counts as the table existing.
            string query = "SHOW TABLES LIKE '" + TableName + "'";
            OzSQLCommand result = ExecuteAndWait(query);

            return (result.Results.Length != 0);
        }

        /// <summary>
        /// Query is used for creating the database table
        /// </summary>
        /// <returns>True means the table created successfully</returns>
        public bool CreateTable()
        {
            try
            {
                string query = OzPersistenceSQL_Base.CreateTableQuery(TableName, TableInfo, true, GetPreferedCharset());
                // A null command or a null IsSuccess throws on the cast and ends in the catch, so
                // every failure reads as false.
                return (bool)ExecuteAndWait(query).IsSuccess;
            }
            catch
            {
                return false;
            }
        }

        public override void TryRemove(T item)
        {
            // The returned command is discarded, so a failed delete is not reported.
            Delete(item.ID);
        }

        /// <summary>
        /// Delete the item with the given primary key
        /// </summary>
        public virtual OzSQLCommand Delete(string primaryKey)
        {
            string delete = "DELETE FROM " + TableName + " WHERE ID = '" + EscapeSQLValue(primaryKey) + "'";
            return ExecuteAndWait(delete);
        }

        /// <summary>
        /// Queue the deletion of the item with the given primary key
        /// </summary>
        public void DeleteAsync(string primaryKey)
        {
            // Later queues the statement instead of waiting for it, so the caller gets no result
            // and cannot see a failure.
            OzSQLCommand q = new OzSQLCommand("DELETE FROM " + TableName + " WHERE ID = '" + EscapeSQLValue(primaryKey) + "'");
            q.Later = true;
            DB.Execute(q);
        }

        /// <summary>
        /// Backslashes are doubled first and quotes second, so the added quotes are not escaped
        /// again. Example: a'b\c becomes a''b\\c. A null value stays null, and concatenating it
        /// yields ID = ''.
        /// </summary>
        private static string EscapeSQLValue(string value)
        {
            if (value == null) return null;
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }

        public override bool TryUpdate(string key, T item, out string errorMessage)
        {
            errorMessage = "";
            // Success means exactly one row was affected, so an update whose ID matches no row
            // returns false. errorMessage is always empty.
            var t = UpdateItem(item).RecordsAffected;
            return t == 1;
        }

        #region UpdateItem
        public void UpdateItemAsync(OzManagedItem item)
        {
            if (item == null) return;
            OzSQLCommand q = new OzSQLCommand(this.createUpdateQuery(item));
            q.Later = true;
            DB.Execute(q);
        }

        public OzSQLCommand UpdateItem(OzManagedItem item)
        {
            if (item == null) return null;
            var sql = this.createUpdateQuery(item);
            return ExecuteAndWait(sql);
        }

        /// <summary>
        /// Every column in TableInfo is written, including ID, and a null value becomes DEFAULT.
        /// Example: with columns ID and Name, where Name is null, the text is UPDATE tbl SET
        /// ID=&lt;formatted id&gt;, Name=DEFAULT WHERE ID='&lt;escaped id&gt;'.
        /// </summary>
        private string createUpdateQuery(OzManagedItem item)
        {
            if (item == null) return null;
            StringBuilder sb = new StringBuilder();
            sb.Append("UPDATE ").Append(TableName).Append(" SET ");

            object value = null;
            foreach (OzSQLColumnInfo i in TableInfo.Columns)
            {
                sb.Append(i.SQL_Attr.Name).Append("=");
                value = getUpdateValue(item, i);
                if (value == null)
                    sb.Append("DEFAULT, ");
                else
                {
                    string v = OzPersistenceSQL_Base.GetValueToInsert(i.SQL_Attr, value);
                    sb.Append(v).Append(", ");
                }

            }
            // Removes the trailing ", " left by the last column.
            sb.Length -= 2;

            sb.Append(" WHERE ID='").Append(EscapeSQLValue(item.ID)).Append("'");
            return sb.ToString();
        }

        private object getUpdateValue(OzManagedItem item, OzSQLColumnInfo i)
        {
            // The owner type is compared exactly, so a column declared on a base class of the
            // item's type takes the power branch below.
            if (i.ownerType == item.GetType())
            {
                return i.PropertyInfo.GetValue(item, null);
            }
            else
            {
                // Columns not owned by the item's own type can only come from a power on a host
                // item. For a non-host item they become DEFAULT.
                if (!typeof(IOzPowerHost).IsAssignableFrom(item.GetType()))
                    return null;
                IOzPowerHost host = item as IOzPowerHost;
                // Reading a value can create and start the host's powers as a side effect of an
                // update.
                if (!host.PowerHost.PowersCreated)
                    host.InitAndStartPowers();
                OzPower power = host.PowerHost.GetPower(i.ownerType);

                if (power == null)
                {
                    return null;
                }
                else
                {
                    return i.PropertyInfo.GetValue(power);
                }
            }
        }
        #endregion


        /// <summary>
        /// The layout comes from typeof(T), not from an item's runtime type. A non-empty tableName
        /// overrides the table name that the description gives.
        /// </summary>
        public void LoadTableInfoFromEntityDesc(string tableName)
        {
            TableInfo = OzSQLEntityDescription.Create(typeof(T));
            if (string.IsNullOrEmpty(tableName))
                TableName = TableInfo.TableName;
            else
                TableName = tableName;
        }

        protected string GetPreferedCharset()
        {
            // This is passed to CreateTableQuery and becomes the charset clause of CREATE TABLE.
            return "CHARACTER SET=utf8;";
        }

        //#########################################################
        // SQL executation methods
        //#########################################################
        public OzSQLCommand ExecuteAndWait(string SQL)
        {
            // Returns null when there is no connection. Otherwise it blocks until the database
            // returns the command.
            if (DB == null)
                return null;
            return DB.ExecuteAndWait(SQL);
        }

        protected IOzSQLTableDescription ParseTableDescription(string[] tableParam)
        {
            return OzSQLTableDescription.Parse(tableParam);
        }

        #region UpdateTableSchema
        /// <summary>
        /// Reads the live columns with DESCRIBE, drops and adds columns by name in one ALTER TABLE,
        /// and then issues MODIFY COLUMN for each code column whose definition differs. The return
        /// value reflects only the combined ALTER. MODIFY failures are logged, and any exception is
        /// logged and gives false.
        /// </summary>
        public bool UpdateTableSchema()
        {
            try
            {
                Type t = TableInfo.Type;
                OzSQLTableInfo tableInfoInDatabase;
                // If DESCRIBE fails, nothing is altered.
                if (!readTableInfoInDatabase(out tableInfoInDatabase)) return false;

                string alterDefs = alterColumnDefinitions(tableInfoInDatabase);

                bool ret = true;
                if (!string.IsNullOrEmpty(alterDefs))
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append("ALTER TABLE ").Append(TableName).Append(" ").Append(alterDefs);
                    ret = (bool)ExecuteAndWait(sb.ToString()).IsSuccess;
                }

                // This runs even if the combined ALTER failed. It compares against the description
                // read before that ALTER, so columns just added are not found there and are also
                // sent a MODIFY COLUMN.
                modifyColumnsIfNecessary(tableInfoInDatabase);

                return ret;
            }
            catch (Exception e)
            {
                OzLogger.Log(Manager.LogSource, LogLevel.Error, e.Message);
                return false;
            }
        }

        private bool readTableInfoInDatabase(out OzSQLTableInfo tableInfo)
        {
            OzSQLCommand result = DescribeTable(TableName);
            if (result.IsSuccess == false)
            {
                tableInfo = null;
                return false;
            }

            tableInfo = new OzSQLTableInfo();
            // Each DESCRIBE row is parsed into Field, Type, Null, Key and Extra. The column
            // default is not copied.
            foreach (string[] i in result.Results)
            {
                IOzSQLTableDescription table_desc = ParseTableDescription(i);

                OzA_SQLColumn sqlColumn = null;
                // Only the key kind "PRI" is mapped to a primary column. Any other key kind (such
                // as "", MUL or UNI) is read as a plain column.
                switch (table_desc.Key)
                {
                    case "":
                    default:
                        sqlColumn = new OzA_SQLColumn();
                        break;
                    case "PRI":
                        // An auto_increment primary key gets the same Int type, NOT NULL and
                        // constraints that the code side declares, so the definition strings can
                        // compare equal.
                        if (table_desc.Extra == "auto_increment")
                        {
                            sqlColumn = new OzA_SQLPrimaryColumn("id")
                            {
                                DataType = OzDataType.Int, NotNull = true, Constraints = "AUTO_INCREMENT PRIMARY KEY"
                            };
                        }
                        else
                        {
                            sqlColumn = new OzA_SQLPrimaryColumn("id");
                        }

                        break;
                }


                // This overwrites the "id" name that was passed to the primary column constructor.
                sqlColumn.Name = table_desc.Field;
                // Upper-casing makes a reported "int(11)" read "INT(11)", which matches the
                // upper-cased strings compared in isMatchingDefinition.
                sqlColumn.DataTypeString = table_desc.Type.ToUpper();
                // Only "YES" means nullable. Any other value is read as NOT NULL.
                sqlColumn.NotNull = (table_desc.Null == "YES" ? false : true);

                tableInfo.Columns.Add(new OzSQLColumnInfo
                {
                    SQL_Attr = sqlColumn
                });
            }

            return true;
        }

        /// <summary>
        /// Query to get the definition of the table structure.
        /// </summary>
        /// <returns>SQLResult object.</returns>
        public OzSQLCommand DescribeTable(string tableName)
        {
            string query = "DESCRIBE " + tableName;
            return ExecuteAndWait(query);
        }

        private string alterColumnDefinitions(OzSQLTableInfo tableInfoInDatabase)
        {
            List<string> res = new List<string>();
            // Drops come before adds in one comma-joined list, for example "DROP COLUMN old,ADD
            // COLUMN ...". Columns are matched by name only, so a renamed column is dropped and
            // added afresh, and its data is lost.
            string pi = findColumnsToDrop(TableInfo, tableInfoInDatabase);
            if (!string.IsNullOrEmpty(pi)) res.Add(pi);
            string ni = findColumnsToCreate(TableInfo, tableInfoInDatabase);
            if (!string.IsNullOrEmpty(ni)) res.Add(ni);
            return string.Join(",", res);
        }

        private bool ContainsColumn(OzSQLTableInfo tableInfo, OzSQLColumnInfo columnInfo)
        {
            // Names are compared with case-sensitive ordinal equality.
            return (tableInfo.Columns.FirstOrDefault(x => x.SQL_Attr.Name == columnInfo.SQL_Attr.Name) != null);
        }

        private bool ColumnEquals(OzSQLTableInfo tableInfo, OzSQLColumnInfo columnInfo)
        {
            if (tableInfo.Columns.FirstOrDefault(x => isMatchingDefinition(x, columnInfo)) != null)
                return true;
            return false;
        }

        /// <summary>
        /// ColumnEquals passes the database column as incode. The check is symmetric, so the
        /// swapped names do not change the result.
        /// </summary>
        private bool isMatchingDefinition(OzSQLColumnInfo incode, OzSQLColumnInfo indb)
        {
            string cbd = indb.SQL_Attr.ToString().ToUpperInvariant();
            string cic = incode.SQL_Attr.ToString().ToUpperInvariant();
            if (cic == cbd) return true;
            if (simplyfyColumnDef(cic) == simplyfyColumnDef(cbd)) return true;
            return false;
        }

        /// <summary>
        /// Example: a definition containing INT(11) and PRIMARY KEY compares equal to one with INT
        /// and no PRIMARY KEY. Trim removes the space left behind.
        /// </summary>
        private string simplyfyColumnDef(string cdef)
        {
            return cdef.Replace("INT(11)", "INT").Replace("PRIMARY KEY", "").Trim();
        }

        private string findColumnsToDrop(OzSQLTableInfo tableInfo, OzSQLTableInfo tableInfoInDatabase)
        {
            List<string> defs = new List<string>();
            foreach (OzSQLColumnInfo i in tableInfoInDatabase.Columns)
            {
                if (!ContainsColumn(tableInfo, i))
                {
                    defs.Add("DROP COLUMN " + i.SQL_Attr.Name);
                }
            }

            return string.Join(", ", defs);
        }

        private string findColumnsToCreate(OzSQLTableInfo tableInfo, OzSQLTableInfo tableInfoInDatabase)
        {
            List<string> defs = new List<string>();
            foreach (OzSQLColumnInfo i in tableInfo.Columns)
            {
                if (!ContainsColumn(tableInfoInDatabase, i))
                {
                    defs.Add("ADD COLUMN " + i.SQL_Attr.ToString());
                }
            }

            return string.Join(", ", defs);
        }

        /// <summary>
        /// Each column is handled separately, so an exception on one column is logged and the loop
        /// goes on. AlterTable's result is not checked.
        /// </summary>
        private void modifyColumnsIfNecessary(OzSQLTableInfo tableInfoInDatabase)
        {
            foreach (OzSQLColumnInfo i in TableInfo.Columns)
            {
                try
                {
                    if (ColumnEquals(tableInfoInDatabase, i)) continue;
                    AlterTable(i.SQL_Attr);
                }
                catch (Exception e)
                {
                    OzLogger.Log(Manager.LogSource, LogLevel.Error, e.Message);
                }
            }
        }

        /// <summary>
        /// Modify table
        /// </summary>
        /// <param name="attribute"></param>
        /// <returns></returns>
        public OzSQLCommand AlterTable(OzA_SQLColumn attribute)
        {
            // Example: ALTER TABLE tbl MODIFY COLUMN Name VARCHAR(255) NOT NULL DEFAULT 'x'.
            // Default is appended verbatim, so it must already be a valid SQL literal.
            StringBuilder query = new StringBuilder();
            query.Append("ALTER TABLE ").Append(TableName).Append(" MODIFY COLUMN ").Append(attribute.Name).Append(" ")
                .Append(attribute.DataTypeString);
            if (attribute.NotNull) query.Append(" NOT NULL");
            if (!string.IsNullOrEmpty(attribute.Constraints)) query.Append(" ").Append(attribute.Constraints);
            if (!string.IsNullOrEmpty(attribute.Default)) query.Append(" DEFAULT ").Append(attribute.Default);

            return ExecuteAndWait(query.ToString());
        }
        #endregion




        //=====================GET DATA=======================

        public override OzQuery<T> Select()
        {
            // Each call builds a new query bound to the manager, so conditions added by one caller
            // do not carry into the next.
            OzSQLQuery<T> query = new OzSQLQuery<T>(TableName, TableInfo, DB);
            query.ItemManager = Manager;
            query.Select();
            return query;
        }

        public override bool TryGetValue(string key, out T item)
        {
            OzQuery<T> query = this.Select();
            // Only the first matching row is fetched. If none match, item is default(T), which is
            // null for this class type.
            var r = query.Where(a => a.ID == key).Limit(1).Query();
            if (r.Count > 0)
            {
                item = r[0];
                return true;
            }
            else
            {
                item = default(T);
                return false;
            }
        }



        /// <summary>
        /// Checks if the item in the table.
        /// </summary>
        /// <param name="id">The ID attribute of the searching item</param>
        /// <returns>
        /// Return false if there are no item with the given ID or the table, else return true.
        /// </returns>
        public override bool ContainsKey(string id)
        {
            // Counts every matching row rather than stopping at the first one.
            return (this.Select().Where(x => x.ID == id).Query().Count() > 0);
        }

        //#########################################################
        #region Insert
        public void AddAsync(OzManagedItem item)
        {
            // IsItemManager is static, so one setting covers every item of this T. When it is
            // true, the item must be an OzItemManager, and its child items go into this same
            // table.
            this.InsertAsync(item);
            if (IsItemManager)
            {
                foreach (OzManagedItem i in (item as OzItemManager).GetItems())
                {
                    this.InsertAsync(i);
                }
            }
        }

        private void InsertAsync(OzManagedItem managedItem)
        {
            if (managedItem == null) return;
            // Queued with Later. Unlike Insert, no database-generated ID is read back.
            OzSQLCommand q = new OzSQLCommand(OzPersistenceSQL_Base.GenerateInsertQuery(TableName, TableInfo, managedItem, true));
            q.Later = true;
            DB.Execute(q);
        }

        public OzSQLCommand Insert(OzManagedItem managedItem)
        {
            if (managedItem == null) return null;
            string query = OzPersistenceSQL_Base.GenerateInsertQuery(TableName, TableInfo, managedItem, true);
            var c = this.ExecuteAndWait(query);
            // The generated ID is read only when the OzA_SQLTable attribute of the type asks for
            // it, and only after the insert has returned.
            if (managedItem.M.EntityDescription.Attribute<OzA_SQLTable>().ReadIDFromDatabase)
            {
                this.readDBGeneratedID(managedItem);
            }
            return c;
        }
        private void readDBGeneratedID(OzManagedItem managedItem)
        {
            // Uses the first property marked as a primary column. Its attribute supplies the
            // query, and the first cell of the result becomes the item's ID. With no such
            // property, the ID is left unchanged.
            var properties = managedItem.M.EntityDescription.Properties.Where(x => x.HasAttribute<OzA_SQLPrimaryColumn>());
            if (properties.Count() == 0) return;

            var idcolumn = properties.First();
            var idReader = idcolumn.GetAttribute<OzA_SQLPrimaryColumn>();
            string query = idReader.ReadIDFromDB();
            var r = this.ExecuteAndWait(query);
            if (r.IsSuccess == false) return;
            string resultID = r.Results[0][0];

            managedItem.ID = resultID;


        }
        #endregion


       
        /// <summary>
        /// errorMessage is always empty, so failures are visible only as false.
        /// </summary>
        public override bool TryAdd(string id, T item, out string errorMessage)
        {
            errorMessage = "";
            return this.Add(item); 
        }


        /// <summary>
        /// Add element.
        /// </summary>
        /// <param name="item">The added element</param>
        protected bool Add(T item)
        {
            // The child inserts' results are ignored, so the return value reflects only the parent
            // row.
            var r = this.Insert(item);
            if (IsItemManager)
            {
                foreach (OzManagedItem i in (item as OzItemManager).GetItems())
                {
                    this.Insert(i);
                }
            }

            // r is null when there is no connection. A null IsSuccess makes .Value throw.
            if (r == null) return false;
            return r.IsSuccess.Value;
        }

        #region Import
        private void _connection_OnConnected(object sender, OzConnEventArgs e)
        {
            // The handler unsubscribes before initializing, so a later reconnect does not run
            // InitTable again.
            DB.OnConnected -= _connection_OnConnected;
            InitTable();
        }

        /// <summary>
        /// Only detaches the handler. The connection itself is not closed here.
        /// </summary>
        public override void Dispose()
        {
            if (DB != null)
            {
                DB.OnConnected -= _connection_OnConnected;
            }
        }


        protected override void DoMakePersistent()
        {
            this.InnerMakePersistent();
        }

        protected void InnerMakePersistent()
        {
            // The guard stops defaults from being seeded twice. A null list from the manager seeds
            // nothing and leaves TableReady false.
            if (TableReady) return;
            List<T> items = Manager.CreateDefaultEntries();
            if (items == null) return;
            foreach (T i in items)
            {
                this.AddAsync(i);
            }

            // This is set once the inserts are queued, not once they have run, so the rows may not
            // exist yet.
            TableReady = true;
        }
        #endregion

        /// <summary>
        /// True after an existing table was migrated or a new one created and seeded. It stays
        /// false while there is no connection or after creation fails.
        /// </summary>
        public bool TableReady = false;
        public OzC_Database DB;

        /// <summary>
        /// Static fields in a generic class exist once per closed type, so this is shared by all
        /// OzPersistenceSQL&lt;T&gt; with the same T.
        /// </summary>
        public static bool IsItemManager = false;
        public bool NotSynchronized = false;
        public string TableName;
        public OzSQLTableInfo TableInfo;
    }
}
