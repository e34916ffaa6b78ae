using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Ozeki
{
   /// <summary>
   /// Useful methods to get properties of the network interfaces.
   /// Most methods shown here are applicable for both IP versions -
   /// IPv4 and IPv6. To query a parameter version specific, use one
   /// of the IPv4 or IPv6 methods.
   /// The methods that give prefered results method
   /// it means that the method gives the IP or the interface that the
   /// NIC found to be the default.
   /// </summary>
    public class OzNetworkInfo_Mini : IOzNetworkInfo
    {
        /// <summary>
        /// Returns with a prefered ip address, either
        /// version 6 or version 4, the fallback address is the
        /// loopback.
        /// </summary>
        /// <param name="preferIPv6">Prefer the version 6 address over the version 4 - optional.</param>
        /// <returns>The bets address, either version 6 or version 4, the fallback address is the
        /// loopback.</returns>
        public IPAddress GetDefaultIPAddress(bool preferIPv6 = false)
        {
            // With preferIPv6 the order is IPv6, then IPv4, then ::1; otherwise it is IPv4, then
            // IPv6, then 127.0.0.1. IsLoopback matches either family, so any loopback fallback
            // from the helpers means no address was found.
            if (preferIPv6)
            {
                var ipv6 = GetDefaultIPv6Address();
                if (!IPAddress.IsLoopback(ipv6))
                {
                    return ipv6;
                }

                var ipv4 = GetDefaultIPv4Address();
                if (IPAddress.IsLoopback(ipv4))
                {
                    return IPAddress.IPv6Loopback;
                }

                return ipv4;
            }

            var ipv4Address = GetDefaultIPv4Address();
            if (!IPAddress.IsLoopback(ipv4Address))
            {
                return ipv4Address;
            }

            var ipv6Address = GetDefaultIPv6Address();
            if (IPAddress.IsLoopback(ipv6Address))
            {
                return IPAddress.Loopback;
            }

            return ipv6Address;
        }

        /// <summary>
        /// Returns with the updated internal version of the 
        /// default ipv4 address.
        /// </summary>
        /// <returns>default ipv4 address.</returns>
        public IPAddress GetDefaultIPv4Address()
        {
            // Loopback is returned when no interface qualifies or its address cannot be read.
            var defaultIPv4Interface = GetDefaultIPv4Interface();                      
            if(defaultIPv4Interface == null)
            {
                return IPAddress.Loopback;
            }

            try
            {               
                return defaultIPv4Interface.GetPreferredIPv4Address();
            }
            catch (Exception)
            {
                return IPAddress.Loopback;
            }
        }


        public IPAddress GetDefaultIPv6Address()
        {
            var defaultIPv6Interface = GetDefaultIPv6Interface();
            if (defaultIPv6Interface == null)
            {
                return IPAddress.IPv6Loopback;
            }

            try
            {
                return defaultIPv6Interface.GetPreferredIPv6Address();
            }
            catch (Exception)
            {
                return IPAddress.IPv6Loopback;
            }
        }


        /// <summary>
        /// Returns with the nic that looks like an ipv4
        /// network interface.
        /// </summary>
        /// <returns>the nic that is an ipv4</returns>
        public NetworkInterface GetDefaultIPv4Interface()
        {
            return GetDefaultInterface(AddressFamily.InterNetwork);
        }

        /// <summary>
        /// Returns with the nic that seems like an ipv6
        /// network interface.
        /// </summary>
        /// <returns>The nic that is an ipv6</returns>
        public NetworkInterface GetDefaultIPv6Interface()
        {
            return GetDefaultInterface(AddressFamily.InterNetworkV6);
        }

        /// <summary>
        /// Returns the first interface, in the order the OS lists them, that passes every check
        /// below. With two such interfaces the first listed wins; the result is null when none
        /// qualifies.
        /// </summary>
        private NetworkInterface GetDefaultInterface(AddressFamily addressFamily)
        {
        
            foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
            {
                try
                {
                    // On Android the operational status is not checked.
                    if (!CyneTraWindows.IsRunningOnAndroid() && ni.OperationalStatus != OperationalStatus.Up)
                    {
                        continue;
                    }

                    if (ni.NetworkInterfaceType == NetworkInterfaceType.Loopback ||
                        ni.NetworkInterfaceType == NetworkInterfaceType.Tunnel)
                    {
                        continue;
                    }

                    if (addressFamily == AddressFamily.InterNetwork && !ni.Supports(NetworkInterfaceComponent.IPv4))
                    {
                        continue;
                    }

                    if (addressFamily == AddressFamily.InterNetworkV6 && !ni.Supports(NetworkInterfaceComponent.IPv6))
                    {
                        continue;
                    }

                    IPInterfaceProperties ipInterfaceProperties = ni.GetIPProperties();

                    if (!ipInterfaceProperties.GatewayAddresses.Any(gateway =>
                        gateway.Address.AddressFamily == addressFamily &&
                        !IPAddress.Any.Equals(gateway.Address) &&
                        !IPAddress.IPv6Any.Equals(gateway.Address)))
                    {
                        continue;
                    }


                    return ni;

                }
                catch
                {
                    // An interface whose properties throw is skipped rather than ending the
                    // search.
                    continue;
                }
            }

            return null;

        }

        /// <summary>
        /// Returns with the DNS server addresses as a list of version
        /// 4 and version 6 list of ip addresses. Note that the
        /// default version 6 address is: 
        ///
        /// |-----------|
        /// |fec0:0:0:ffff::3
        /// |fec0:0:0:ffff::2
        /// |fec0:0:0:ffff::1
        /// |-----------|
        ///
        /// Before you use the version 6 dns addresses, you many need to 
        /// clean these up as they are not real addresses.
        ///
        /// To select, either the version 6 or version 4 dns addresses only, use the
        /// methods below ( GetIPv4DnsAddresses / GetIPv6DnsAddresses ).
        ///
        /// </summary>
       /// <returns>The dns server addresses as a list of version
       /// 4 and version 6 list of ip addresses.</returns>
        public List<IPAddress> GetDnsAddresses()
        {
            // IPv4 servers come first, then IPv6. The two lists may come from different
            // interfaces, and duplicates are kept.
            var ipv4Dns = GetIPv4DnsAddresses();
            var ipv6Dns = GetIPv6DnsAddresses();

            var allDns = new List<IPAddress>(ipv4Dns.Count + ipv6Dns.Count);
            allDns.AddRange(ipv4Dns);
            allDns.AddRange(ipv6Dns);

            return allDns;
        }

        public List<IPAddress> GetIPv4DnsAddresses()
        {
            NetworkInterface ni = this.GetDefaultIPv4Interface();
            if(ni == null)
            {
                return new List<IPAddress>();
            }

            // Only DNS servers of the default IPv4 interface are returned; the list is empty when
            // there is none.
            return ni.GetIPProperties().DnsAddresses.Where(addressInfo => addressInfo.AddressFamily == AddressFamily.InterNetwork)
                .ToList();
        }

        public List<IPAddress> GetIPv6DnsAddresses()
        {
            NetworkInterface ni = this.GetDefaultIPv6Interface();
            if (ni == null)
            {
                return new List<IPAddress>();
            }

            return ni.GetIPProperties().DnsAddresses.Where(addressInfo => addressInfo.AddressFamily == AddressFamily.InterNetworkV6)
                .ToList();
        }

        public List<IPAddress> GetIPAddresses()
        {   
            return GetAddresses(null);
        }

        public List<IPAddress> GetIPv4Addresses()
        {
            return GetAddresses(AddressFamily.InterNetwork);
        }

        public List<IPAddress> GetIPv6Addresses()
        {
            return GetAddresses(AddressFamily.InterNetworkV6);
        }

        /// <summary>
        /// Unlike the default-interface lookup, every up interface is included, tunnels too, and no
        /// gateway is required. A null family returns both IPv4 and IPv6. Loopback addresses are
        /// dropped; link-local ones are kept.
        /// </summary>
        private static List<IPAddress> GetAddresses(AddressFamily? addressFamily)
        {
            List<IPAddress> ipAddresses = new List<IPAddress>();

            NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();

            foreach (var ni in networkInterfaces)
            {
                try
                {
                    if (!CyneTraWindows.IsRunningOnAndroid() && ni.OperationalStatus != OperationalStatus.Up)
                    {
                        continue;
                    }

                    var addresses = ni.GetIPProperties().UnicastAddresses
                        .Select(addressInfo => addressInfo.Address)
                        .Where(address => !IPAddress.IsLoopback(address) && (!addressFamily.HasValue || address.AddressFamily == addressFamily.Value))
                        .ToList();

                    // An address found on several interfaces appears once per interface.
                    ipAddresses.AddRange(addresses);
                }
                catch
                {

                }
                
            }
            return ipAddresses;
        }

        #region "Singleton Impl."
        /// <summary>
        /// A static object the class uses to lock against when
        /// ensuring multi-threaded singleton implementation.
        /// </summary>
        private static readonly object _sync = new object();

        /// <summary>
        /// A static instance of the class to implement the
        /// singleton patern.
        /// </summary>
        private static OzNetworkInfo_Mini _instance;

        /// <summary>
        /// Returns with the static wrapper or instance.
        /// </summary>
        public static OzNetworkInfo_Mini Instance
        {
            get
            {
                // The outer check avoids locking once the instance exists. The inner one stops two
                // threads that both passed the outer check from each creating one.
                if(_instance == null )
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzNetworkInfo_Mini();
                        }
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// Private ctor of the singleton class.
        /// </summary>
        private OzNetworkInfo_Mini()
        {

        }

        #endregion Singleton Impl.

    }



}
