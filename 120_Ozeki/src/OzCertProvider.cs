// OzCertProvider.cs: Certificate loading and handling abstract class
//
// This class defines the certificate loading and handling interface.
// The actual implementation depends on the operating system and the .NET version.

using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Runtime.CompilerServices;
using System.Net.Security;

#pragma warning disable CS0618 // X509Certificate2.Import is obsolete in .NET 10.

namespace Ozeki
{
    public abstract class OzCertProvider
    {
        /// <summary>
        /// Instance is null until an OS-specific subclass calls SetInstance. Each call replaces the
        /// previous instance.
        /// </summary>
        public static OzCertProvider Instance { get; private set; }

        /// <summary>
        /// Sets the OS-specific implementation instance as the static Instance property.
        /// </summary>
        /// <param name="instance">The implementation instance.</param>
        protected static void SetInstance(OzCertProvider instance)
        {
            // No locking is done here, so the instance should be set once during startup, before
            // other threads read it.
            OzCertProvider.Instance = instance;
        }

        // ================================================================
        // Non-abstract methods – shared across all implementations
        // ================================================================

        /// <summary>
        /// Creates a new X509Certificate2 instance as a deep copy of the given certificate.
        /// The copy is loaded with the specified key storage mode.
        /// </summary>
        /// <param name="cert">The certificate to copy.</param>
        /// <param name="keyStorageMode">Key storage mode for the copy.</param>
        /// <returns>A new X509Certificate2 instance.</returns>
        public virtual X509Certificate2? MakeCopy(X509Certificate2 cert, OzCertificateKeyStorageMode keyStorageMode = OzCertificateKeyStorageMode.NonPersistent)
        {
            // The cast depends on OzCertificateKeyStorageMode values matching X509KeyStorageFlags
            // bit for bit. Adding an enum member without a matching flag value changes how keys
            // are loaded.
            var flags = (X509KeyStorageFlags)keyStorageMode;
            // The round trip through PFX bytes produces an independent certificate and key object
            // in the requested storage mode. Export requires the source key to be exportable,
            // which the load methods here enable for ephemeral keys.
            var loadedCert = X509CertificateLoader.LoadPkcs12(cert.Export(X509ContentType.Pfx), null, flags);
            // The export policy must be set before the key is registered, so that whatever the
            // OS-specific registration does sees a key that can still be exported.
            SetCngKeyPropertyExportPolicy(loadedCert);
            RegisterPrivateKeyInfo(loadedCert, keyStorageMode);
            return loadedCert;
        }

        /// <summary>
        /// Loads an X509Certificate2 from a PKCS#12/PFX file with the seemlessness of the new API.
        /// </summary>
        /// <param name="path">Path to the .pfx/.p12 file.</param>
        /// <param name="password">Password protecting the PFX file.</param>
        /// <param name="keyStorageMode">Key storage mode for the loaded certificate.</param>
        /// <returns>The loaded X509Certificate2 instance, or null if failed.</returns>
        public virtual X509Certificate2? LoadPkcs12FromFile(string path, string? password, OzCertificateKeyStorageMode keyStorageMode = OzCertificateKeyStorageMode.NonPersistent)
        {
            // Null, empty and whitespace paths are rejected before the loader touches the file
            // system.
            ArgumentException.ThrowIfNullOrWhiteSpace(path);
            var flags = (X509KeyStorageFlags)keyStorageMode;
            var loadedCert = X509CertificateLoader.LoadPkcs12FromFile(path, password, flags);
            SetCngKeyPropertyExportPolicy(loadedCert);
            RegisterPrivateKeyInfo(loadedCert, keyStorageMode);
            return loadedCert;
        }

