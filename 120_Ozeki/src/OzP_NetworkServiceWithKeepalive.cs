using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// A network service protocol with keepalive and authentication.
    /// </summary>
    /// <remarks>
    /// <para>
    /// <b>Framework integration</b>: Serializable via DataContract, extends OzP_KeepAlive and adds Auth for login requests via OzNetworkServiceAuthentication.
    /// </para>
    /// </remarks>
    [DataContract(Name = "OzP_NetworkServiceWithKeepalive", Namespace = "Ozeki")]
    public class OzP_NetworkServiceWithKeepalive : OzP_KeepAlive, IOzNetworkServiceAuthentication 
    {
        public OzNetworkServiceAuthentication _auth;
        public OzNetworkServiceAuthentication Auth
        {
            // Created lazily on first access. Unlike OzP_NetworkService, no LogSource is assigned
            // here, so it stays unset unless set elsewhere.
            get { return _auth ?? (_auth = new OzNetworkServiceAuthentication()); }
        }

        public OzP_NetworkServiceWithKeepalive()
        {
        }

        public OzP_NetworkServiceWithKeepalive(OzConf_P_KeepAlive conf) : base (conf)
        {
        }
    }
}
