/*
 * Server-side SSL settings that reuse the shared SSL configuration, with a Fork that also touches
 * the copied certificate.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Cryptography.X509Certificates;


namespace Ozeki
{
    /// <summary>
    /// Configuration class for the Server SSL.
    /// </summary>
    [DataContract(Name = "OzConf_P_SSLServer", Namespace = "Ozeki")]
    public class OzConf_P_SSLServer : OzConf_P_SSL
    {
        public OzConf_P_SSLServer() { ;}
        public OzConf_P_SSLServer(string name) : base(name) { ;}

        public OzConf_P_SSLServer(string name, X509Certificate2 cert) : base(name, cert) { ;}

        public String Name { get { return "SSL Server://"; } }

        public override object Fork()
        {
            object res = base.Fork();
            // Any exception from reading the fork's certificate is swallowed, including a null
            // certificate or a copy of another type, so Fork returns the base copy regardless.
            try
            {
            	(res as OzConf_P_SSLServer).Certificate.GetFormat();
            }
            catch(System.Exception)
            {
            }
            return res;
        }


    }
}
