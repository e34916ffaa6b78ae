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
    /// SSL bindings: binding puts the certificate into the machine's personal store and binds its
    /// thumbprint to the IP:port with netsh; deleting removes that binding. As on Linux, the
    /// bindings made by this process are kept by port.
    /// </summary>
    class OzHttpSSLBindingManager_Windows : IOzHttpSSLBindingManager
    {
        /// <summary>
        /// The application id netsh records with each binding of this program.
        /// </summary>
        const string AppId = "{5e1d7f3a-4c2b-4f6e-9a8d-0b3c2e1f4a7d}";

        private static readonly ConcurrentDictionary<int, OzCertificate> _bindings = new ConcurrentDictionary<int, OzCertificate>();

        public void BindSslCertToIPPort(X509Certificate2 cert, IPEndPoint endPoint)
        {
            using (X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine))
            {
                store.Open(OpenFlags.ReadWrite);
                store.Add(cert);
            }

            netsh("http delete sslcert ipport=" + endPoint);
            netsh("http add sslcert ipport=" + endPoint + " certhash=" + cert.Thumbprint + " appid=" + AppId);
            _bindings[endPoint.Port] = new OzCertificate(cert);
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
