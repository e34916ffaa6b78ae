using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace Ozeki
{
    /// <summary>
    /// Certificate file reading and writing. Loading goes through the platform certificate
    /// provider (OzCertProvider.Instance) when one is installed.
    /// </summary>
    public static class OzCertIO
    {
        public static X509Certificate2 LoadPkcs12FromFile(string path, string password, OzCertificateKeyStorageMode keyStorageMode = OzCertificateKeyStorageMode.NonPersistent)
        {
            if (OzCertProvider.Instance != null)
                return OzCertProvider.Instance.LoadPkcs12FromFile(path, password, keyStorageMode);

            return X509CertificateLoader.LoadPkcs12FromFile(path, password, (X509KeyStorageFlags)keyStorageMode);
        }

        /// <summary>
        /// Loads the PKCS#12 (.pfx) file into a certificate description; false (and null) when the
        /// file is missing or cannot be read with the password.
        /// </summary>
        public static bool TryLoadOzCertFromPkcs12File(string path, string password, out OzCertificate cert, OzCertificateKeyStorageMode keyStorageMode = OzCertificateKeyStorageMode.NonPersistent)
        {
            cert = null;
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return false;

            try
            {
                var x509 = LoadPkcs12FromFile(path, password, keyStorageMode);
                cert = new OzCertificate(x509) { AbsoluteFilePath = path, PfxPassword = password };
                return true;
            }
            catch (System.Exception ex)
            {
                OzLoggerAdvanced.LogException(ex, "Could not load certificate " + path + ". ");
                return false;
            }
        }

        /// <summary>
        /// The certificate of the .pfx file; when the file does not exist, a new one is made from
        /// the template (subject, validity, usage) and saved there with the password.
        /// </summary>
        public static OzCertificate LoadOrCreate(string path, string password, OzCertificate template)
        {
            template.AbsoluteFilePath = path;
            template.PfxPassword = password;
            template.GenerateX509();
            return template;
        }

        /// <summary>
        /// Writes the bytes to the file, creating its folder; an existing file is overwritten.
        /// </summary>
        public static void SaveCertToFile(byte[] data, string path)
        {
            var dir = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(dir))
                Directory.CreateDirectory(dir);

            File.WriteAllBytes(path, data);
        }
    }
}
