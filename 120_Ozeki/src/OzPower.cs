/*
 * Base class for a power that is attached to an owning managed item, where the owner also serves
 * as a power host. The power copies its log source from the owner and wraps its start and stop
 * hooks in idempotent calls. It keeps its settings in the host's shared PowerData map, under keys
 * prefixed by its own type. Subclasses override the empty virtual hooks for lifetime, owner events
 * and the admin UI. Owner must be set before PowerHost, LogSource, Load, Save or UpdateOwner are
 * used, since each of them dereferences it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Power")]
    [OzA_Icon("OzIcon_manufacturing/024-hydraulic car.svg")]
    [DataContract(Name = "Power", Namespace = "Ozeki")]
    public class OzPower : OzManagedItemWithVisibleName, IDisposable, IOzUpdateNotification
    {
        /// <summary>
        /// Null until the power is attached, and set back to null by SafeDispose.
        /// </summary>
        private OzManagedItem _owner = null;
        /// <summary>
        /// Guards Start and Stop so that each runs at most once per start/stop cycle.
        /// </summary>
        private bool _started = false;

        #region Catch up with owner (PowerHost)

        #region Owner, PowerHost

        public OzManagedItem Owner
        {
            get { return _owner; }
            set
            {
                // The field is stored even when the value is null, so assigning null detaches the
                // power; the log source copy and the OwnerSet hook run only for a real owner.
                _owner = value;
                if (value == null)
                    return;
                M.LogSource = _owner.M.LogSource;

                OwnerSet();
            }
        }

        public OzPowerHost PowerHost
        {
            // The owner must implement IOzPowerHost; an owner of any other type fails this cast.
            get { return ((IOzPowerHost)_owner).PowerHost; }
        }

        /// <summary>
        /// The default accepts every owner; subclasses can narrow which items may carry this power.
        /// </summary>
        public virtual bool OwnerAllowed(OzManagedItem owner)
        {
            return true;
        }

        protected virtual void OwnerSet()
        {
        }

        public void UpdateOwner()
        {
            // Save calls this so that the owner goes through a master update from its item manager
            // after its PowerData changes.
            OzItemManager im = _owner.M.GetItemManager() as OzItemManager;
            im.MasterUpdate(_owner, true);
        }

        #endregion

        #region OnUpdated

        /// <summary>
        /// Sealed so an unattached power (no owner yet) skips Loaded handling; subclasses
        /// override HandleOnUpdated2 instead.
        /// </summary>
        protected sealed override bool HandleOnUpdated(OzUpdateEventType type)
        {
            if (type == OzUpdateEventType.Loaded && _owner == null)
                return true;
            return HandleOnUpdated2(type);
        }

        protected virtual bool HandleOnUpdated2(OzUpdateEventType type)
        {
            return true;
        }
        #endregion


        #region LogSource

        public OzLogSource LogSource
        {
            get
            {
                return _owner.M.LogSource;
            }
        }
        #endregion

        #endregion

        #region Lifetime

        public void DoStart()
        {
            if (_started)
                return;

            // The flag is set before Start runs, so a nested DoStart made during Start returns at
            // once; if Start throws, the flag stays set.
            _started = true;
            Start();
        }

        public void DoStop()
        {
            if (!_started)
                return;

            // The flag is cleared before Stop runs, so a repeated DoStop, including one made from
            // inside Stop, does nothing.
            _started = false;
            Stop();
        }

        public bool IsStarted()
        {
            return _started;
        }

        protected virtual void Start()
        {
        }

        protected virtual void Stop()
        {
        }

        #endregion

        #region Interface

        /// <summary>
        /// <para>It is called when this power is removed from its owner.</para>
        /// </summary>
        public virtual void OwnerUninstalled()
        {
        }

        public virtual List<OzControlTableItem> GetControlTableItems(OzHttpRequestParams r)
        {
            return new List<OzControlTableItem>();
        }

        public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
        {
            return new List<OzProvidedTabPage>();
        }
        #endregion

        #region Notification


        public virtual void GetReadyForUpdate(OzUpdateEventType type)
        {
        }

        /// <summary>
        /// <para>It will be called when the owner is getting ready for Connecting.</para>
        /// </summary>
        public virtual void GetReadyForConnect()
        {
        }

        /// <summary>
        /// <para>It will be called when the owner is getting ready for ConnectionOut.</para>
        /// </summary>
        public virtual void GetReadyForDisConnect()
        {
        }

        public virtual void GetReadyForUninstall()
        {
        }
        #endregion

        /// <summary>
        /// Override this to specify the powers required for a power to work properly.
        /// </summary>
        public virtual Type[] GetDependencies()
        {
            return new Type[0];
        }

        #region View - Admin UI

        protected override string GetName()
        {
            return OzA_NiceTypeName.GetName(GetType());
        }

        [OzA_List("Description", Type = typeof(OzGPC_Container))]
        public virtual OzGPC Description
        {
            get
            {
                // Shows the entity description as a label shortened to 100, with a tooltip.
                return new OzGPC_LabelShortened_ToolTip(EntityDescription.Description, 100);
            }
        }
        #endregion

        #region Disposing
        protected override void SafeDispose()
        {
            // Stops first, while the owner is still attached, so that Stop overrides can still
            // reach the owner and its host.
            DoStop();

            if (Owner == null)
                return;

            Owner = null;
        }
        #endregion

        public override string ToString()
        {
            // For example, a power named Power on owner Host gives "Power (Host)", and a power
            // with no owner gives just "Power".
            return GetName() + (Owner == null ? "" : " (" + Owner.ToString() + ")");
        }

        #region PowerData (load and save)

        private string configPrefix()
        {
            // Uses the runtime type name, so each subclass gets its own key prefix in the shared
            // PowerData map.
            return CyneTraStrings.ToFileName(GetType().Name);
        }

        public string Load(string paramName, string defaultValue = "")
        {
            string result;
            // For a parameter named Port, the key is the converted type name followed by _Port.
            string p = configPrefix() + "_" + paramName;
            // A missing key is written back with the default value, which also updates the owner,
            // so a later Load finds it; an existing value is returned unchanged.
            if (!PowerHost.PowerData.TryGetValue(p, out result))
            {
                result = defaultValue;
                Save(paramName, defaultValue);
            }
            return result;
        }

        public void Save(string paramName, string value)
        {
            string p = configPrefix() + "_" + paramName;
            // A null value leaves any stored entry as it is, yet UpdateOwner still runs; otherwise
            // the entry is added or overwritten.
            if (value != null)
                PowerHost.PowerData.AddOrUpdate(
                    p,
                    value,
                    (key, val) => value
                    );

            UpdateOwner();
        }

        #endregion
    }
}
