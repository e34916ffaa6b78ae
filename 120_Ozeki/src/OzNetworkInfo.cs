/*
 * Tracks the machine's network state as a lazily created shared object. It caches the default IPv4
 * and IPv6 addresses, the interfaces of the default routes, a connected flag and a speed meter,
 * and re-reads them whenever the platform reports an availability or address change. Address and
 * interface queries go to OzNetworkInfo_Mini on Unix-like systems and to OzIpRoutingTable
 * elsewhere. Change callbacks come from NetworkChange, or from an IOzNetworkWatcher on Android.
 * Each callback runs a locked refresh and then raises its own event, while the refresh itself
 * raises the connection-state and default-address events when those values change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Ozeki.Libs.Rex;

namespace Ozeki
{
    public class OzNetworkInfo : IDisposable, IOzNetworkInfo
    {
        /// <summary>
        /// Serializes refreshNetworkProperties, which change callbacks may call concurrently; it is
        /// created in the constructor, so no refresh can run before construction ends.
        /// </summary>
        object _networkInfoReadLock;

        private static readonly object _sync = new object();

        private static volatile OzNetworkInfo _instance = null;

        /**
        Stores the last IP address that was returned by OzNetworkInfo.Instance.DefaultIp.ToString()
        */
        string _lastIP;

        public bool IsConnectedToTheNetwork;
        /// <summary>
        /// Starts true, so the first refresh raises OnInternetConnectionAvailabilityChange only
        /// when the machine is found offline.
        /// </summary>
        bool _wasConnectedToTheNetwork = true;

        /// <summary>
        /// Managed wrappers matched by name to the interfaces of the default IPv4 and IPv6 routes;
        /// each is set to null when no default route of its family exists.
        /// </summary>
        public OzManagedNetworkInterface PrimaryIPv4Interface;
        public OzManagedNetworkInterface PrimaryIPv6Interface;

        /// <summary>
        /// The interface of the default IPv4 route.
        /// </summary>
        public NetworkInterface PrimaryNetworkInterface
        {
            // Recomputed from the current routes on every read, not taken from
            // PrimaryIPv4Interface.
            get { return GetDefaultIPv4Interface(); }
        }

        public OzNetworkSpeed Speed;

        public List<IPAddress> GetIPAddresses()
        {
            return OzNetworkInfo_Mini.Instance.GetIPAddresses();
        }

        public List<IPAddress> GetIPv4Addresses()
        {
            return OzNetworkInfo_Mini.Instance.GetIPv4Addresses();
        }

        public List<IPAddress> GetIPv6Addresses()
        {
            return OzNetworkInfo_Mini.Instance.GetIPv6Addresses();
        }

        /// <summary>
        /// IPv4 servers come before IPv6 servers, and each list is read from its own primary
        /// interface.
        /// </summary>
        public List<IPAddress> GetDnsAddresses()
        {
            var ipv4Dns = this.GetIPv4DnsAddresses();
            var ipv6Dns = this.GetIPv6DnsAddresses();

            var allDns = new List<IPAddress>(ipv4Dns.Count + ipv6Dns.Count);
            allDns.AddRange(ipv4Dns);
            allDns.AddRange(ipv6Dns);

            return allDns;
        }

        /// <summary>
        /// Returns an empty list rather than null both when there is no primary IPv4 interface and
        /// when reading its IP properties throws.
        /// </summary>
        public List<IPAddress> GetIPv4DnsAddresses()
        {
            OzManagedNetworkInterface ip4Interface = this.PrimaryIPv4Interface;

            if (ip4Interface == null)
            {
                return new List<IPAddress>();
            }

            try
            {
                return ip4Interface.GetIPProperties()
                    .DnsAddresses
                    .Where(addressInfo => addressInfo.AddressFamily == AddressFamily.InterNetwork)
                    .ToList();
            }
            catch (Exception)
            {
                return new List<IPAddress>();
            }
        }

        public List<IPAddress> GetIPv6DnsAddresses()
        {
            OzManagedNetworkInterface ip6Interface = this.PrimaryIPv6Interface;

            if (ip6Interface == null)
            {
                return new List<IPAddress>();
            }

            try
            {
                return ip6Interface.GetIPProperties()
                    .DnsAddresses
                    .Where(addressInfo => addressInfo.AddressFamily == AddressFamily.InterNetworkV6)
                    .ToList();
            }
            catch (Exception)
            {
                return new List<IPAddress>();
            }
        }

        public IPAddress DefaultIP { get; private set; }
        public IPAddress DefaultIPv6 { get; private set; }

        /// <summary>
        /// Unix-like systems are answered by OzNetworkInfo_Mini; elsewhere the route table answers,
        /// using the lowest-metric default route of the preferred family first and falling back to
        /// a loopback address of that family.
        /// </summary>
        public IPAddress GetDefaultIPAddress(bool preferIPv6 = false)
        {
            if (CyneTraWindows.IsRunningOnUnixLikeSystem())
            {
                return OzNetworkInfo_Mini.Instance.GetDefaultIPAddress(preferIPv6);
            }

            return OzIpRoutingTable.GetDefaultAddress(preferIPv6);
        }

        /// <summary>
        /// On the route-table path this returns the IPv4 loopback when there is no usable IPv4
        /// default route, with no fallback to IPv6.
        /// </summary>
        public IPAddress GetDefaultIPv4Address()
        {
            if (CyneTraWindows.IsRunningOnUnixLikeSystem())
            {
                return OzNetworkInfo_Mini.Instance.GetDefaultIPAddress(false);
            }

            return OzIpRoutingTable.GetDefaultIpv4Address();
        }
        
        public IPAddress GetDefaultIPv6Address()
        {
            if (CyneTraWindows.IsRunningOnUnixLikeSystem())
            {
                return OzNetworkInfo_Mini.Instance.GetDefaultIPv6Address();
            }
            
            return OzIpRoutingTable.GetDefaultIpv6Address();
        }

        /// <summary>
        /// Yields null when the route table has no IPv4 default route, because the null-conditional
        /// turns a missing route into a null interface instead of an exception.
        /// </summary>
        public NetworkInterface GetDefaultIPv4Interface()
        {
            if (CyneTraWindows.IsRunningOnUnixLikeSystem())
            {
                return OzNetworkInfo_Mini.Instance.GetDefaultIPv4Interface();
            }

            return OzIpRoutingTable.GetDefaultIpv4Route()?.Interface;
        }
        
        public NetworkInterface GetDefaultIPv6Interface()
        {
            if (CyneTraWindows.IsRunningOnUnixLikeSystem())
            {
                return OzNetworkInfo_Mini.Instance.GetDefaultIPv6Interface();
            }

            return OzIpRoutingTable.GetDefaultIpv6Route()?.Interface;
        }

        /// <summary>
        /// Android gets no NetworkChange subscription, so the platform watcher is wired to the same
        /// two handlers here; calling this twice attaches each handler twice.
        /// </summary>
        public void subscribeToNetworkChangedOnAndroid(IOzNetworkWatcher watcher)
        {
            watcher.OnNetworkAvailabilityChanged += NetworkChange_NetworkAvailabilityChanged;
            watcher.OnNetworkAddressChanged += NetworkChange_NetworkAddressChanged;
        }

        /// <summary>
        /// Skipped on Android, where subscribeToNetworkChangedOnAndroid takes over; Dispose removes
        /// these handlers through unsubscribeNetworkChanged.
        /// </summary>
        void subscribeNetworkChangedOnWindows()
        {
            if (CyneTraWindows.IsRunningOnAndroid())
            {
                return;
            }

            NetworkChange.NetworkAvailabilityChanged += NetworkChange_NetworkAvailabilityChanged;
            NetworkChange.NetworkAddressChanged += NetworkChange_NetworkAddressChanged;
        }

        void unsubscribeNetworkChanged()
        {
            if (CyneTraWindows.IsRunningOnAndroid())
            {
                return;
            }

            NetworkChange.NetworkAvailabilityChanged -= NetworkChange_NetworkAvailabilityChanged;
            NetworkChange.NetworkAddressChanged -= NetworkChange_NetworkAddressChanged;
        }

        /// <summary>
        /// The refresh runs first so availability listeners read the updated state.
        /// </summary>
        void NetworkChange_NetworkAvailabilityChanged(object sender, EventArgs e)
        {
            this.refreshNetworkProperties();

            CallOnNetworkAvailabilityChanged();
        }

        /// <summary>
        /// The refresh runs first so the address event, the log and the network-environment
        /// notification all see the reloaded interfaces and the updated DefaultIP.
        /// </summary>
        void NetworkChange_NetworkAddressChanged(object sender, EventArgs e)
        {
            this.refreshNetworkProperties();

            CallOnNetworkAddressChanged();
            LogInterfaceChange();

            OzFeatureMyComputer.Instance.CallOnNetworkEnvironmentChanged();
        }

        /// <summary>
        /// Logs every address of every active, non-loopback interface at Warning level, including
        /// addresses that did not change.
        /// </summary>
        void LogInterfaceChange()
        {
            var enabledInterfaces = OzNetworkInterfaceManager.Instance.Select().Query();

            foreach (OzManagedNetworkInterface inter in enabledInterfaces)
            {
                logNewIp(inter);
            }
        }

        void logNewIp(OzManagedNetworkInterface inter)
        {
            if (inter.ConnectionStatus != 0)
            {
                return; //this interface is not acitve
            }

            if (inter.NetworkInterfaceType == NetworkInterfaceType.Loopback)
            {
                return; //this is a loopback interface, not interesting
            }

            foreach (OzIpAddressWithAdapter ipdata in inter.IPAddresses.Select().Query())
            {
                logIpAddressIfInterNetwork(ipdata);
            }
        }

        /// <summary>
        /// Only IPv4 and IPv6 entries are logged; addresses of other families are skipped.
        /// </summary>
        void logIpAddressIfInterNetwork(OzIpAddress ipdata)
        {
            if (ipdata.AddressFamily != AddressFamily.InterNetwork
                && ipdata.AddressFamily != AddressFamily.InterNetworkV6)
            {
                return;
            }

            string addressSource = OzA_NiceTypeName.Get(ipdata.AddressSource);
            string ip = ipdata.IPAddress;
            string dns = string.Join(", ", ipdata.DNSAddresses);
            string gateway = ipdata.DefaultGateway;
            int prefix = ipdata.PrefixLength;

            OzLogger.Log(OzFeatureMyComputer.Instance.LogSource,
            LogLevel.Warning,
            $"Network environment change. New IP address: {ip}/{prefix} ({addressSource}), Gateway: {gateway}, DNS: {dns}");
        }

        /// <summary>
        /// The steps run in dependency order: interfaces are reloaded before the primary ones are
        /// matched, and the connection state and speed then read those primary interfaces.
        /// </summary>
        void refreshNetworkProperties()
        {
            //this may be called from multiple threads.. lock it
            lock (_networkInfoReadLock)
            {
                OzNetworkInterfaceManager.Instance.ReloadInterfaces();
                updatePrimaryInterfaces();
                findOutNetworkConnectionState();
                updateSpeed();

                //update stored ips:
                //ipv4, ipv6
                IPAddress currentIpv4 = this.GetDefaultIPv4Address();
                IPAddress currentIpv6 = this.GetDefaultIPv6Address();

                // The constructor seeds DefaultIP and DefaultIPv6, so this comparison has values
                // on the first refresh; when neither address changed, no event is raised.
                if (this.DefaultIP.Equals(currentIpv4) && this.DefaultIPv6.Equals(currentIpv6))
                {
                    return;
                }

                //notify the user if at least one of the addresses changes
                IPAddress oldIpv4 = this.DefaultIP;
                IPAddress oldIpv6 = this.DefaultIPv6;
                this.DefaultIP = currentIpv4;
                this.DefaultIPv6 = currentIpv6;

                OzDefaultIPAddressChangedParams changedParams = new OzDefaultIPAddressChangedParams
                {
                    OldIPv4 = oldIpv4,
                    NewIPv4 = currentIpv4,
                    OldIPv6 = oldIpv6,
                    NewIPv6 = currentIpv6
                };

                CallOnDefaultIPAddressChanged(changedParams);
            }
        }

        /// <summary>
        ///This event will always be raised if network state is certainly changed.
        /// </summary>
        public event EventHandler OnNetworkAvailabilityChanged;

        void CallOnNetworkAvailabilityChanged()
        {
            OnNetworkAvailabilityChanged.Raise(typeof(OzNetworkInfo), EventArgs.Empty);
        }
        
        /// <summary>
        ///  This event will only be raised if OzNetworkInfo.Instance.DefaultIP is changed.
        /// </summary>
        public event EventHandler<OzEventArgs<string>> OnNetworkAddressChanged;

        void CallOnNetworkAddressChanged()
        {
            string newIp = Instance.DefaultIP.ToString();

            //this property can be queried from lot on places. limit firing event as the address changes
            if (_lastIP == newIp)
            {
                return;
            }

            _lastIP = newIp;

            OnNetworkAddressChanged.Raise(typeof(OzNetworkInfo),
            new OzEventArgs<string>(newIp));
        }

        /// <summary>
        /// parameter is current network connection state
        /// </summary>
        public event EventHandler<OzEventArgs<bool>> OnInternetConnectionAvailabilityChange;

        public void CallOnInternetConnectionStateChanged(bool state)
        {
            this.OnInternetConnectionAvailabilityChange.Raise(this, new OzEventArgs<bool>(state));
        }

        public event EventHandler<OzEventArgs<OzDefaultIPAddressChangedParams>> OnDefaultIPAddressChanged;

        public void CallOnDefaultIPAddressChanged(OzDefaultIPAddressChangedParams changedParams)
        {
            this.OnDefaultIPAddressChanged.Raise(this, new OzEventArgs<OzDefaultIPAddressChangedParams>(changedParams));
        }

        /// <summary>
        /// Raises the connection event only on a transition, comparing against the previously
        /// remembered state.
        /// </summary>
        void findOutNetworkConnectionState()
        {
            //no internet connection if there is no network interface that is available
            IsConnectedToTheNetwork = isNetworkConnectionUp();

            //have changed
            if (_wasConnectedToTheNetwork != IsConnectedToTheNetwork)
            {
                _wasConnectedToTheNetwork = IsConnectedToTheNetwork;
                CallOnInternetConnectionStateChanged(IsConnectedToTheNetwork);
            }
        }

        /// <summary>
        /// Counting as connected needs both the operating system's availability flag and at least
        /// one default-route interface.
        /// </summary>
        bool isNetworkConnectionUp()
        {
            //no internet connection if there is no network interface that is available
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                return false;
            }
                        
            return PrimaryIPv4Interface != null || PrimaryIPv6Interface != null;
        }

        /// <summary>
        /// Only a SocketException counts as offline; any other exception from the lookup reaches
        /// the caller.
        /// </summary>
        public static bool IsNetworkConnectionUpUsingDNS()
        {
            //if dns lookup works, the connection is up!
            try
            {
                Dns.GetHostEntry("www.google.com");
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        /// <summary>
        /// First throws when no managed interface has the route interface's name. The exception is
        /// logged and the failing field keeps its previous value, and a failure on the IPv4 lookup
        /// also leaves the IPv6 field unchanged.
        /// </summary>
        private void updatePrimaryInterfaces()
        {
            try
            {
                var ipv4Interface = GetDefaultIPv4Interface();
                PrimaryIPv4Interface = ipv4Interface != null ? 
                    OzNetworkInterfaceManager.Instance.Select().Where(ni => ni.Name == ipv4Interface.Name).First() 
                    : null;

                var ipv6Interface = GetDefaultIPv6Interface();
                PrimaryIPv6Interface = ipv6Interface != null ? 
                    OzNetworkInterfaceManager.Instance.Select().Where(ni => ni.Name == ipv6Interface.Name).First()
                    : null;
            }
            catch (Exception e)
            {
                OzLogger.Log(OzFramework.LogSource, LogLevel.Warning,
                     "Error updating primary interfaces: " + e.Message);
            }
        }

        private void constructSpeed()
        {
            Speed = new OzNetworkSpeed(1000);
        }

        /// <summary>
        /// Only the primary IPv4 interface feeds the speed meter, and Android skips the update.
        /// </summary>
        private void updateSpeed()
        {
            if (CyneTraWindows.IsRunningOnAndroid())
            {
                return;
            }

            Speed.UpdateNetworkInterface(PrimaryIPv4Interface);
        }

        private void disposeSpeed()
        {
            Speed = null; //dispose
        }

        /// <summary>
        /// Double-checked creation: the object is built and initialized inside the lock and
        /// assigned to _instance only afterwards, so Init, with its first refresh and event
        /// subscription, runs once.
        /// </summary>
        public static OzNetworkInfo Instance
        {
            get
            {
                if (_instance != null)
                {
                    return _instance;
                }

                lock (_sync)
                {
                    if (_instance != null)
                        return _instance;

                    OzNetworkInfo instance = new OzNetworkInfo();
                    instance.Init();
                    _instance = instance;
                }

                return _instance;
            }
        }
        
        /// <summary>
        /// Replaces the shared instance directly, bypassing the construction and Init path that
        /// Instance follows.
        /// </summary>
        public static void SetInstance(OzNetworkInfo instance)
        {
            _instance = instance;
        }

        /// <summary>
        /// The default addresses are seeded before Init's refresh compares against them; the
        /// refresh lock is created last, which is still before Init can use it.
        /// </summary>
        protected OzNetworkInfo()
        {
            constructSpeed();
            DefaultIP = this.GetDefaultIPv4Address();
            DefaultIPv6 = this.GetDefaultIPv6Address();
            _networkInfoReadLock = new object();
        }

        void Init()
        {
            this.refreshNetworkProperties();

            this.subscribeNetworkChangedOnWindows();
        }

        /// <summary>
        /// Detaches the NetworkChange handlers and drops the speed meter; handlers attached through
        /// subscribeToNetworkChangedOnAndroid stay attached.
        /// </summary>
        public void Dispose()
        {
            unsubscribeNetworkChanged();
            this.disposeSpeed();
        }
    }
}
