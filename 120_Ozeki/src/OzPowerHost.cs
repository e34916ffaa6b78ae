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
        /// Creates the power, starts it, and saves the owner so the power stays installed.
        /// </summary>
        public OzPower InstallPower(Type powerType, Action<OzPower> initialize = null)
        {
            OzPower power;
            lock (_sync)
            {
                restorePowers();
                power = createPower(powerType);
                if (power == null)
                    return null;

                initialize?.Invoke(power);
                power.DoStart();
            }

            SavePowerData();
            return power;
        }

        /// <summary>
        /// Installs powers already made and set up by the caller (of the given type), starts them
        /// and saves the owner.
        /// </summary>
        public void InstallPower(Type powerType, List<OzPower> powers)
        {
            lock (_sync)
            {
                restorePowers();
                foreach (var power in powers)
                {
                    if (!power.OwnerAllowed(Owner))
                        continue;
                    foreach (var dependency in power.GetDependencies())
                        createPower(dependency);
                    _powers[powerType] = power;
                    power.Owner = Owner;
                    PowersCreated = true;
                    var typeName = powerType.AssemblyQualifiedName;
                    if (!InstalledPowers.Contains(typeName))
                        InstalledPowers.Add(typeName);
                    power.DoStart();
                }
            }

            SavePowerData();
        }

        /// <summary>
        /// Stops and removes the power of the type, so it is no longer installed; saves the owner.
        /// </summary>
        public void UninstallPower(Type powerType)
        {
            OzPower power;
            lock (_sync)
            {
                restorePowers();
                if (!_powers.TryGetValue(powerType, out power))
                    return;
                _powers.Remove(powerType);
                InstalledPowers.Remove(powerType.AssemblyQualifiedName);
            }

            power.GetReadyForUninstall();
            power.DoStop();
            SavePowerData();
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
        /// Saves the owner, and with it PowerData, through its item manager.
        /// </summary>
        public void SavePowerData()
        {
            var im = Owner?.M.GetItemManager() as OzItemManager;
            im?.MasterUpdate(Owner, true);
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

        private OzPower createPower(Type powerType)
        {
            if (_powers.TryGetValue(powerType, out var existing))
                return existing;

            var power = (OzPower)Activator.CreateInstance(powerType);
            if (!power.OwnerAllowed(Owner))
                return null;

            foreach (var dependency in power.GetDependencies())
                createPower(dependency);

            // Registered before the owner is set: OwnerSet may ask the host for its powers.
            _powers[powerType] = power;
            power.Owner = Owner;
            PowersCreated = true;

            var typeName = powerType.AssemblyQualifiedName;
            if (!InstalledPowers.Contains(typeName))
                InstalledPowers.Add(typeName);

            return power;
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
