/*
 * Binds SSL certificates to ports for Mono's HTTP listener. Each port's certificate and private
 * key are written as files named after the port in .mono/httplistener under the application-data
 * folder. Bindings are tracked in a static dictionary keyed by port alone and shared by all
 * instances, so an endpoint's IP address is ignored and listings report IPAddress.Any. Adding
 * writes files only for a port not yet bound, and deleting removes them only for ports that were
 * bound.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using Mono.Security.Authenticode;

namespace Ozeki
{
    class OzHttpSSLBindingManager_Linux : IOzHttpSSLBindingManager
    {
        private readonly string _path;

        static OzHttpSSLBindingManager_Linux()
        {
            _bindings = new ConcurrentDictionary<int, OzCertificate>();
        }
        public OzHttpSSLBindingManager_Linux()
        {
            string apppath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

            _path = Path.Combine(apppath, ".mono", "httplistener");

            // The directory is created up front so the file writes in BintSslCertToIpPortFile can
            // assume it exists.
            ZenbeNex.CreateDirIfNe(_path);
        }

        public void BindSslCertToIPPort(X509Certificate2 cert, IPEndPoint endPoint)
        {
            // A second binding for an already bound port is ignored: TryAdd fails, and the first
            // certificate and its files stay.
            if (_bindings.TryAdd(endPoint.Port, new OzCertificate(cert)))
            {
                BintSslCertToIpPortFile(cert, endPoint.Port);
            }
        }

        private void BintSslCertToIpPortFile(X509Certificate2 cert, int port)
        {
            string certfile = getCertFile(port);
            string pkey = getPvkFile(port);

            WriteCertificate(certfile, cert.GetRawCertData());

            PrivateKey pk = new PrivateKey();
            // The cast needs an RSA private key. The key goes to <port>.pvk beside the DER
            // certificate in <port>.cer, e.g. 443.pvk and 443.cer.
            pk.RSA = (System.Security.Cryptography.RSA) cert.PrivateKey;

            pk.Save(pkey);
        }


        private static ConcurrentDictionary<int, OzCertificate> _bindings;

        public void DeleteBindings(params IPEndPoint[] ipEndpoints)
        {
            foreach (IPEndPoint endPoint in ipEndpoints)
            {
                OzCertificate certificateInfo;
                if (_bindings.TryRemove(endPoint.Port, out certificateInfo))
                {
                    ZenbeNex.DeleteFile(getCertFile(endPoint.Port));
                    ZenbeNex.DeleteFile(getPvkFile(endPoint.Port));
                }
            }
        }

        public OzSSLBindingInformation ListBindingByEndpoint(IPEndPoint ipPort)
        {
            var queryable = _bindings.Select(binding => new OzSSLBindingInformation { IpPort = new IPEndPoint(IPAddress.Any, binding.Key), ThumbPrint = binding.Value.X509Cert.Thumbprint }).AsQueryable();
            if (queryable.Any(binding => binding.IpPort.Port == ipPort.Port))
            {
                return queryable.First(binding => binding.IpPort.Port == ipPort.Port);
            }
            return null;
        }

        public OzCertificate GetBoundCertByPort(int port)
        {
            // Throws KeyNotFoundException for an unbound port, whereas ListBindingByEndpoint
            // returns null.
            return _bindings[port];
        }

        public OzSSLBindingInformation[] ListBindings()
        {
            List<OzSSLBindingInformation> bindings = new List<OzSSLBindingInformation>();
            foreach (var key in _bindings.Keys)
            {
                bindings.Add(new OzSSLBindingInformation { IpPort = new IPEndPoint(IPAddress.Any, key), ThumbPrint = _bindings[key].X509Cert.Thumbprint });
            }

            return bindings.ToArray();
        }

        string getCertFile(int port)
        {
            return Path.Combine(_path, String.Format("{0}.cer", port));
        }

        string getPvkFile(int port)
        {
            return Path.Combine(_path, String.Format("{0}.pvk", port));
        }


        static void WriteCertificate(string filename, byte[] rawcert)
        {
            // FileMode.Create overwrites an existing file of the same name.
            using (FileStream fs = File.Open(filename, FileMode.Create, FileAccess.Write))
            {
                fs.Write(rawcert, 0, rawcert.Length);
            }
        }
    }
}
