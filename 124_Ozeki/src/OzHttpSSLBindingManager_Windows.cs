using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;

namespace Ozeki
{
    /// <summary>
    /// On Windows the HTTP listener (http.sys) takes an HTTPS port's certificate from the system's
    /// SSL bindings: binding puts the certificate into the personal store and binds it to the
    /// IP:port (OzCertificate, through netsh), in place of what was bound there; deleting removes
    /// that binding. As on Linux, the bindings made by this process are kept by port.
    /// </summary>
    class OzHttpSSLBindingManager_Windows : IOzHttpSSLBindingManager
    {
        private static readonly ConcurrentDictionary<int, OzCertificate> _bindings = new ConcurrentDictionary<int, OzCertificate>();

        public void BindSslCertToIPPort(X509Certificate2 cert, IPEndPoint endPoint)
        {
            OzCertificate certificate = new OzCertificate(cert);
            certificate.SaveToMyStoreIfNotStored();
            netsh("http delete sslcert ipport=" + endPoint);
            if (certificate.BindToEndPointIfNotBound(endPoint, typeof(OzHttpSSLBindingManager_Windows)))
                _bindings[endPoint.Port] = certificate;
        }

        public void DeleteBindings(params IPEndPoint[] ipEndpoints)
        {
            foreach (IPEndPoint endPoint in ipEndpoints)
            {
                OzCertificate certificateInfo;
                if (_bindings.TryRemove(endPoint.Port, out certificateInfo))
                    netsh("http delete sslcert ipport=" + endPoint);
            }
        }

        public OzSSLBindingInformation ListBindingByEndpoint(IPEndPoint ipPort)
        {
            return ListBindings().FirstOrDefault(binding => binding.IpPort.Port == ipPort.Port);
        }

        public OzCertificate GetBoundCertByPort(int port)
        {
            OzCertificate cert;
            return _bindings.TryGetValue(port, out cert) ? cert : null;
        }

        public OzSSLBindingInformation[] ListBindings()
        {
            List<OzSSLBindingInformation> bindings = new List<OzSSLBindingInformation>();
            foreach (var binding in _bindings)
                bindings.Add(new OzSSLBindingInformation { IpPort = new IPEndPoint(IPAddress.Any, binding.Key), ThumbPrint = binding.Value.X509Cert.Thumbprint });
            return bindings.ToArray();
        }

        static void netsh(string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo("netsh", arguments) { CreateNoWindow = true, UseShellExecute = false };
            using (Process process = Process.Start(info))
                process.WaitForExit();
        }
    }
}
