namespace Ozeki
{
    using System.Runtime.Serialization;

    using OzC = Ozeki.FenreRaCluster;
    using System.Net.NetworkInformation;

    /// <summary>
    /// A cluster ip with properties.
    /// </summary>
    [OzA_Icon("ClusterIP_top_menu.png")]
    [DataContract(Name = "OzClusterIP", Namespace = "Ozeki")]
    [OzA_FormHeader(
       ButtonType = OzButtonSet.None,
       DisplayStyle = OzFormStyle.FullForm, 
       DescriptionLabel = 
            "Please enter a cluster IP address. This should be different from the physical "
            +"IP address of your computer. Ozeki Cluster will move this IP address along "
            +"with the services in case of hardware failure.")]
    [OzA_NiceTypeName("Cluster IP address")]
    public class OzClusterIP : OzIpAddress
    {
        private OzClusterBootDelay _bootDelay;

        [DataMember(Name = "BootUpDelay")]
        public OzClusterBootDelay BootDelay
        {
            get { return _bootDelay; }
            set
            {
                if (_bootDelay == value)
                {
                    return;
                }

                _bootDelay = value;
                CallOnPropertyChanged("BootUpDelay");
            }
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="OzClusterIP"/> class.
        /// </summary>
        public OzClusterIP() : this("", "", "", "", "", 120)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OzClusterIP"/> class.
        /// </summary>
        /// <param name="ip">Cluster IP address</param>
        /// <param name="netmask">The netmask.</param>
        /// <param name="gw">The gw.</param>
        /// <param name="dns">The dns.</param>
        /// <param name="altdns">The altdns.</param>
        /// <param name="boottime">The boottime.</param>
        public OzClusterIP(string ip, string netmask, string gw, string dns, string altdns, int boottime = 120)
            : base(ip, string.IsNullOrEmpty(netmask) ? 0 : SubnetMaskToPrefixLength(System.Net.IPAddress.Parse(netmask)), gw, dns, altdns)
        {
            // Create new delay
            _bootDelay = new OzClusterBootDelay(boottime);
        }

        protected override void OnDeserialized()
        {
            base.OnDeserialized();

            // Data saved without a boot delay gets the same 120-second default as the
            // constructors.
            if(BootDelay == null)
            {
                BootDelay = new OzClusterBootDelay(120);
            }
        }
    }
}
