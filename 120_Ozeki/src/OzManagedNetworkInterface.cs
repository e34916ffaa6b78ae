using System;
using System.Net.NetworkInformation;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// A network adapter of the computer as a managed item, with its IP addresses. The adapter
    /// data comes from the platform (see OzNetworkInterface); this base reports nothing of its own.
    /// </summary>
    [OzA_NiceTypeName("Network interface", Plural = "Network interfaces")]
    [DataContract(Name = "OzManagedNetworkInterface", Namespace = "Ozeki")]
    public class OzManagedNetworkInterface : OzManagedItemWithName
    {
        /// <summary>
        /// Connected is 0: the callers test a status against 0 for an active interface.
        /// </summary>
        public enum ConnectionState : byte
        {
            Connected = 0,
            Disconnected = 1
        }

        /// <summary>
        /// The IP addresses of the adapter.
        /// </summary>
        public OzIPAddressManager IPAddresses { get; private set; } = new OzIPAddressManager();

        public OzManagedNetworkInterface()
        {
        }

        public OzManagedNetworkInterface(string name)
        {
            Name = name;
        }

        [OzA_List("Description")]
        public virtual string Description
        {
            get { return string.Empty; }
        }

        public virtual PhysicalAddress PhysicalAddress
        {
            get { return PhysicalAddress.None; }
        }

        /// <summary>
        /// Bits per second.
        /// </summary>
        public virtual long Speed
        {
            get { return 0; }
        }

        public virtual NetworkInterfaceType NetworkInterfaceType
        {
            get { return NetworkInterfaceType.Unknown; }
        }

        [OzA_List("Status")]
        public virtual ConnectionState ConnectionStatus
        {
            get { return ConnectionState.Disconnected; }
        }

        public virtual IPInterfaceProperties GetIPProperties()
        {
            return null;
        }

        public virtual IPv4InterfaceStatistics GetIPv4Statistics()
        {
            return null;
        }
    }
}