        /// <summary>
        /// Loads all certificate nodes from a PKCS#12/PFX file with the seemlessness of the new API.
        /// </summary>
        /// <param name="path">Path to the .pfx/.p12 file.</param>
        /// <param name="password">Password protecting the PFX file.</param>
        /// <param name="keyStorageMode">Key storage mode for the loaded certificates.</param>
        /// <returns>X509Certificate2Collection, or empty collection if failed.</returns>
        public virtual X509Certificate2Collection LoadPkcs12CollectionFromFile(string path, string? password, OzCertificateKeyStorageMode keyStorageMode = OzCertificateKeyStorageMode.NonPersistent)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(path);
            var flags = (X509KeyStorageFlags)keyStorageMode;
            // Every certificate in the bag is processed, but only those carrying a private key are
            // changed by the policy step.
            var loadedCerts = X509CertificateLoader.LoadPkcs12CollectionFromFile(path, password, flags);
            foreach (var loadedCert in loadedCerts)
            {
                SetCngKeyPropertyExportPolicy(loadedCert);
                RegisterPrivateKeyInfo(loadedCert, keyStorageMode);
            }
            return loadedCerts;
        }

        /// <summary>
        /// Loads an X509Certificate2 from a PKCS#12/PFX file or a DER and PEM certificate file with the seemlessness of the new API.
        /// </summary>
        /// <param name="path">Path to the .pfx/.p12/.crt/.cer/.der/.pem file.</param>
        /// <param name="password">Password protecting the PFX file - only used for .pfx or .p12 files.</param>
        /// <param name="keyStorageMode">Key storage mode for the loaded certificate.</param>
        /// <returns>The loaded X509Certificate2 instance, or null if failed.</returns>
        /// <exception cref="NotSupportedException">Thrown if the file extension is not supported.</exception>
        public virtual X509Certificate2? LoadCertOrPkcs12FromFile(string path, string? password, OzCertificateKeyStorageMode keyStorageMode = OzCertificateKeyStorageMode.NonPersistent)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(path);
            var flags = (X509KeyStorageFlags)keyStorageMode;

            // The format is chosen only by file extension, compared case-insensitively, so
            // "CERT.PFX" is treated as PKCS#12. The file content is never checked against the
            // extension.
            X509Certificate2 loadedCert = Path.GetExtension(path).ToLowerInvariant() switch
            {
                ".pfx" or ".p12" => X509CertificateLoader.LoadPkcs12FromFile(path, password, flags),
                ".cer" or ".crt" or ".pem" or ".der" => X509CertificateLoader.LoadCertificateFromFile(path),
                _ => throw new NotSupportedException($"Unsupported certificate format '{Path.GetExtension(path)}'.")
            };

            // Loaded .pem and .der certificates may also need to have non-persisted keypairs removed manually or able to export the private key to update the server's private key.
            SetCngKeyPropertyExportPolicy(loadedCert, CngExportPolicies.AllowExport | CngExportPolicies.AllowPlaintextExport);

