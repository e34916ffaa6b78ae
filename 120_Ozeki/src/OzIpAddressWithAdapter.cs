using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// An IP address together with the network adapter it is assigned to.
    /// </summary>
    [DataContract(Name = "OzIpAddressWithAdapter", Namespace = "Ozeki")]
    public class OzIpAddressWithAdapter : OzIpAddress
    {
        public OzManagedNetworkInterface Adapter { get; set; }

        [OzA_List("Adapter")]
        public string AdapterName
        {
            get { return Adapter == null ? string.Empty : Adapter.Name; }
        }
    }
}
