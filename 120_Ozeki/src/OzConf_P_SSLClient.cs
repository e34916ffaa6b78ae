/*
 * Client-side SSL settings that add a TargetHost string to the shared SSL configuration. The
 * three-argument constructor sets the name, the local certificate and the target host together.
 */
using System.Runtime.Serialization;
using System.Security.Cryptography.X509Certificates;
using System;

namespace Ozeki
{
    /// <summary>
    /// Configuration class for the Client SSL.
    /// </summary>
    [DataContract(Name = "OzConf_P_SSLClient", Namespace = "Ozeki")]
    public class OzConf_P_SSLClient : OzConf_P_SSL
    {
        /// <summary>
        /// This field has no DataMember, so it is lost when the configuration is serialized and
        /// loaded again.
        /// </summary>
        public string TargetHost;

        public OzConf_P_SSLClient() { ;}
        public OzConf_P_SSLClient(string name) : base(name) { ;}

        public OzConf_P_SSLClient(string name, X509Certificate2 cert, string targetHost)
            : base(name, cert)
        {
            TargetHost = targetHost;
        }
        public String Name { get { return "SSL Client://"; } }
    }
}