            RegisterPrivateKeyInfo(loadedCert, keyStorageMode);
            return loadedCert;
        }

        /// <summary>
        /// Loads a certificate collection from a PKCS#12/PFX file or a DER and PEM certificate file with the seemlessness of the new API.
        /// </summary>
        /// <param name="path">Path to the .pfx/.p12/.crt/.cer/.der/.pem file.</param>
        /// <param name="password">Password protecting the PFX file - only used for .pfx or .p12 files.</param>
        /// <param name="keyStorageMode">Key storage mode for the loaded certificates.</param>
        /// <returns>X509Certificate2Collection, or empty collection if failed.</returns>
        /// <exception cref="NotSupportedException">Thrown if the file extension is not supported.</exception>
        public virtual X509Certificate2Collection LoadCertOrPkcs12CollectionFromFile(string path, string? password, OzCertificateKeyStorageMode keyStorageMode = OzCertificateKeyStorageMode.NonPersistent)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(path);
            var flags = (X509KeyStorageFlags)keyStorageMode;

            X509Certificate2Collection loadedCerts = Path.GetExtension(path).ToLowerInvariant() switch
            {
                ".pfx" or ".p12" => X509CertificateLoader.LoadPkcs12CollectionFromFile(path, password, flags),
                ".cer" or ".crt" or ".pem" or ".der" => new X509Certificate2Collection { X509CertificateLoader.LoadCertificateFromFile(path) },
                _ => throw new NotSupportedException($"Unsupported certificate format '{Path.GetExtension(path)}'.")
            };

            foreach (var loadedCert in loadedCerts)
            {
                SetCngKeyPropertyExportPolicy(loadedCert);
                RegisterPrivateKeyInfo(loadedCert, keyStorageMode);
            }
            return loadedCerts;
        }

        /// <summary>
        /// Loads an X509Certificate2 from a PKCS#12/PFX byte stream with the seemlessness of the new API.
        /// </summary>
        /// <param name="data">Byte stream of the .pfx/.p12 file.</param>
        /// <param name="password">Password protecting the PFX file.</param>
        /// <param name="keyStorageMode">Key storage mode for the loaded certificate.</param>
        /// <returns>The loaded X509Certificate2 instance, or null if failed.</returns>
        public virtual X509Certificate2? LoadPkcs12(byte[] data, string? password, OzCertificateKeyStorageMode keyStorageMode = OzCertificateKeyStorageMode.NonPersistent)
        {
            // Only null is rejected here. Empty or malformed bytes surface as loader exceptions to
            // the caller.
            ArgumentNullException.ThrowIfNull(data);
            var flags = (X509KeyStorageFlags)keyStorageMode;
            var loadedCert = X509CertificateLoader.LoadPkcs12(data, password, flags);
            SetCngKeyPropertyExportPolicy(loadedCert);
            RegisterPrivateKeyInfo(loadedCert, keyStorageMode);
            return loadedCert;
        }

        /// <summary>
        /// Loads all certificate nodes from a PKCS#12/PFX byte stream with the seemlessness of the new API.
        /// </summary>
        /// <param name="data">Byte stream of the .pfx/.p12 file.</param>
        /// <param name="password">Password protecting the PFX file.</param>
        /// <param name="keyStorageMode">Key storage mode for the loaded certificates.</param>
        /// <returns>X509Certificate2Collection, or empty collection if failed.</returns>
        public virtual X509Certificate2Collection LoadPkcs12Collection(byte[] data, string? password, OzCertificateKeyStorageMode keyStorageMode = OzCertificateKeyStorageMode.NonPersistent)
        {
            // Only null is rejected here. Empty or malformed bytes surface as loader exceptions to
            // the caller.
            ArgumentNullException.ThrowIfNull(data);
            var flags = (X509KeyStorageFlags)keyStorageMode;
            var loadedCerts = X509CertificateLoader.LoadPkcs12Collection(data, password, flags);
            foreach (var loadedCert in loadedCerts)
            {
                SetCngKeyPropertyExportPolicy(loadedCert);
                RegisterPrivateKeyInfo(loadedCert, keyStorageMode);
            }
            return loadedCerts;
        }

        /// <summary>
        /// Registers the private key info of the loaded certificate in the appropriate manner on the OS.
        /// </summary>
        /// <param name="cert">The loaded certificate to register the private key info for.</param>
        /// <param name="keyStorageMode">Key storage mode for the loaded certificate.</param>
        protected virtual void RegisterPrivateKeyInfo(X509Certificate2 cert, OzCertificateKeyStorageMode keyStorageMode)
        {
            // Placeholder - must be overridden by the OS-specific certificate provider if applicable.
        }

        /// <summary>
        /// Sets the CNG key property export policy to allow plaintext export and persistent 
        /// key storage for the given certificate. 
        /// </summary>
        /// <param name="cert">The certificate to set the CNG key property export policy for.</param>
        protected static void SetCngKeyPropertyExportPolicy(X509Certificate2? cert)
        {
            // Both flags are needed so that the plaintext export that MakeCopy relies on is
            // permitted.
            SetCngKeyPropertyExportPolicy(cert, CngExportPolicies.AllowExport | CngExportPolicies.AllowPlaintextExport);
        }

        /// <summary>
        /// Sets the CNG key property export policy to the specified policies for the given certificate. 
        /// This method applies export policies only to ephemeral keys, which are not persisted in the 
        /// CNG key store. 
        /// </summary>
        /// <param name="cert">The certificate to set the CNG key property export policy for.</param>
        /// <param name="policies">The export policies to set for the certificate's CNG key.</param>
        protected static void SetCngKeyPropertyExportPolicy(X509Certificate2? cert, CngExportPolicies policies)
        {
            // Callers must pass a non-null certificate despite the nullable parameter type. A
            // certificate without a private key has nothing to change.
            if (!cert!.HasPrivateKey) return;

            try
            {
                CngKey? key = GetCngKey(cert);
                if (key == null) return;
                // Only ephemeral keys get their export policy changed. Keys stored in the CNG key
                // store are left exactly as the store holds them.
                if (!key.IsEphemeral) return; // Do not modify export policies for non-ephemeral keys.

                // Do not delete perisitent keys, because of the bug in the .NET implementation.

                key.SetProperty(new CngProperty(
                    "Export Policy",
                    BitConverter.GetBytes((int)policies),
                    CngPropertyOptions.None));
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Gets the CNG key from the given certificate.
        /// </summary>
        /// <param name="cert">The certificate to get the CNG key from.</param>
        /// <returns>The CNG key for the certificate.</returns>
        protected static CngKey? GetCngKey(X509Certificate2 cert)
        {
            // Only CNG-backed key objects expose a CngKey. A private key of another type, or one
            // held through a different provider, returns null, and the callers treat that as
            // nothing to do.
            if (cert.GetRSAPrivateKey() is RSACng rsaCng)
            {
                return rsaCng.Key;
            }

            if (cert.GetDSAPrivateKey() is DSACng dsaCng)
            {
                return dsaCng.Key;
            }

            if (cert.GetECDsaPrivateKey() is ECDsaCng ecdsaCng)
            {
                return ecdsaCng.Key;
            }

            return null;
        }

        /// <summary>
        /// Removes the persistent private key for the given certificate.
        /// </summary>
        /// <param name="cert">The certificate for which the private key should be removed.</param>
        public virtual void RemovePersistentPrivateKey(X509Certificate2? cert)
        {
            // A null certificate, or one without a private key, is silently ignored.
            if (cert == null) return;
            if (!cert.HasPrivateKey) return;

            // Any failure inside this call returns false and is dropped, so a caller cannot tell
            // whether a key was actually deleted.
            removePersistentPrivateKey(cert);
        }

        /// <summary>
        /// Removes the persistent private key for the given certificate.
        /// </summary>
        /// <param name="cert">The certificate for which the private key should be removed.</param>
        private bool removePersistentPrivateKey(X509Certificate2? cert)
        {
            try
            {
                // The key types are tried in the order RSA, DSA, ECDsa. The first CNG-backed match
                // is removed and the search stops, so at most one key is deleted per call.
                if (cert.GetRSAPrivateKey() is RSACng rsaCng)
                {
                    RemoveCngKey(rsaCng.Key);
                    return true;
                }
                if (cert.GetDSAPrivateKey() is DSACng dsaCng)
                {
                    RemoveCngKey(dsaCng.Key);
                    return true;
                }
                if (cert.GetECDsaPrivateKey() is ECDsaCng ecdsaCng)
                {
                    RemoveCngKey(ecdsaCng.Key);
                    return true;
                }

                return false;
            }
            catch (Exception)
            { 
                // ignored – just avoid exceptions
                return false;
            }
        }

        /// <summary>
        /// Removes the specified CNG key if it is persistent.
        /// </summary>
        /// <param name="key">The CNG key to remove.</param>
        protected void RemoveCngKey(CngKey? key)
        {
            try
            {
                // Ephemeral keys live only in memory, and an unnamed key has no store entry to
                // address, so only named persisted keys are deleted.
                if (key == null || key.IsEphemeral || string.IsNullOrEmpty(key.KeyName))
                {
                    return;
                }
                // Delete permanently removes the key from the store. Any certificate instance
                // still bound to this key can no longer use its private key.
                key.Delete();
            }
            catch (Exception)
            {
                // ignored – just avoid exceptions
            }
        }
    }
}
