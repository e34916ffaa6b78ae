/*
 * Keeps items of type T in an in-memory dictionary keyed by ID and mirrors each one as a
 * hex-encoded serialized blob in an SQL table with id, data and created columns. Adds, updates and
 * removes change the dictionary first, then write or delete the matching row through jobs on the
 * background disk thread, with a shared lock keeping those writes one at a time. Loading reads
 * every row back, deserializes it and fills the dictionary, and falls back to the manager's
 * default entries when nothing loads. Table and dictionary setup waits for the database
 * connection: it runs either in the constructor or in the OnConnected handler. Queries run over a
 * snapshot of the in-memory items, not over the table.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Runtime.Serialization;
using System.Text;

namespace Ozeki
{
  public class OzPersistenceSQLSerialized<T>: OzPersistence<T> where T : OzManagedItem, new()
  {
    /// <summary>
    /// Set true by InitTable once the table is found or was created; stays false if CreateTable
    /// fails.
    /// </summary>
    public bool TableReady;

    public OzC_Database DB;

    public string TableName;

    /// <summary>
    /// Built from T's entity description by LoadTableInfoFromEntityDesc; its table name is used
    /// when the constructor gets none.
    /// </summary>
    public OzSQLTableInfo TableInfo;

    #region IList members

    public override int IndexOf(T item)
    {
      // Indexes into a fresh snapshot of the dictionary values, so positions follow dictionary
      // enumeration order and can shift after adds or removes.
      return Items().IndexOf(item);
    }

    #endregion

    /// <summary>
    /// Guards every row write and delete, so saves and deletes for this table run one at a time;
    /// created in Init.
    /// </summary>
    private object _fileAccessLock;
    
    /// <summary>
    /// Keyed by item ID; every access locks on the dictionary itself. It is null until Init runs,
    /// which happens only once the database is connected.
    /// </summary>
    private Dictionary<string, T> _itemsByID;
    
    #region IDictionary members

    /// <summary>
    /// Returns the number of elements in the Dictionary.
    /// </summary>
    public override int Length
    {
      get
      {
        lock(_itemsByID)
          return _itemsByID.Count;
      }
    }

    public override bool ContainsKey(string id)
    {
      if(id==null)
        return false;
      
      lock(_itemsByID)
        return _itemsByID.ContainsKey(id);
    }

    public override bool TryGetValue(string key, out T item)
    {
      // Null or empty keys are never stored here, so they are passed to the base implementation
      // instead.
      if (!string.IsNullOrEmpty(key))
      {
        lock (_itemsByID)
          return _itemsByID.TryGetValue(key, out item);
      }
      else
      {
        return base.TryGetValue(key, out item);
      }
    }

    #endregion

    #region Table utilities
    /// <summary>
    /// Executes a sql query on the connection given in the constructor.
    /// </summary>
    public OzSQLCommand ExecuteAndWait(string SQL)
    {
      // Returns null when no database connection was supplied.
      if (DB == null)
        return null;

      return DB.ExecuteAndWait(SQL);
    }

    public void LoadTableInfoFromEntityDesc(string tableName)
    {
      TableInfo = OzSQLEntityDescription.Create(typeof(T));
      // Example: with tableName null the entity description's TableName is used; with "users"
      // passed, "users" wins, but TableInfo still describes T.
      if (string.IsNullOrEmpty(tableName))
      {
        TableName = TableInfo.TableName;
        return;
      }
      TableName = tableName;
    }

    #endregion

    
    public override bool TryAdd(string id, T item, out string errorMessage)
    {
      // The item enters the dictionary before the row is written and stays there even when Insert
      // reports failure.
      AddToMemory(id, item);
      return Insert(item, out errorMessage);
    }

    protected virtual void AddToMemory(string id, T item)
    {
      lock (_itemsByID)
      {
        // Adding an existing ID replaces the stored item, so the last add wins instead of
        // throwing.
        if (_itemsByID.ContainsKey(id))
        {
          _itemsByID[id] = item;
          return;
        }

        _itemsByID.Add(id, item);
      }
    }

    public override void TryRemove(T item)
    {
      var ID = item.ID;
      // in case the item had an other id than the one taken from the
      // _itemsByID key dictionary
      if (!ContainsKey(ID))
        ID = FindKeyByReference(item);
      // A null key from FindKeyByReference makes TryRemoveByID return without doing anything.
      TryRemoveByID(ID);
    }

    public void TryRemoveByID(string key)
    {
      if (string.IsNullOrEmpty(key))
        return;

      // Memory is cleared before the row delete; a non-persistent store (empty TableName) only
      // drops the memory entry.
      RemoveFromMemory(key);
      RemoveFromDB(key);
    }

    protected virtual void RemoveFromDB(string id)
    {
      if (!IsPersistent())
        return;

      deleteData(id);
    }

    protected virtual string FindKeyByReference(T item)
    {
      lock (_itemsByID)
      {
        foreach (var kvp in _itemsByID)
        {
          // Matches by reference, not by Equals, so only the very instance that was stored is
          // found.
          if (kvp.Value == item)
            return kvp.Key;
        }
      }

      return null;
    }

    protected virtual bool RemoveFromMemory(string key)
    {
      lock (_itemsByID)
      {
        if (!_itemsByID.ContainsKey(key))
          return false;

        _itemsByID.Remove(key);
      }
      return true;
    }

    #region Disk I/O

    private static string EscapeSQLValue(string value)
    {
      if (value == null)
        return null;

      // Doubles backslashes and single quotes so the value can sit between single quotes in a
      // statement; for example O'Brien becomes O''Brien.
      return value.Replace("\\", "\\\\").Replace("'", "''");
    }

    private void deleteData(string id)
    {
      // The delete is handed to BackgroundThreadDisk through RunJobSync, the same path SaveSynced
      // uses for writes.
      OzFeatureBackground.Instance.BackgroundThreadDisk.RunJobSync("OzPersistenceFile/SaveSynced", () => deleteDataNow(id));
    }

    private void deleteDataNow(string id)
    {
      // Shares _fileAccessLock with saveToDB, so a delete never interleaves with a write.
      lock (_fileAccessLock)
      {

        if (string.IsNullOrEmpty(id))
          return;
        
        string SQL = "DELETE FROM " + TableName + " WHERE ID='" + EscapeSQLValue(id) + "'";
        DB.Execute(SQL);
      }
    }

    protected virtual void Load()
    {
      if (!IsPersistent())
      {
        OzLogger.Log(Manager.LogSource, LogLevel.Error, "Cannot load items. Call MakePersistent first.");
        return;
      }

      // The row count decides the path: an empty table gets the manager's default entries, and a
      // non-empty one is read back and falls back to defaults only when no item could be loaded.
      var RowCount = DB.GetRecordCount(TableName);

      try
      {
        if (RowCount == 0)
        {
          CreateDefaultEntries();
        }
        else
        {
          if (!LoadData())
          {
            CreateDefaultEntries();
          }
        }
        // Runs after either path, but an exception anywhere during loading skips it and is only
        // logged.
        CallOnLoadCompleted();
      }
      catch (Exception e)
      {
        OzLogger.Log(Manager.LogSource, LogLevel.Error, "Cannot load items." + e.Message);
      }
    }

    protected void CreateDefaultEntries()
    {
      if (Manager == null)
        return;

      // Each default item gets this store's manager and goes through TryAdd, so it is written to
      // the table too; null items are skipped, and only items whose insert reports success are
      // passed to CallOnItemsLoaded.
      var items = Manager.CreateDefaultEntries();
      if (items == null || items.Count == 0)
        return;

      var res = new List<T>(items.Count);
      foreach (var item in items)
      {
        if (item == null)
          continue;
        item.M.SetItemManager(Manager);
        string errorMessage;
        if (TryAdd(item.ID, item, out errorMessage))
        {
          res.Add(item);
        }
      }
      Manager.CallOnItemsLoaded(res);
    }

    protected virtual bool LoadData()
    {
      var SQL = "SELECT id,data,created FROM " + TableName;
      var result = DB.ExecuteAndWait(SQL);
      var max = result.Count;
      for (var i = 0; i < max; i++)
      {
        var row = result.FetchAssocAt(i);
        // The data column holds the serialized bytes as a hex string, the same encoding saveToDB
        // writes.
        var bytes = CyneTraStrings.FromHexStringToBytes(row["data"]);

        try
        {
          string typeString;
          var obj = OzSerialize.Deserialize_Env_FromBytes(bytes, false, null, out typeString);
          if (obj == null)
            continue;

          // A deserialized object that is not a T leaves managedObj null, so the next line throws
          // and the catch below skips the row like any damaged one.
          var managedObj = obj as T;
          managedObj.M.SetItemManager(Manager);
          AddToMemory(managedObj.ID, managedObj);
        }
        catch
        {
          // one item is damaged. just skipped it.
        }
      }

      // Returns false when no row produced an item, which makes Load create the default entries;
      // otherwise the manager is told about every item in the dictionary.
      if (_itemsByID.Count > 0)
      {
        Manager.CallOnItemsLoaded(_itemsByID.Values);
        return true;
      }

      return false;
    }

    public virtual bool IsPersistent()
    {
      return !string.IsNullOrEmpty(TableName);
    }

    protected bool IsPersistent(T item)
    {
      if (!IsPersistent())
        return false;

      // Only attributes declared on the runtime type itself count, because inherit is false; items
      // without DataContract are treated as non-persistent and are not saved.
      var at = item.GetType().GetCustomAttributes(typeof(DataContractAttribute), false) as DataContractAttribute[];
      if (at == null || at.Length == 0)
        return false;

      return true;
    }

    protected override void DoMakePersistent()
    {
      Load();
    }
    #endregion

    #region Item Operations

    private string getPath(object item)
    {
      var man = item as T;
      if (man == null)
        return "";

      if (!IsPersistent(man))
        return "";

      return GetPath(man);
    }

    protected virtual bool Update(object item, out string errorMessage)
    {
      return SaveSynced(item, out errorMessage);
    }

    protected virtual bool Insert(object item, out string errorMessage)
    {
      return this.SaveSynced(item, out errorMessage);
    }

    protected bool SaveSynced(object item, out string errorMessage)
    {
      // The checks and the serialization run here, so their failure reaches the caller; only
      // the database write is queued.
      bool ret;
      // When canSave stops, ret is the result to report: a non-persistent item returns true with
      // nothing written, while a wrong type, an empty table name or a missing database returns
      // false.
      if (!canSave(item, out errorMessage, out ret))
        return ret;

      byte[] bytes;
      if (!serialize(item, out bytes, out errorMessage))
        return false;

      // The bytes are captured now, but the ID is read from the item when the job runs.
      OzFeatureBackground.Instance.BackgroundThreadDisk.RunJobSync("OzPersistenceSQLSerialized/SaveSynced", () => saveToDB(((T)item).ID, bytes));
      return true;
    }

    private bool serialize(object item, out byte[] bytes, out string errorMessage)
    {
      try
      {
        bytes = OzSerialize.Serialize_Env_ToBytes(item);
      }
      catch (Exception ex)
      {
        OzLogger.Log(new[] { this.LogSource, OzFramework.LogSource }, LogLevel.Error, "While serializing object '" + item.ToString() + "'. Could not save item." + ex.Message);
        errorMessage = "Serialization exception: " + ex.Message;
        bytes = null;
        return false;
      }

      errorMessage = "";
      return true;
    }

    private bool canSave(object item, out string errorMessage, out bool ret)
    {
      var man = item as T;
      if (man == null)
      {
        errorMessage = "This is not a managed item.";
        ret = false;
        return false;
      }

      if (!IsPersistent(man))
      {
        errorMessage = "This is not a persistent item.";
        ret = true;
        return false;
      }

      if (string.IsNullOrEmpty(TableName))
      {
        errorMessage = "The table name is empty.";
        OzLogger.Log(this.LogSource, LogLevel.Error, "While serializing object '" + item.ToString() + "'. Could not save item. The table name is empty.'");
        ret = false;
        return false;
      }

      if (DB == null)
      {
        errorMessage = "The DB is not set.";
        OzLogger.Log(this.LogSource, LogLevel.Error, "While serializing object '" + item.ToString() + "'. Could not save item. " + errorMessage);
        ret = false;
        return false;
      }

      errorMessage = "";
      ret = true;
      return true;
    }

    private void saveToDB(string id, byte[] bytes)
    {
      lock (_fileAccessLock)
      {
        try
        {

          var data = CyneTraStrings.ToHexString(bytes);

          var SB = new StringBuilder();
          SB.Append("INSERT INTO " + TableName + " (id,data,created) VALUES ('");
          SB.Append(EscapeSQLValue(id));
          SB.Append("','");
          SB.Append(data);
          SB.Append("','");
          SB.Append(OzDateTime.NowMySQLString);
          // Upsert: a new ID inserts a row stamped with the current time, while an existing ID
          // only replaces data, so created keeps the time of the first save. This relies on id
          // being the primary key set by CreateTable.
          SB.Append("') ON DUPLICATE KEY UPDATE data=VALUES(data);");

          var SQL = SB.ToString();

          var result = DB.ExecuteAndWait(SQL);
        }
        catch (Exception ex)
        {
          // Failures here are only logged and do not reach the caller of SaveSynced.
          OzLogger.Log(this.LogSource, LogLevel.Error, "While saving data '" + id + "'. " + ex.Message);
        }
      }
    }
    #endregion

    private string GetPath(T managed)
    {
      return OzPersistence.GetPath(managed, Config);
    }
    
    protected virtual List<T> Items()
    {
      // Checked before locking because the lock object is the dictionary itself, which is null
      // until Init runs.
      if (_itemsByID == null)
        return new List<T>();
      
      lock (_itemsByID)
      {
        if (_itemsByID == null)
          return new List<T>();

        // ToList copies the values, so callers get a snapshot that later adds or removes don't
        // change.
        return _itemsByID.Values.ToList();
      }
    }

    public override OzQuery<T> Select()
    {
      // The query runs over the in-memory snapshot, not over the SQL table.
      var query = new OzMemoryQuery<T>(Items());
      query.Select();
      return query;
    }

    public override bool TryUpdate(string key, T item, out string errorMessage)
    {
      // Fails without writing when the key is absent, so TryUpdate never inserts a new item.
      if (!this.TryUpdateInMemory(key, item, out errorMessage))
        return false;

      return this.Update(item, out errorMessage);
    }

    protected virtual bool TryUpdateInMemory(string key, T item, out string errorMessage)
    {
      lock (_itemsByID)
      {
        if (!_itemsByID.ContainsKey(key))
        {
          errorMessage = "The item is not in the list";
          return false;
        }

        _itemsByID[key] = item;
      }
      errorMessage = null;
      return true;
    }

    public override bool UpdateID(string oldKey, string newKey, out string errorMessage)
    {
      T item;
      lock (_itemsByID)
      {

        // The checks run under the lock; the removal and re-add below happen after it is released.
        if (oldKey == newKey)
        {
          errorMessage = "New key is the same as the current key (" + newKey + ")";
          return false;
        }
        if (!_itemsByID.ContainsKey(oldKey))
        {
          errorMessage = "Could not find old key (" + oldKey + ") in item list";
          return false;
        }

        if (_itemsByID.ContainsKey(newKey))
        {
          errorMessage = "A key with new key id (" + newKey + "), already exists in the list";
          return false;
        }

        item = _itemsByID[oldKey];
      }
      if (item == null)
      {
        errorMessage = "Could not change ID from '" + oldKey + "' to '" + newKey + "'. The item was not found.";
        OzLogger.Log(Manager.LogSource, LogLevel.Error, errorMessage);
        return false;
      }

      // Example: moving "a" to "b" sets item.ID to "b", deletes entry and row "a", then TryAdd
      // stores the item under "b" and inserts a new row whose created time is the time of this
      // move.
      if (item.ID != newKey)
        item.ID = newKey;

      TryRemoveByID(oldKey);
      if (!this.TryAdd(item.ID, item, out errorMessage))
      {
        errorMessage = "Could not add item to the list '" + newKey + "'. " + errorMessage;
        return false;
      }
      errorMessage = null;
      return true;
    }

    public OzPersistenceSQLSerialized(OzItemManager<T> manager, OzC_Database databaseConnection, string tableName = null):base(manager)
    {
      manager.ReportLevel = OzReportLevel.Server;
      LoadTableInfoFromEntityDesc(tableName);
      DB = databaseConnection;
      if (DB == null)
        return;

      // When the database is not yet connected, the table check, dictionary and lock are all set
      // up later in _connection_OnConnected; until then _itemsByID stays null.
      if (DB.ConnectionState != OzConnectionState.Connected)
        DB.OnConnected += _connection_OnConnected;
      else
      {
        InitTable();
        Init();
      }
    }

    protected virtual void Init()
    {
      _itemsByID = new Dictionary<string, T>();
      _fileAccessLock = new object(); // file access lock
    }

    void _connection_OnConnected(object sender, OzConnEventArgs e)
    {
      // Unsubscribes first, so this setup runs only once even if the connection is re-established.
      DB.OnConnected -= _connection_OnConnected;
      // Init runs before InitTable here, so the dictionary and lock exist when a newly created
      // table triggers MakePersistent.
      Init();
      InitTable();
    }

    public override void Dispose()
    {
      if(DB!=null)
        DB.OnConnected -= _connection_OnConnected;

      if(_itemsByID!=null)
        _itemsByID.Clear();
    }

    private void InitTable()
    {
      if (TableExist())
      {
        // An existing table is only marked ready; MakePersistent is called only after this store
        // has created the table.
        TableReady = true;
        return;
      }

      if (CreateTable())
      {
        MakePersistent();
        TableReady = true;
      }
    }

    public bool TableExist()
    {
      var SQL = "SHOW TABLES LIKE '" + TableName + "'";
      // Any returned row counts as the table existing.
      return ExecuteAndWait(SQL).Results.Length != 0;
    }

    public bool CreateTable()
    {
      try
      {
        StringBuilder SB = new StringBuilder();
        SB.Append("CREATE TABLE IF NOT EXISTS ").Append(TableName).Append(" (");
        // id is the primary key that the ON DUPLICATE KEY UPDATE in saveToDB depends on.
        SB.Append("id varchar(255) NOT NULL PRIMARY KEY, ");
        SB.Append("data Text, ");
        SB.Append("created DateTime ");
        SB.Append(") ");
        SB.Append("CHARACTER SET=utf8;");
        string SQL = SB.ToString();
        return (Boolean)ExecuteAndWait(SQL).IsSuccess;
      }
      catch
      {
        // Any exception, including one from a null command result, reports the table as not
        // created.
        return false;
      }
    }


    protected string GetPreferedCharset()
    {
      return "CHARACTER SET=utf8;";
    }
  }
}
