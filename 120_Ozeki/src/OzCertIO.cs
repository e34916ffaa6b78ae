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
        /// Loads a PKCS#12 certificate file; false (and a null certificate) when it cannot be read
        /// with the password.
        /// </summary>
        public static bool TryToLoad(out OzCertificate cert, string path, string password)
        {
            try
            {
                cert = new OzCertificate(LoadPkcs12FromFile(path, password));
                cert.AbsoluteFilePath = path;
                cert.PfxPassword = password;
                return true;
            }
            catch (System.Exception ex)
            {
                OzLoggerAdvanced.LogException(ex, "Certificate " + path + " could not be loaded: ");
                cert = null;
                return false;
            }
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
