/*
 * Adapts a System.Net.NetworkInformation.NetworkInterface to the OzManagedNetworkInterface base,
 * so other code reads interface data through overridable members. The wrapped object comes in
 * through the constructor and is kept in the public NetInterface field. Most getters read from
 * that object on every access and cache nothing, so their values follow the operating system's
 * current state.
 */
using System;
using System.Net.NetworkInformation;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// This class encapsulates a NetworkInterface object.
    /// </summary>
    public class OzNetworkInterface : OzManagedNetworkInterface
    {
        /// <summary>
        /// The base constructor receives nif.Name, so a null nif throws NullReferenceException
        /// before the constructor body runs.
        /// </summary>
        public OzNetworkInterface(NetworkInterface nif)
            : base(nif.Name)
        {
            NetInterface = nif;
        }

        public NetworkInterface NetInterface;

        /// <summary>
        /// The ID comes from NetworkInterface.Id, which is separate from the display Name.
        /// </summary>
        protected override string GetID()
        {
            return NetInterface.Id;
        }

        [OzA_List("Name")]
        [DataMember]
        [OzA_SQLColumn("name")]
        [OzA_NiceTypeName("Name")]
        [OzA_Fork(OzA_Fork.ForkMode.CopyReference)]
        public override string Name
        {
            // The name is read directly from the wrapped interface, so a renamed adapter shows its
            // new name on the next read.
            get
            {
                return NetInterface.Name;
            }
            set
            {
                CallOnPropertyChanged("Name");
            }
        }

        public override string Description
        {
            get
            {
                return NetInterface.Description;
            }
        }

        public override PhysicalAddress PhysicalAddress
        {
            get
            {
                return NetInterface.GetPhysicalAddress();
            }
        }

        public override long Speed
        {
            get
            {
                return NetInterface.Speed;
            }
        }

        public override NetworkInterfaceType NetworkInterfaceType
        {
            get
            {
                return NetInterface.NetworkInterfaceType;
            }
        }

        /// <summary>
        /// On android, the interface is always reported as connected.
        /// </summary>
        public override ConnectionState ConnectionStatus
        {
            get
            {
                // Android is checked first, so OperationalStatus is never read there.
                if(OperatingSystem.IsAndroid())
                {
                    return ConnectionState.Connected;
                }

                // Any status other than Up, such as Down, Dormant or Unknown, is reported as
                // Disconnected.
                if(NetInterface.OperationalStatus != OperationalStatus.Up)
                {
                    return ConnectionState.Disconnected;
                }

                return ConnectionState.Connected;
            }
        }

        public override IPInterfaceProperties GetIPProperties()
        {
            return NetInterface.GetIPProperties();
        }

        public override IPv4InterfaceStatistics GetIPv4Statistics()
        {
            return NetInterface.GetIPv4Statistics();
        }

        public override string ToString()
        {
            // For an interface named eth0 this gives "Network interface eth0".
            return "Network interface " + Name;
        }
    }
}
