using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// Holds the powers (add-on behaviours) of a managed item and the settings they keep in
    /// PowerData. The installed power types and PowerData are saved with the owner; the power
    /// objects are created again from the saved type names when they are first asked for.
    /// </summary>
    [Serializable]
    [DataContract(Name = "PowerHost", Namespace = "Ozeki")]
    public class OzPowerHost
    {
        [NonSerialized]
        private object _sync = new object();
        [NonSerialized]
        private Dictionary<Type, OzPower> _powers = new Dictionary<Type, OzPower>();

        [DataMember]
        public ConcurrentDictionary<string, string> PowerData { get; private set; } = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// Assembly qualified names of the installed power types, in install order.
        /// </summary>
        [DataMember]
        public List<string> InstalledPowers { get; private set; } = new List<string>();

        [IgnoreDataMember]
        public OzManagedItem Owner { get; set; }

        /// <summary>
        /// True once the powers of the host exist (at least one was created).
        /// </summary>
        [IgnoreDataMember]
        public bool PowersCreated { get; private set; }

        public OzPowerHost(OzManagedItem owner)
        {
            Owner = owner;
        }

        [OnDeserialized]
        private void onDeserialized(StreamingContext context)
        {
            _sync = new object();
            _powers = new Dictionary<Type, OzPower>();
            PowerData ??= new ConcurrentDictionary<string, string>();
            InstalledPowers ??= new List<string>();
        }

        public T GetPower<T>() where T : OzPower
        {
            return GetPower(typeof(T)) as T;
        }

        /// <summary>
        /// The power of the type, or of a type derived from it; null when not installed.
        /// </summary>
        public OzPower GetPower(Type powerType)
        {
            lock (_sync)
            {
                restorePowers();
                if (_powers.TryGetValue(powerType, out var power))
                    return power;
                return _powers.Values.FirstOrDefault(p => powerType.IsInstanceOfType(p));
            }
        }

        public bool HasPower<T>() where T : OzPower
        {
            return HasPower(typeof(T));
        }

        public bool HasPower(Type powerType)
        {
            return GetPower(powerType) != null;
        }

        /// <summary>
        /// The types of the installed powers.
        /// </summary>
        public List<Type> GetPowers()
        {
            lock (_sync)
            {
                restorePowers();
                return _powers.Keys.ToList();
            }
        }

        public T CreatePower<T>() where T : OzPower
        {
            return CreatePower(typeof(T)) as T;
        }

        /// <summary>
        /// Creates the power (after the powers it depends on) unless it exists. Returns null when
        /// the power does not accept the owner.
        /// </summary>
        public OzPower CreatePower(Type powerType)
        {
            lock (_sync)
            {
                restorePowers();
                return createPower(powerType);
            }
        }

        /// <summary>
        /// Creates the power named by its type name (e.g. "OzPowerChat"); null when no such power
        /// type is loaded.
        /// </summary>
        public OzPower CreatePower(string powerTypeName)
        {
            Type powerType = OzReflection.FindTypeByNameCached(powerTypeName);
            if (powerType == null || !typeof(OzPower).IsAssignableFrom(powerType))
                return null;
            return CreatePower(powerType);
        }

        /// <summary>
        /// Creates the power, starts it, and saves the owner so the power stays installed. The
        /// caller may hand over power objects it has already set up (e.g. a webhook power with
        /// its URL): these are installed instead of new ones, for the power and its dependencies.
        /// </summary>
        public OzPower InstallPower(Type powerType, List<OzPower> powers = null)
        {
            OzPower power;
            lock (_sync)
            {
                restorePowers();
                power = createPower(powerType, powers);
                if (power == null)
                    return null;

                power.DoStart();
            }

            SavePowerData();
            return power;
        }

        /// <summary>
        /// Removes the power from its owner: the power gets ready for it, stops and is told that it
        /// was removed; then the owner is saved without it.
        /// </summary>
        public void UninstallPower(Type powerType)
        {
            OzPower power = GetPower(powerType);
            if (power == null)
                return;

            power.GetReadyForUninstall();
            power.DoStop();
            power.OwnerUninstalled();
            removePower(power);
            SavePowerData();
        }

        public void DeletePower<T>() where T : OzPower
        {
            DeletePower(typeof(T));
        }

        /// <summary>
        /// Drops the power from the host (an item whose base class created a power it does not
        /// want). The power is stopped and detached; the owner keeps the change when next saved.
        /// </summary>
        public void DeletePower(Type powerType)
        {
            OzPower power = GetPower(powerType);
            if (power == null)
                return;

            power.DoStop();
            removePower(power);
            power.Owner = null;
        }

        /// <summary>
        /// Drops every power that matches (as DeletePower); returns how many were dropped.
        /// </summary>
        public int Remove(Func<OzPower, bool> match)
        {
            List<OzPower> matching;
            lock (_sync)
            {
                restorePowers();
                matching = _powers.Values.Where(match).ToList();
            }
            foreach (OzPower power in matching)
                DeletePower(power.GetType());
            return matching.Count;
        }

        /// <summary>
        /// The folder of the owner's power files: DataDir/AppData/Powers/&lt;owner type&gt;/&lt;owner ID&gt;.
        /// </summary>
        [IgnoreDataMember]
        public string DataDir
        {
            get
            {
                return System.IO.Path.Combine(
                    ZenbeNex.DataDir,
                    "AppData",
                    "Powers",
                    CyneTraStrings.ToFileName(Owner.EntityDescription.NiceTypeNameFileName),
                    CyneTraStrings.ToFileName(Owner.ID));
            }
        }

        public List<OzProvidedTabPage> GetPowerTabs(OzHttpRequestParams r)
        {
            var tabs = new List<OzProvidedTabPage>();
            foreach (var powerType in GetPowers())
            {
                var power = GetPower(powerType);
                if (power != null)
                    tabs.AddRange(power.GetTabs(r));
            }
            return tabs;
        }

        /// <summary>
        /// Saves the owner, and with it PowerData, through its item manager. An owner not yet in
        /// its manager (a new item on its form, e.g. a password typed there) is saved, PowerData
        /// with it, when it is added.
        /// </summary>
        public void SavePowerData()
        {
            var im = Owner?.M.GetItemManager() as OzItemManager;
            if (im != null && im.ContainsKey(Owner.ID))
                im.MasterUpdate(Owner, true);
        }

        /// <summary>
        /// Tells every power that its owner is about to be removed, then stops it.
        /// </summary>
        public void GetPowers_PrepareForUninstall()
        {
            foreach (var powerType in GetPowers())
            {
                var power = GetPower(powerType);
                if (power == null)
                    continue;

                power.GetReadyForUninstall();
                power.DoStop();
                power.OwnerUninstalled();
            }
        }

        private OzPower createPower(Type powerType, List<OzPower> prepared = null)
        {
            if (_powers.TryGetValue(powerType, out var existing))
                return existing;

            var power = prepared?.FirstOrDefault(p => p != null && p.GetType() == powerType)
                ?? (OzPower)Activator.CreateInstance(powerType);
            if (!power.OwnerAllowed(Owner))
                return null;
            if (Owner is OzC ownerC && !ownerC.CanCreatePower(powerType))
                return null;

            foreach (var dependency in power.GetDependencies())
                createPower(dependency, prepared);

            // Registered before the owner is set: OwnerSet may ask the host for its powers.
            _powers[powerType] = power;
            power.Owner = Owner;
            PowersCreated = true;

            var typeName = powerType.AssemblyQualifiedName;
            if (!InstalledPowers.Contains(typeName))
                InstalledPowers.Add(typeName);

            return power;
        }

        #region Powers registered for owner types

        private class PowerRegistration
        {
            public Type OwnerType;
            public Type PowerType;
            public OzPowerRegistrationMode Mode;
        }

        private static readonly object _registrationSync = new object();
        private static readonly List<PowerRegistration> _registrations = new List<PowerRegistration>();
        private static readonly List<PowerRegistration> _exclusions = new List<PowerRegistration>();

        /// <summary>
        /// Registers a power for the items of the owner type and of the types derived from it. The
        /// mode says when the item gets it: Forced and Dependency on every item (created or
        /// loaded; Dependency powers before the item's own powers), Default only on an item that
        /// is created, so an item may go without it later. A registration made twice counts once.
        /// </summary>
        public static void PowerRegistrationForType(Type ownerType, Type powerType, OzPowerRegistrationMode mode)
        {
            lock (_registrationSync)
                addRegistration(_registrations, ownerType, powerType, mode);
        }

        /// <summary>
        /// Excludes the owner type and the types derived from it from the registrations of the
        /// power made for their base types, whatever their mode (guests go without the account
        /// power that users are forced to have).
        /// </summary>
        public static void PowerExclusionForType(Type ownerType, Type powerType, OzPowerRegistrationMode mode)
        {
            lock (_registrationSync)
                addRegistration(_exclusions, ownerType, powerType, mode);
        }

        private static void addRegistration(List<PowerRegistration> list, Type ownerType, Type powerType, OzPowerRegistrationMode mode)
        {
            if (ownerType == null || powerType == null)
                return;
            if (list.Any(r => r.OwnerType == ownerType && r.PowerType == powerType && r.Mode == mode))
                return;
            list.Add(new PowerRegistration { OwnerType = ownerType, PowerType = powerType, Mode = mode });
        }

        /// <summary>
        /// The power types registered for the owner type in the given mode, without the excluded
        /// ones, in registration order.
        /// </summary>
        public static List<Type> GetRegisteredPowers(Type ownerType, OzPowerRegistrationMode mode)
        {
            lock (_registrationSync)
            {
                return _registrations
                    .Where(r => r.Mode == mode && r.OwnerType.IsAssignableFrom(ownerType))
                    .Select(r => r.PowerType)
                    .Where(p => !_exclusions.Any(e => e.PowerType == p && e.OwnerType.IsAssignableFrom(ownerType)))
                    .Distinct()
                    .ToList();
            }
        }

        /// <summary>
        /// Creates the powers registered for the owner's type: with dependencies true the
        /// Dependency ones, else the Forced ones and, for an item just created, the Default ones.
        /// </summary>
        public void CreateRegisteredPowers(OzCreateAction createAction, bool dependencies)
        {
            var modes = dependencies
                ? new[] { OzPowerRegistrationMode.Dependency }
                : createAction == OzCreateAction.Created
                    ? new[] { OzPowerRegistrationMode.Forced, OzPowerRegistrationMode.Default }
                    : new[] { OzPowerRegistrationMode.Forced };

            foreach (var mode in modes)
                foreach (var powerType in GetRegisteredPowers(Owner.GetType(), mode))
                    CreatePower(powerType);
        }

        #endregion

        private void removePower(OzPower power)
        {
            lock (_sync)
            {
                foreach (var key in _powers.Where(kv => kv.Value == power).Select(kv => kv.Key).ToList())
                    _powers.Remove(key);
                InstalledPowers.Remove(power.GetType().AssemblyQualifiedName);
            }
        }

        /// <summary>
        /// Creates the saved powers that do not exist yet (after loading the owner).
        /// </summary>
        private void restorePowers()
        {
            if (_powers.Count >= InstalledPowers.Count)
                return;

            foreach (var typeName in InstalledPowers.ToList())
            {
                var powerType = Type.GetType(typeName, false);
                if (powerType != null && !_powers.ContainsKey(powerType))
                    createPower(powerType);
            }
        }
    }
}
