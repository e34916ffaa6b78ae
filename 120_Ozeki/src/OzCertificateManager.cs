/*
 * Provides one lazily created, shared manager for certificate items. On first access to Instance,
 * the private constructor registers this manager as the default for OzCertificate and requires
 * unique names. When config directory encryption is on, it sets a security key from
 * ZaltaVel.PasswordFromHardwareID. Last, it makes the collection persistent under the certificate
 * directory.
 */
namespace Ozeki
{
    public class OzCertificateManager : OzItemManager<OzCertificate>
    {
        private static OzCertificateManager _instance;

        private static readonly object _sync = new object();

        public static OzCertificateManager Instance
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once the manager exists,
                // and the inner test stops two threads that both saw null from building two
                // managers.
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzCertificateManager();
                        }
                    }
                }
                return _instance;
            }
        }

        private OzCertificateManager()
        {
            OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzCertificate), this, true);
            OzLogger.Log(M.LogSource, LogLevel.DEBUG, "Loading certificates");
            Name = "Certificates";
            AddConstraint_UniqueName();
            if (OzFeatureEncryption.EncryptConfigDirectory)
            {
                // The key is set before MakePersistent below, so it is already in place when
                // persistence is set up.
                this.SetSecurityKey(ZaltaVel.PasswordFromHardwareID);
            }
            MakePersistent(new string[] { OzCertificate.Dir, "Registered", "Cert_" });
            OzLogger.Log(M.LogSource, LogLevel.DEBUG, "Certificates loaded");
        }
    }
}
