using System;
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// A generic network service protocol.
    /// </summary>
    /// <remarks>
    /// <para>
    /// <b>Key features</b> include: Provides Auth via OzNetworkServiceAuthentication for login events, logging under the protocol's log source, and inherits base protocol layering from OzP.
    /// </para>
    /// <para>
    /// <b>Framework integration</b>: Serializable via DataContract. Differences from OzP_NetworkServiceWithKeepalive: No keepalive.
    /// </para>
    /// </remarks>
    [DataContract(Name = " OzP_NetworkService", Namespace = "Ozeki")]
    public class OzP_NetworkService : OzP, IOzNetworkServiceAuthentication
    {
        public OzNetworkServiceAuthentication _auth;

        public OzNetworkServiceAuthentication Auth
        {
            get
            {
                // Created lazily so the log source is read from M only when the auth object is
                // first needed.
                if (_auth != null) return _auth;
                _auth = new OzNetworkServiceAuthentication();
                _auth.LogSource = M.LogSource;
                return _auth;
            }
        }

        public OzP_NetworkService() : base ("P:NetworkService")
        {
        }

        public OzP_NetworkService(OzConf_P conf): base (conf, "P:NetworkService (" + conf.Name + ")")
        {
        }
    }
}
