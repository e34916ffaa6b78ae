/*
 * Deletes a certificate's persisted private key on Windows and keeps the key-info registry in
 * step. TakeOver installs this provider. Registration is handed straight to
 * OzCertificatePrivateKeyInfoManager. RemovePersistentPrivateKey first drops the manager's record,
 * then picks a deletion route by the key's runtime type, trying RSA before DSA and CNG before
 * CryptoAPI. When no route matches or reading the key throws, the base implementation runs
 * instead. Each route swallows its own exceptions, so once a route is chosen the key counts as
 * handled even if deletion failed.
 */
using Ozeki;

namespace Ozeki
{
    public class OzCertProvider_Windows : OzCertProvider
    {
        public static void TakeOver()
        {
            OzCertProvider.SetInstance(new OzCertProvider_Windows());
        }

        protected override void RegisterPrivateKeyInfo(
            System.Security.Cryptography.X509Certificates.X509Certificate2 cert,
            OzCertificateKeyStorageMode keyStorageMode)
        {
            // Only delegates: the manager records how the key is stored, and
            // RemovePersistentPrivateKey later removes that record.
            OzCertificatePrivateKeyInfoManager.Instance.RegisterPrivateKeyInfo(cert, keyStorageMode);
        }

        public override void RemovePersistentPrivateKey(
            System.Security.Cryptography.X509Certificates.X509Certificate2 cert)
        {
            // Null certificates and certificates without a private key leave the manager's record
            // untouched, because both checks come before the removal.
            if (cert == null)
                return;

            if (!cert.HasPrivateKey)
                return;

            // The record is dropped before deletion is attempted, so it is gone even when no route
            // below can delete the key.
            OzCertificatePrivateKeyInfoManager.Instance.RemovePrivateKeyInfo(cert);

            // Try Windows-specific method first
            if (removePersistentPrivateKey(cert))
                return;

            // Fall back to base implementation
            base.RemovePersistentPrivateKey(cert);
        }

        /// <summary>
        /// Returns true as soon as the key's concrete type selects a route, whether or not that
        /// route deleted anything. Keys of other algorithms, or of classes other than these four,
        /// give false, so the caller runs the base method.
        /// </summary>
        private bool removePersistentPrivateKey(
            System.Security.Cryptography.X509Certificates.X509Certificate2 cert)
        {
            try
            {
                var rsaKey = System.Security.Cryptography.X509Certificates.RSACertificateExtensions.GetRSAPrivateKey(cert);

                if (rsaKey is System.Security.Cryptography.RSACng rsaCng)
                {
                    removeRsaCngKey(rsaCng.Key);
                    return true;
                }

                if (rsaKey is System.Security.Cryptography.RSACryptoServiceProvider rsaCsp)
                {
                    removeRsaCspKey(rsaCsp);
                    return true;
                }

                // Reached only when the RSA key is null or of another class; a certificate holding
                // a DSA key yields a null RSA key here.
                var dsaKey = System.Security.Cryptography.X509Certificates.DSACertificateExtensions.GetDSAPrivateKey(cert);

                if (dsaKey is System.Security.Cryptography.DSACng dsaCng)
                {
                    removeDsaCngKey(dsaCng.Key);
                    return true;
                }

                if (dsaKey is System.Security.Cryptography.DSACryptoServiceProvider dsaCsp)
                {
                    removeDsaCspKey(dsaCsp);
                    return true;
                }

                return false;
            }
            catch (System.Exception)
            {
                // Any exception from the key getters also sends the caller to the base
                // implementation.
                return false;
            }
        }

        private void removeRsaCngKey(System.Security.Cryptography.CngKey key)
        {
            try
            {
                // Ephemeral or unnamed keys have no persisted storage, so nothing is deleted,
                // although the caller still treats the key as handled.
                if (key == null || key.IsEphemeral || string.IsNullOrEmpty(key.KeyName))
                    return;

                // The name is read first because the CngKey object cannot be used after Delete.
                var keyName = key.KeyName;

                key.Delete();

                // Also clears any CryptoAPI container of the same name in the machine store. If
                // none exists, the constructor creates one, and turning persistence off and
                // calling Clear removes it again, so no container of that name is left either way.
                var csp = new System.Security.Cryptography.CspParameters
                {
                    ProviderType = 1, // RSA
                    KeyContainerName = keyName,
                    Flags = System.Security.Cryptography.CspProviderFlags.UseMachineKeyStore
                };

                using (var rsa = new System.Security.Cryptography.RSACryptoServiceProvider(csp))
                {
                    rsa.PersistKeyInCsp = false;
                    rsa.Clear();
                }
            }
            catch (System.Exception)
            {
            }
        }

        private void removeRsaCspKey(System.Security.Cryptography.RSACryptoServiceProvider csp)
        {
            try
            {
                var info = csp.CspKeyContainerInfo;

                // Only machine-store containers are deleted; a user-store key returns here
                // untouched, yet the caller has already counted it as handled.
                if (!info.MachineKeyStore || string.IsNullOrEmpty(info.KeyContainerName))
                    return;

                // Copying the provider name and type reopens exactly the container that holds the
                // certificate's key.
                var parameters = new System.Security.Cryptography.CspParameters
                {
                    KeyContainerName = info.KeyContainerName,
                    ProviderName = info.ProviderName,
                    ProviderType = info.ProviderType,
                    Flags = System.Security.Cryptography.CspProviderFlags.UseMachineKeyStore
                };

                using (var rsa = new System.Security.Cryptography.RSACryptoServiceProvider(parameters))
                {
                    // With persistence off, Clear releases the key and deletes its container from
                    // the store.
                    rsa.PersistKeyInCsp = false;
                    rsa.Clear();
                }
            }
            catch (System.Exception)
            {
            }
        }

        private void removeDsaCngKey(System.Security.Cryptography.CngKey key)
        {
            try
            {
                // Same steps as removeRsaCngKey, using the DSS/DH provider type for the follow-up
                // container clear.
                if (key == null || key.IsEphemeral || string.IsNullOrEmpty(key.KeyName))
                    return;

                var keyName = key.KeyName;

                key.Delete();

                var csp = new System.Security.Cryptography.CspParameters
                {
                    ProviderType = 13, // PROV_DSS_DH
                    KeyContainerName = keyName,
                    Flags = System.Security.Cryptography.CspProviderFlags.UseMachineKeyStore
                };

                using (var dsa = new System.Security.Cryptography.DSACryptoServiceProvider(csp))
                {
                    dsa.PersistKeyInCsp = false;
                    dsa.Clear();
                }
            }
            catch (System.Exception)
            {
            }
        }

        private void removeDsaCspKey(System.Security.Cryptography.DSACryptoServiceProvider csp)
        {
            try
            {
                var info = csp.CspKeyContainerInfo;

                // Same machine-store rule and container reopening as removeRsaCspKey.
                if (!info.MachineKeyStore || string.IsNullOrEmpty(info.KeyContainerName))
                    return;

                var parameters = new System.Security.Cryptography.CspParameters
                {
                    KeyContainerName = info.KeyContainerName,
                    ProviderName = info.ProviderName,
                    ProviderType = info.ProviderType,
                    Flags = System.Security.Cryptography.CspProviderFlags.UseMachineKeyStore
                };

                using (var dsa = new System.Security.Cryptography.DSACryptoServiceProvider(parameters))
                {
                    dsa.PersistKeyInCsp = false;
                    dsa.Clear();
                }
            }
            catch (System.Exception)
            {
            }
        }
    }
}
