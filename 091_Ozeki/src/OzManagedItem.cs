using System;
using System.Xml.Serialization;
using System.Text;
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// <see cref="CydaLio"/>: Provides M object for the item and overrides <see cref="OzDisposeable.Dispose"/>.
    /// This item implements OnUpdated pattern, which you can use by adding event handler to OnUpdated event.
    /// <see cref="OnUpdated"/> For more information see the event's definition.
    /// This item can be compared:
    /// <see cref="IComparable.CompareTo(object)"/>
    /// This item's == operator is overloaded:
    /// <see cref="operator ==(OzManagedItem, OzManagedItem)"/> will compare IDs.
    /// </summary>
    [Serializable]
    [OzA_NiceTypeName("ManagedItem")]
    [DataContract(Name = "OzManagedItem", Namespace = "Ozeki")]
    public class OzManagedItem : OzIDItem, IComparable
    {
        /// <summary>
        /// Not serialized; it is whatever reference holders assign to it.
        /// </summary>
        [NonSerialized]
        //This is usually used by state mashines
        public WeakReference WRef;

        [NonSerialized] private CydaLio _m;
        public bool IsDisposed;
        private object _itemAccessLock;

        public bool Constructed;

        /// <summary>
        /// The name of the list column in which a configuration shows its caption (OzConf.Caption);
        /// grids name it to leave that column out.
        /// </summary>
        public const string ConfigurationName = "ConfigurationName";

        public OzCreateAction CreateAction;

        /// <summary>
        /// Item management class.
        /// </summary>
        /// <value>The m.</value>
        public CydaLio M
        {
            // M is created lazily, so deserialized items that skipped the constructor still get
            // one. Reading it after Dispose creates a new one.
            get { return _m ?? (_m = CreateM()); }
        }

        /// <summary>
        /// This is an option method for creating <see cref="CydaLio"/> object.
        /// </summary>
        protected virtual CydaLio CreateM()
        {
            return new CydaLio(this);
        }

        /// <summary>
        /// An item its manager holds is kept there under its new ID (an extension renumbered on
        /// its form), so the manager finds, updates, stores and removes it by that ID.
        /// </summary>
        protected override void SetID(string value)
        {
            OzItemManager manager = _m?.GetItemManager() as OzItemManager;
            string oldID = manager == null ? null : ID;
            base.SetID(value);
            if (oldID != null && oldID != value)
                manager.UpdateID(this, oldID, value);
        }

        /// <summary>
        /// see <see cref="M.EntityDescription"/>
        /// </summary>
        public OzEntityDescription EntityDescription
        {
            get { return M.EntityDescription; }
        }

        /// <summary>
        /// User defined. This property is abstract.
        /// </summary>
        public virtual string GetURL()
        {
            // Contents of this method are defined by the applications.
            return null;
        }

        /// <summary>
        /// The app the item belongs to: its own when it is attached to an app, else the app of its
        /// item manager (e.g. the app of a job kept by the app's job manager); null when none.
        /// </summary>
        public OzApp OwnerApp
        {
            get
            {
                var attachment = this as IOzAppAttachment;
                if (attachment != null)
                {
                    return attachment.OwnerApp;
                }
                return M.GetItemManager()?.OwnerApp;
            }
        }

        public string IDRequestString()
        {
            var idstr = "";
            // Builds a query string: the manager's IDs go first and are joined with "&", for
            // example "p=1&c=2".
            var parent = M.GetItemManager();
            if (parent != null)
            {
                idstr = parent.IDRequestString();
                if (!string.IsNullOrEmpty(idstr))
                {
                    idstr += "&";
                }
            }

            if (EntityDescription.IDName == null)
            {
                // With no IDName the whole result is empty, and any manager part already built is
                // dropped as well.
                return "";
            }

            // The ID is URL-encoded using Encoding.Default.
            idstr += EntityDescription.IDName + "=" + CyneTraStrings.UrlEncode(this.ID, Encoding.Default);
            return idstr;
        }

        /// <summary>
        /// This error prone method will be called in the object's Dispose(). For detailed information see <see cref="OzDisposeable.Dispose"/>.
        /// Use this method instead of Dispose.
        /// </summary>
        protected virtual void SafeDispose()
        {
            // Nothing to do
        }
        
        /// <summary>
        /// Version of <see cref="OzDisposeable.Dispose"/>, but the method will call <see cref="SafeDispose"/> in it.
        /// And will surpress all the AntException-s created during the safe dispose and disposing of the object.
        /// </summary>
        public sealed override void Dispose()
        {
            // Checked again inside the lock so concurrent or repeated Dispose calls do the work
            // only once.
            if (IsDisposed)
            {
                return;
            }
            lock (this)
            {
                if (IsDisposed)
                {
                    return;
                }
                // Set before the cleanup runs, so a re-entrant Dispose returns at once.
                IsDisposed = true;

                try
                {
                    // A failing SafeDispose is ignored so that M disposal and event detaching
                    // still happen.
                    SafeDispose();
                }
                catch (Exception)
                {
                }

                try
                {
                    if (_m != null)
                    {
                        _m.Dispose();
                        _m = null;
                    }

                    OzEventDetacher.DetachAllEvents(this);
                    // Once cleanup is done the finalizer is suppressed, because it would only call
                    // Dispose again.
                    GC.SuppressFinalize(this);
                }
                catch
                {
                    // ignored
                }
            }
        }

        /// <summary>
        /// Occurs when On updated.
        /// </summary>
        public event EventHandler<OzArgsItemUpdate> OnUpdated;

        /// <summary>
        /// Call all OnUpdated event handlers and the HandleOnUpdated method.
        /// </summary>
        /// <param name="type">null=Undefined.</param>
        public bool CallOnUpdated(OzUpdateEventType type = OzUpdateEventType.Undefined)
        {
            var args = new OzArgsItemUpdate(this, type);
            // Handlers run before HandleOnUpdated, and the result of the update is
            // HandleOnUpdated's return value.
            OnUpdated.Raise(this, args);
            return HandleOnUpdated(type);
        }

        /// <summary>
        /// This method will be called after all the attached OnUpdated method has been called for this object.
        /// </summary>
        /// <returns></returns>
        protected virtual bool HandleOnUpdated(OzUpdateEventType type)
        {
            return true;
        }

        public event EventHandler<OzPropertyChangedArgs> OnPropertyChanged;

        public void CallOnPropertyChanged(string name)
        {
            OnPropertyChanged.Raise(this, new OzPropertyChangedArgs(name));
        }

        /// <summary>
        /// Calls the on property changed event.
        /// </summary>
        /// <param Name="name">Name which will be included in the arguments.</param>
        /// <param Name="value">Value which will be included in the arguments.</param>
        public void CallOnPropertyChanged(string name, object value)
        {
            OnPropertyChanged.Raise(this, new OzPropertyChangedArgs(name, value));
        }

        /// <summary>
        /// Compares two items. Items are same if the ids are equal. It does not compare if the
        /// objects has been object.ReferenceEquals.
        /// </summary>
        public static bool operator ==(OzManagedItem lhs, OzManagedItem rhs)
        {
            if (ReferenceEquals(lhs, null) && ReferenceEquals(rhs, null))
            {
                return true;
            }

            // Only one side is null.
            if (ReferenceEquals(lhs, null) || ReferenceEquals(rhs, null))
            {
                return false;
            }

            // Equality is by ID, and reading ID on an item without one generates it.
            return lhs.ID == rhs.ID;
        }

        /// <summary>
        /// See <see cref="operator == (OzManagedItem, OzManagedItem)"/>. Same algorithm is used,
        /// but the result is negated.
        /// </summary>
        public static bool operator !=(OzManagedItem lhs, OzManagedItem rhs)
        {
            if (ReferenceEquals(lhs, null) && ReferenceEquals(rhs, null))
            {
                return false;
            }

            // Only one side is null.
            if (ReferenceEquals(lhs, null) || ReferenceEquals(rhs, null))
            {
                return true;
            }

            return lhs.ID != rhs.ID;
        }

        public override int GetHashCode()
        {
            // Hash and equality both use ID, so an item whose ID changes while it sits in a hashed
            // collection can no longer be found there.
            return ID.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            var other = obj as OzManagedItem;
            if (other == null)
            {
                return false;
            }

            return ID == other.ID;
        }

        /// <summary>
        /// Compare the following strings: ToString() + ID.
        /// </summary>
        public virtual int CompareTo(object obj)
        {
            var other = obj as OzManagedItem;
            if (other != null)
            {
                // Orders by ToString plus ID, so items with the same text are still separated by
                // their ID.
                return (ToString() + ID).CompareTo(other.ToString() + other.ID);
            }
            return 0;
        }

        public object ItemAccessLock
        { 
            get
            {
                // Recreated here when deserialization left the field null.
                return _itemAccessLock ?? (_itemAccessLock = new object());
            }
        }  
        
        public OzManagedItem()
        {
            _itemAccessLock = new object();
            // Registration only happens while the profiler is enabled, so objects built earlier
            // are never counted.
            if (OzMemoryManager.Enabled)
            {
                OzMemoryManager.RegisterObject(this);
            }
            // inherited from protobuf
            InitLoadedOrCreated(OzCreateAction.Created);
            // InitLoadedOrCreated runs here with Created, but the CreateAction field itself is not
            // set on this path.
            Constructed = true;
        }
        
        /// <summary>
        /// Deserialization skips the constructor, so the lock object and the init hook are set up
        /// here instead.
        /// </summary>
        protected override void OnDeserialized()
        {
            _itemAccessLock = new object();
            // inherited from protobuf
            CreateAction = OzCreateAction.Loaded;
            InitLoadedOrCreated(CreateAction);
            Constructed = true;
        }

        // in some applications the constructor is the following and causes occasional problems
        // ( this = new Item(); )
        // so it is possible to call initialization if they came a proper way
        public void InitLoadedOrCreatedIfNotConstructed()
        {
            // Makes sure initialization runs once for items whose constructor never ran, treating
            // them as loaded.
            if (Constructed)
            {
                return;
            }
            _itemAccessLock = new object();
            CreateAction = OzCreateAction.Loaded;
            if (OzMemoryManager.Enabled)
            {
                OzMemoryManager.RegisterObject(this);
            }
            InitLoadedOrCreated(CreateAction);
            Constructed = true;
        }
        
        /// <summary>
        /// This method is virtual and will return with no error.<br />
        /// This method is the overall OnDeserialize/Created method which will be called after the object is deserialized or created.
        /// </summary>
        /// <param name="createAction"></param>
        protected virtual void InitLoadedOrCreated(OzCreateAction createAction)
        {
        }
    }
}
