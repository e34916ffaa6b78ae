using System.Collections.Concurrent;
using System.Security.Cryptography.X509Certificates;

namespace Ozeki
{
    /// <summary>
    /// Remembers, by thumbprint, how the private key of each certificate the Windows certificate
    /// provider loaded is stored, until the key is removed.
    /// </summary>
    public class OzCertificatePrivateKeyInfoManager
    {
        public static OzCertificatePrivateKeyInfoManager Instance { get; } = new OzCertificatePrivateKeyInfoManager();

        private readonly ConcurrentDictionary<string, OzCertificateKeyStorageMode> _keyStorageModes = new ConcurrentDictionary<string, OzCertificateKeyStorageMode>();

        public void RegisterPrivateKeyInfo(X509Certificate2 cert, OzCertificateKeyStorageMode keyStorageMode)
        {
            if (cert == null || !cert.HasPrivateKey)
                return;
            _keyStorageModes[cert.Thumbprint] = keyStorageMode;
        }

        public void RemovePrivateKeyInfo(X509Certificate2 cert)
        {
            OzCertificateKeyStorageMode mode;
            _keyStorageModes.TryRemove(cert.Thumbprint, out mode);
        }
    }
}
