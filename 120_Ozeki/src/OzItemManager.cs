using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// The type-independent face of an item manager, for code that holds managers of different
    /// item types (cleanup, reference combos, the owner of an item found through M.GetItemManager,
    /// the list of managers). By itself it holds no items: OzItemManager&lt;T&gt; holds them.
    /// </summary>
    [DataContract(Name = "OzItemManager", Namespace = "Ozeki")]
    public class OzItemManager : OzManagedItemWithName, IOzItemManagerDisplay
    {
        private string _qualifiedName;

        /// <summary>
        /// Name shown in logs and lists; falls back to Name.
        /// </summary>
        public string QualifiedName
        {
            get { return _qualifiedName ?? Name; }
            set { _qualifiedName = value; }
        }

        public virtual string DisplayName
        {
            get { return QualifiedName; }
        }

        public OzLogSource LogSource
        {
            get { return M.LogSource; }
            set { M.LogSource = value; }
        }

        /// <summary>
        /// How much the manager's store reports about its work (set by the SQL persistences).
        /// </summary>
        public OzReportLevel ReportLevel { get; set; }

        /// <summary>
        /// Folder under the data folder for application data kept by managers.
        /// </summary>
        public virtual string AppDataDir
        {
            get { return "AppData"; }
        }

        public virtual Type ItemType
        {
            get { return typeof(OzManagedItem); }
        }

        public virtual int Count
        {
            get { return GetManagedItems().Count; }
        }

        public List<OzManagedItem> GetItems()
        {
            return GetManagedItems();
        }

        /// <summary>
        /// Whether the manager holds an item of the ID.
        /// </summary>
        public virtual bool ContainsKey(string id)
        {
            return !string.IsNullOrEmpty(id) && GetManagedItems().Any(x => x.ID == id);
        }

        protected virtual List<OzManagedItem> GetManagedItems()
        {
            return new List<OzManagedItem>();
        }

        /// <summary>
        /// The admin page of the items; a manager without items of its own has none.
        /// </summary>
        public virtual OzGPC Admin()
        {
            return null;
        }

        public virtual bool MasterAdd(OzManagedItem item, OzUpdateEventType eventMode, out string errorMessage)
        {
            errorMessage = "The manager '" + DisplayName + "' holds no items.";
            return false;
        }

        public virtual bool MasterUpdate(OzManagedItem item, bool raiseEvent = true)
        {
            return false;
        }

        public virtual bool MasterRemove(OzManagedItem item, bool raiseEvent, bool DisposeAfterRemove)
        {
            return false;
        }

        /// <summary>
        /// Keeps the item it holds under oldID under newID, the item's new ID.
        /// </summary>
        public virtual void UpdateID(OzManagedItem item, string oldID, string newID)
        {
        }

        /// <summary>
        /// Asks every constraint whether the property of the item may take the value; constraint
        /// gets the one that refused.
        /// </summary>
        public virtual bool ConstraintValidationPassed(OzManagedItem item, PropertyInfo info, object value, out object constraint)
        {
            constraint = null;
            return true;
        }

        /// <summary>
        /// Swaps the places of two items; only ordered managers keep an order.
        /// </summary>
        public virtual void SwapItems(string id1, string id2)
        {
        }

        /// <summary>
        /// Raised after every add and remove, and when stored items were loaded.
        /// </summary>
        public event EventHandler<EventArgs> OnItemCountChanged;

        protected void CallOnItemCountChanged()
        {
            OnItemCountChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// While true the constraints (protected items and types, unique names ...) are not asked,
        /// so a backup can read and restore every item.
        /// </summary>
        public bool ConstranctVerificationDisabled { get; set; }

        [NonSerialized]
        private ManualResetEventSlim _loadCompleted;

        private ManualResetEventSlim loadCompleted
        {
            get { return _loadCompleted ??= new ManualResetEventSlim(true); }
        }

        /// <summary>
        /// Blocks while the persistence loads the stored items in the background; returns at once
        /// when nothing is loading.
        /// </summary>
        public void WaitForLoadCompleted()
        {
            loadCompleted.Wait();
        }

        protected void SetLoading(bool loading)
        {
            if (loading)
                loadCompleted.Reset();
            else
                loadCompleted.Set();
        }

        /// <summary>
        /// Stores the items in files: the last part is the file name prefix, the parts before it
        /// the folder under the data folder.
        /// </summary>
        public virtual void MakePersistent(params string[] pathAndPrefix) { }

        /// <summary>
        /// Removes every item (without disposing them).
        /// </summary>
        public virtual void Clear() { }

        protected override void SafeDispose()
        {
            OnItemCountChanged = null;
            base.SafeDispose();
        }

        /// <summary>
        /// This manager when it holds TT items, otherwise the default manager of TT.
        /// </summary>
        public OzItemManager<TT> GetDefaultItemManagerWithType<TT>() where TT : OzManagedItem, new()
        {
            OzItemManager<TT> self = this as OzItemManager<TT>;
            if (self != null)
            {
                return self;
            }
            return OzDefaultItemManagerList.GetDefaultItemManager<TT>();
        }
    }

    /// <summary>
    /// Holds the items of one type by ID: adds, updates and removes them under the registered
    /// constraints, keeps them in its persistence (memory only until MakePersistent gives it a
    /// folder), answers queries, builds the admin pages and raises an event for each change.
    /// </summary>
    [DataContract(Name = "OzItemManagerOf{0}", Namespace = "Ozeki")]
    public class OzItemManager<T> : OzItemManager, ICollection<T> where T : OzManagedItem, new()
    {
        private OzPersistence<T> _persistence;
        private List<OzConstraint<T>> _constraints;
        private OzConstraint_ProtectedTypes<T> _protectedTypes;
        private OzConstraint_ProtectedItems<T> _protectedItems;
        private string _securityKey;

        #region Events

        public event EventHandler<OzEventArgs<T>> OnItemAdded;
        public event EventHandler<OzEventArgs<T>> OnItemDeleted;
        public event EventHandler<OzEventArgs<T>> OnItemUpdated;
        public event EventHandler<OzItemListArgsWithMessage<T>> OnItemAddFailed;
        public event EventHandler<OzItemListArgsWithMessage<T>> OnItemUpdateFailed;
        public event EventHandler<OzItemListArgsWithMessage<T>> OnItemDeleteFailed;
        public event EventHandler<OzEventArgs<IEnumerable<T>>> OnItemsLoaded;

        /// <summary>
        /// Raised after every add, update and remove.
        /// </summary>
        public event EventHandler OnModified;

        /// <summary>
        /// Raised when the persistence has finished loading the stored items.
        /// </summary>
        public event EventHandler OnLoadCompleted;

        #endregion

        #region Construction

        public OzItemManager()
        {
            SetPersistance(new OzPersistenceFile<T>(this));
        }

        protected override void InitLoadedOrCreated(OzCreateAction createAction)
        {
            base.InitLoadedOrCreated(createAction);
            if (_constraints == null)
            {
                _constraints = new List<OzConstraint<T>>();
            }
        }

        private List<OzConstraint<T>> Constraints
        {
            get { return _constraints ?? (_constraints = new List<OzConstraint<T>>()); }
        }

        #endregion

        #region Persistence

        public OzPersistence<T> PersistentStorage
        {
            get
            {
                if (_persistence == null)
                {
                    SetPersistance(new OzPersistenceFile<T>(this));
                }
                return _persistence;
            }
        }

        public void SetPersistance(OzPersistence<T> persistence)
        {
            if (_persistence != null)
            {
                _persistence.OnLoadStarted -= persistence_OnLoadStarted;
                _persistence.OnLoadCompleted -= persistence_OnLoadCompleted;
            }
            _persistence = persistence;
            if (_persistence != null)
            {
                _persistence.LogSource = LogSource;
                _persistence.OnLoadStarted += persistence_OnLoadStarted;
                _persistence.OnLoadCompleted += persistence_OnLoadCompleted;
            }
        }

        private void persistence_OnLoadStarted(object sender, EventArgs e)
        {
            SetLoading(true);
        }

        private void persistence_OnLoadCompleted(object sender, EventArgs e)
        {
            SetLoading(false);
            CallOnLoadCompleted();
        }

        protected virtual void CallOnLoadCompleted()
        {
            OnLoadCompleted?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Items are encrypted with this password once the manager is made persistent.
        /// </summary>
        public void SetSecurityKey(string password)
        {
            _securityKey = password;
            if (_persistence != null && _persistence.Config != null)
            {
                _persistence.Config.SecurityKey(password);
            }
        }

        /// <summary>
        /// Stores the items in files: the last part is the file name prefix, the parts before it
        /// the folder under the data folder, e.g. ("Communication", "Servers", "Srv_").
        /// </summary>
        public override void MakePersistent(params string[] pathAndPrefix)
        {
            string dir;
            string prefix;
            splitPath(pathAndPrefix, out dir, out prefix);
            MakePersistent(new OzPersistenceFileConfig(dir, prefix));
        }

        /// <summary>
        /// Stores the items in files under the application's data folder:
        /// AppData/&lt;app&gt;/&lt;item type&gt;/&lt;item type&gt;_*.
        /// </summary>
        public virtual void MakePersistent(OzApp app)
        {
            MakePersistent(AppDataDir, app.NameAsValidFileName, typeof(T).Name, typeof(T).Name + "_");
        }

        /// <summary>
        /// A file config for MakePersistent, for callers that set more than the folder and prefix
        /// (e.g. LoadInBackground).
        /// </summary>
        public OzPersistenceFileConfig CreatePersistanceFileConfig(params string[] pathAndPrefix)
        {
            string dir;
            string prefix;
            splitPath(pathAndPrefix, out dir, out prefix);
            return new OzPersistenceFileConfig(dir, prefix);
        }

        public OzPersistenceBtreeAddRemoveConfig CreatePersistanceBtreeAddRemoveConfig(string[] pathAndPrefix)
        {
            string dir;
            string prefix;
            splitPath(pathAndPrefix, out dir, out prefix);
            return new OzPersistenceBtreeAddRemoveConfig(dir, prefix);
        }

        private static void splitPath(string[] pathAndPrefix, out string dir, out string prefix)
        {
            if (pathAndPrefix == null || pathAndPrefix.Length == 0)
            {
                dir = typeof(T).Name;
                prefix = "";
                return;
            }
            prefix = pathAndPrefix[pathAndPrefix.Length - 1];
            // A part that is already a full path (e.g. a power host's DataDir) is kept as it is.
            string[] dirs = pathAndPrefix.Take(pathAndPrefix.Length - 1)
                .Where(x => !string.IsNullOrEmpty(x))
                .Select(x => Path.IsPathRooted(x) ? x : CyneTraStrings.ToFileName(x))
                .ToArray();
            dir = dirs.Length == 0 ? "" : Path.Combine(dirs);
        }

        /// <summary>
        /// Switches to the persistence the config names (files by default) and loads the stored
        /// items; items held in memory before are carried over into its folder once it has set it.
        /// </summary>
        public void MakePersistent(OzPersistenceConfig config)
        {
            if (config == null)
            {
                return;
            }

            if (_securityKey != null)
            {
                config.SecurityKey(_securityKey);
            }

            List<T> carried = _persistence == null ? new List<T>() : _persistence.Select().Query();

            Type pt = config.PersistenceType<T>() ?? typeof(OzPersistenceFile<T>);
            OzPersistence<T> persistence = (OzPersistence<T>)Activator.CreateInstance(pt, this);
            persistence.Config = config;
            SetPersistance(persistence);
            persistence.MakePersistent();

            foreach (T item in carried)
            {
                string error;
                persistence.TryAdd(item.ID, item, out error);
            }

            OzItemManagerManager.Instance.Register(this);
        }

        /// <summary>
        /// Items a persistence creates when it finds none stored.
        /// </summary>
        public virtual List<T> CreateDefaultEntries()
        {
            return new List<T>();
        }

        public virtual void CallOnItemsLoaded(IEnumerable<T> items)
        {
            if (items == null)
            {
                return;
            }
            foreach (T item in items)
            {
                item.M.SetItemManager(this);
            }
            OnItemsLoaded?.Invoke(this, new OzEventArgs<IEnumerable<T>>(items));
            CallOnItemCountChanged();
        }

        #endregion

        #region Constraints

        public void AddConstraint(OzConstraint<T> constraint)
        {
            if (constraint == null)
            {
                return;
            }
            constraint.AssignToItemmanager(this);
            lock (Constraints)
            {
                Constraints.Add(constraint);
            }
        }

        /// <summary>
        /// Rejects a second item with the same Name.
        /// </summary>
        public void AddConstraint_UniqueName()
        {
            PropertyInfo nameProp = typeof(T).GetProperty("Name", BindingFlags.Public | BindingFlags.Instance);
            if (nameProp == null)
            {
                return;
            }
            ParameterExpression x = Expression.Parameter(typeof(T), "x");
            LambdaExpression exp = Expression.Lambda(Expression.Property(x, nameProp), x);
            AddConstraint(new OzConstraint_RejectDuplicates<T>(exp));
        }

        /// <summary>
        /// Items of this type (and its subtypes) cannot be removed.
        /// </summary>
        public void AddProtectedType(Type t)
        {
            if (_protectedTypes == null)
            {
                _protectedTypes = new OzConstraint_ProtectedTypes<T>();
                AddConstraint(_protectedTypes);
            }
            _protectedTypes.AddProtectedType(t);
        }

        /// <summary>
        /// Adds the item, then protects its type (the protection refuses later adds of that type).
        /// </summary>
        public void AddProtectedType(T item)
        {
            if (item != null)
            {
                Add(item);
                AddProtectedType(item.GetType());
            }
        }

        /// <summary>
        /// This item cannot be removed or changed.
        /// </summary>
        public void AddProtectedItem(T item)
        {
            ConstraintProtectedItems.AddProtectedItem(item);
        }

        /// <summary>
        /// The constraint that keeps the protected items (created with the first protected item).
        /// </summary>
        public OzConstraint_ProtectedItems<T> ConstraintProtectedItems
        {
            get
            {
                if (_protectedItems == null)
                {
                    _protectedItems = new OzConstraint_ProtectedItems<T>();
                    AddConstraint(_protectedItems);
                }
                return _protectedItems;
            }
        }

        public void RemoveConstraint(OzConstraint<T> constraint)
        {
            lock (Constraints)
            {
                Constraints.Remove(constraint);
            }
        }

        /// <summary>
        /// This item cannot be removed, but it can be changed.
        /// </summary>
        public void ProtectedModifiableSet(T item)
        {
            if (_protectedItems == null)
            {
                _protectedItems = new OzConstraint_ProtectedItems<T>();
                AddConstraint(_protectedItems);
            }
            _protectedItems.AddProtectedModifiableItem(item);
        }

        /// <summary>
        /// Lifts the protection of the item, so it can be removed and changed again.
        /// </summary>
        public void ProtectedUnset(T item)
        {
            if (_protectedItems != null)
            {
                _protectedItems.DeleteProtectionFlag(item);
            }
        }

        private List<OzConstraint<T>> constraintsCopy()
        {
            if (ConstranctVerificationDisabled)
            {
                return new List<OzConstraint<T>>();
            }
            lock (Constraints)
            {
                return Constraints.ToList();
            }
        }

        public override bool ConstraintValidationPassed(OzManagedItem item, PropertyInfo info, object value, out object constraint)
        {
            constraint = null;
            T t = item as T;
            if (t == null)
            {
                return true;
            }
            foreach (var c in constraintsCopy())
            {
                if (!c.Update(t, info, value))
                {
                    constraint = c;
                    return false;
                }
            }
            return true;
        }

        #endregion

        #region Serialized items

        /// <summary>
        /// The items, each serialized on its own as its file holds it; setting it replaces the
        /// items with the ones deserialized from the list.
        /// </summary>
        public List<byte[]> SerializedItemList
        {
            get { return GetSerializedItemList(); }
            set { SetSerializedItemList(value); }
        }

        public virtual List<byte[]> GetSerializedItemList(Expression<Func<T, bool>> whereExpression = null)
        {
            List<T> items = whereExpression == null ? Select().Query() : Select().Where(whereExpression).Query();
            return items.Select(x => OzSerialize.Serialize_Env_ToBytes(x)).ToList();
        }

        /// <summary>
        /// Adds the items deserialized from the list (an entry that is no T is skipped); with
        /// clearCurrentList the items held before are removed first.
        /// </summary>
        public virtual void SetSerializedItemList(List<byte[]> serializedItems, bool clearCurrentList = true)
        {
            if (serializedItems == null)
            {
                return;
            }
            if (clearCurrentList)
            {
                Clear();
            }
            foreach (byte[] bytes in serializedItems)
            {
                string error;
                T item = OzSerialize.Deserialize_Env_FromBytes(bytes, false, null, out error) as T;
                if (item != null)
                {
                    Add(item);
                }
            }
        }

        #endregion

        #region Find, query

        /// <summary>
        /// Whether the items belong to this manager (it becomes their M item manager); a selection
        /// only refers to items owned by another manager.
        /// </summary>
        protected virtual bool OwnsItems
        {
            get { return true; }
        }

        public override Type ItemType
        {
            get { return typeof(T); }
        }

        public override int Count
        {
            get { return PersistentStorage.Length; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public T this[string id]
        {
            get
            {
                T item;
                if (string.IsNullOrEmpty(id) || !TryGetItem(id, out item))
                {
                    return null;
                }
                return item;
            }
        }

        public override bool ContainsKey(string id)
        {
            T item;
            return !string.IsNullOrEmpty(id) && TryGetItem(id, out item);
        }

        protected virtual bool TryGetItem(string id, out T item)
        {
            return PersistentStorage.TryGetValue(id, out item);
        }

        public bool Contains(T item)
        {
            return item != null && ContainsKey(item.ID);
        }

        public T FindItem(string id)
        {
            return this[id];
        }

        /// <summary>
        /// Looks an item up by ID; managers that keep a faster index override it.
        /// </summary>
        public virtual T Cache(string id)
        {
            return this[id];
        }

        /// <summary>
        /// Returns the item of type TT stored under id, creating and adding a new one when there
        /// is none.
        /// </summary>
        public TT Select<TT>(string id) where TT : T, new()
        {
            bool created;
            return Select<TT>(id, out created);
        }

        public TT Select<TT>(string id, out bool created) where TT : T, new()
        {
            created = false;
            TT existing = this[id] as TT;
            if (existing != null)
            {
                return existing;
            }
            TT item = new TT();
            item.ID = id;
            string error;
            MasterAdd(item, OzUpdateEventType.Added, out error);
            created = true;
            return item;
        }

        public virtual OzQuery<T> Select()
        {
            return PersistentStorage.Select();
        }

        /// <summary>
        /// The selected value of every item (e.g. the names), in the items' order.
        /// </summary>
        public List<TResult> Select<TResult>(Expression<Func<T, TResult>> expression)
        {
            return Select().Select(expression);
        }

        public virtual List<T> SelectItems(OzItemFilter<T> filter)
        {
            return Select().SelectItems(filter);
        }

        public int IndexOf(T item)
        {
            if (item == null)
            {
                return -1;
            }
            List<T> items = Select().Query();
            return items.FindIndex(x => x.ID == item.ID);
        }

        protected override List<OzManagedItem> GetManagedItems()
        {
            return Select().Query().Cast<OzManagedItem>().ToList();
        }

        /// <summary>
        /// Lets views read the items again; a persistence holding everything in memory needs
        /// nothing more than the change event.
        /// </summary>
        public virtual void RefreshItems()
        {
            OnModified?.Invoke(this, EventArgs.Empty);
        }

        public virtual OzItemManager_CreateNewItemLink GetCreateNewItemLink()
        {
            return null;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return Select().Query().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            Select().Query().CopyTo(array, arrayIndex);
        }

        #endregion

        #region Add

        public void Add(T item)
        {
            string error;
            MasterAdd(item, OzUpdateEventType.Added, out error);
        }

        public bool Add(T item, out string errorMessage)
        {
            return MasterAdd(item, OzUpdateEventType.Added, out errorMessage);
        }

        public void Add(IEnumerable<T> items)
        {
            if (items == null)
            {
                return;
            }
            foreach (T item in items.ToList())
            {
                Add(item);
            }
        }

        /// <summary>
        /// Updates the item when one with its ID is held, else adds it.
        /// </summary>
        public bool AddOrUpdate(T item)
        {
            if (item != null && ContainsKey(item.ID))
            {
                return MasterUpdate(item, true);
            }
            string error;
            return MasterAdd(item, OzUpdateEventType.Added, out error);
        }

        public bool TryAdd(T item, out string errorMessage)
        {
            return MasterAdd(item, OzUpdateEventType.Added, out errorMessage);
        }

        /// <summary>
        /// Adds the item at the given place; only ordered managers keep places, others append.
        /// </summary>
        public virtual void Insert(int index, T item)
        {
            Add(item);
        }

        public override bool MasterAdd(OzManagedItem item, OzUpdateEventType eventMode, out string errorMessage)
        {
            T t = item as T;
            if (t == null)
            {
                errorMessage = "The item is not a " + typeof(T).Name + ".";
                return false;
            }
            return MasterAdd(t, eventMode, out errorMessage);
        }

        public virtual bool MasterAdd(T item, OzUpdateEventType eventMode, out string errorMessage)
        {
            if (item == null)
            {
                errorMessage = "Cannot add an empty item.";
                return false;
            }

            foreach (var c in constraintsCopy())
            {
                if (!c.Add(item))
                {
                    errorMessage = "Cannot add item '" + item.ToString() + "'. A constraint (" + c.GetType().Name + ") does not allow it.";
                    OzLogger.Log(LogSource, LogLevel.Warning, errorMessage);
                    CallOnItemAddFailed(item, errorMessage);
                    return false;
                }
            }

            if (OwnsItems)
            {
                item.M.SetItemManager(this);
            }
            if (!PersistentStorage.TryAdd(item.ID, item, out errorMessage))
            {
                OzLogger.Log(LogSource, LogLevel.Warning, "Cannot save item '" + item.ID + "'. " + errorMessage);
                CallOnItemAddFailed(item, errorMessage);
                return false;
            }

            errorMessage = "";
            CallOnItemAdded(item);
            return true;
        }

        protected virtual void CallOnItemAdded(T item)
        {
            OnItemAdded?.Invoke(this, new OzEventArgs<T>(item));
            CallOnItemCountChanged();
            OnModified?.Invoke(this, EventArgs.Empty);
        }

        protected void CallOnItemAddFailed(T item, string errorMessage)
        {
            OnItemAddFailed?.Invoke(this, new OzItemListArgsWithMessage<T>(item, errorMessage));
        }

        #endregion

        #region Update

        public virtual void UpdateItem(T item)
        {
            MasterUpdate(item, true);
        }

        public void UpdateItem(IEnumerable<T> items)
        {
            foreach (var item in items.ToList())
            {
                UpdateItem(item);
            }
        }

        public override bool MasterUpdate(OzManagedItem item, bool raiseEvent = true)
        {
            T t = item as T;
            if (t == null)
            {
                return false;
            }
            return MasterUpdate(t, raiseEvent);
        }

        public virtual bool MasterUpdate(T item, bool raiseEvent = true)
        {
            if (item == null)
            {
                return false;
            }

            string errorMessage;
            foreach (var c in constraintsCopy())
            {
                if (!c.Update(item))
                {
                    errorMessage = "Cannot update item '" + item.ToString() + "'. A constraint (" + c.GetType().Name + ") does not allow it.";
                    OzLogger.Log(LogSource, LogLevel.Warning, errorMessage);
                    OnItemUpdateFailed?.Invoke(this, new OzItemListArgsWithMessage<T>(item, errorMessage));
                    return false;
                }
            }

            if (!PersistentStorage.TryUpdate(item.ID, item, out errorMessage))
            {
                OzLogger.Log(LogSource, LogLevel.Warning, "Cannot update item '" + item.ID + "'. " + errorMessage);
                OnItemUpdateFailed?.Invoke(this, new OzItemListArgsWithMessage<T>(item, errorMessage));
                return false;
            }

            CallOnItemUpdated(item, raiseEvent);
            return true;
        }

        /// <summary>
        /// The item it holds under oldID is stored under newID from now on (its file renamed); a
        /// copy of it, or an item it does not hold, is left as it is.
        /// </summary>
        public override void UpdateID(OzManagedItem item, string oldID, string newID)
        {
            T held;
            string errorMessage;
            if (PersistentStorage.TryGetValue(oldID, out held) && ReferenceEquals(held, item)
                && !PersistentStorage.UpdateID(oldID, newID, out errorMessage))
            {
                OzLogger.Log(LogSource, LogLevel.Warning, "Cannot change the ID of item '" + oldID + "' to '" + newID + "'. " + errorMessage);
            }
        }

        protected virtual void CallOnItemUpdated(T item, bool raiseEvent = true)
        {
            if (!raiseEvent)
            {
                return;
            }
            OnItemUpdated?.Invoke(this, new OzEventArgs<T>(item));
            OnModified?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region Remove

        public bool Remove(T item)
        {
            return MasterRemove(item, true, true);
        }

        public bool Remove(T item, bool dispose)
        {
            return MasterRemove(item, true, dispose);
        }

        public bool Remove(string id)
        {
            return Remove(id, true);
        }

        public void Remove(IEnumerable<T> items)
        {
            Remove(items, true);
        }

        public bool Remove(string id, bool dispose)
        {
            T item = this[id];
            return item != null && MasterRemove(item, true, dispose);
        }

        /// <summary>
        /// Takes the item out without raising the deleted event and without disposing it.
        /// </summary>
        public bool RemoveWithoutEvent(T item)
        {
            return MasterRemove(item, false, false);
        }

        /// <summary>
        /// Takes the items out, raising the deleted event and disposing them as asked.
        /// </summary>
        public void RemoveWithoutEvent(IEnumerable<T> items, bool raiseEvent, bool dispose)
        {
            foreach (T item in items.ToList())
            {
                MasterRemove(item, raiseEvent, dispose);
            }
        }

        public void RemoveWithoutEvent(IEnumerable<T> items)
        {
            if (items == null)
            {
                return;
            }
            foreach (T item in items.ToList())
            {
                MasterRemove(item, false, false);
            }
        }

        /// <summary>
        /// Removes (and disposes) every item that matches; returns how many were removed.
        /// </summary>
        public int Remove(Func<T, bool> match)
        {
            var matching = this.Where(match).ToList();
            Remove(matching, true);
            return matching.Count;
        }

        public void Remove(IEnumerable<T> items, bool dispose)
        {
            if (items == null)
            {
                return;
            }
            foreach (T item in items.ToList())
            {
                MasterRemove(item, true, dispose);
            }
        }

        public override bool MasterRemove(OzManagedItem item, bool raiseEvent, bool DisposeAfterRemove)
        {
            T t = item as T;
            if (t == null)
            {
                return false;
            }
            return MasterRemove(t, raiseEvent, DisposeAfterRemove);
        }

        public virtual bool MasterRemove(T item, bool raiseEvent, bool DisposeAfterRemove)
        {
            if (item == null)
            {
                return false;
            }

            if (!Contains(item))
            {
                return false;
            }

            foreach (var c in constraintsCopy())
            {
                if (!c.Remove(item))
                {
                    string errorMessage = "Cannot remove item '" + item.ToString() + "'. A constraint (" + c.GetType().Name + ") does not allow it.";
                    OzLogger.Log(LogSource, LogLevel.Warning, errorMessage);
                    OnItemDeleteFailed?.Invoke(this, new OzItemListArgsWithMessage<T>(item, errorMessage));
                    return false;
                }
            }

            PersistentStorage.TryRemove(item);
            CallOnItemDeleted(item, raiseEvent);

            if (DisposeAfterRemove)
            {
                item.Dispose();
            }
            return true;
        }

        protected virtual void CallOnItemDeleted(T item, bool raiseEvent = true)
        {
            if (raiseEvent)
            {
                OnItemDeleted?.Invoke(this, new OzEventArgs<T>(item));
            }
            CallOnItemCountChanged();
            OnModified?.Invoke(this, EventArgs.Empty);
        }

        public override void Clear()
        {
            Clear(true, false);
        }

        public void Clear(bool dispose)
        {
            Clear(true, dispose);
        }

        public void Clear(bool raiseEvent, bool dispose)
        {
            foreach (T item in Select().Query())
            {
                MasterRemove(item, raiseEvent, dispose);
            }
        }

        #endregion

        #region Admin pages

        public virtual OzGPC_Grid<T> Grid(OzEntityDescription entityDescription = null, Expression<Func<T, bool>> filter = null)
        {
            return new OzGPC_Grid<T>(this, entityDescription, filter);
        }

        public override OzGPC Admin()
        {
            return Admin(null, OzAdminType.GridWithForm, null);
        }

        public OzGPC Admin(OzAdminType type)
        {
            return Admin(null, type, null);
        }

        public OzGPC Admin(OzAdminType type, Expression<Func<T, bool>> filter)
        {
            return Admin(null, type, filter);
        }

        public OzGPC Admin(Expression<Func<T, bool>> filter)
        {
            return Admin(null, OzAdminType.GridWithForm, filter);
        }

        public OzGPC Admin(OzEntityDescription entityDescription)
        {
            return Admin(entityDescription, OzAdminType.GridWithForm, null);
        }

        public OzGPC Admin(OzEntityDescription entityDescription, OzAdminType type)
        {
            return Admin(entityDescription, type, null);
        }

        /// <summary>
        /// A grid of the items, or the grid together with the form of the selected item.
        /// </summary>
        public virtual OzGPC Admin(OzEntityDescription entityDescription, OzAdminType type, Expression<Func<T, bool>> filter)
        {
            if (entityDescription == null)
            {
                entityDescription = OzEntityDescription.Create(typeof(T));
            }
            if (type == OzAdminType.Grid)
            {
                return Grid(entityDescription, filter);
            }
            return GWF(entityDescription, filter);
        }

        /// <summary>
        /// The grid with the form of the selected item; managers override it to shape the grid.
        /// </summary>
        protected virtual OzGPC_GWF<T> GWF(OzEntityDescription entityDescription, Expression<Func<T, bool>> filter = null)
        {
            return new OzGPC_GWF<T>(this, entityDescription, filter);
        }

        #endregion

        protected override void SafeDispose()
        {
            OzItemManagerManager.Instance.Unregister(this);
            OnItemAdded = null;
            OnItemDeleted = null;
            OnItemUpdated = null;
            OnModified = null;
            base.SafeDispose();
        }
    }
}
