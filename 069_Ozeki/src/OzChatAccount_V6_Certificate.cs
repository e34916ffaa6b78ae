/*
 * Provides optional message signing. CertificateConfig is loaded lazily from an encrypted
 * Signature.conf in the account's data directory. signMessage signs only when IsSigner is set and
 * a certificate is present.
 */
using System;
using System.IO;

namespace Ozeki
{
    partial class OzChatAccount
    {
        private void signMessage(OzMessage msg)
        {
            if (!this.IsSigner)
                return;

            Sign(msg);
        }

        /// <summary>
        /// Signs with the X509Cert of the configured certificate. Without a config or a
        /// certificate, the message is left unsigned.
        /// </summary>
        private void Sign(OzMessage message)
        {
            if (this.CertificateConfig == null)
                return;

            if (this.CertificateConfig.Certificate == null)
                return;

            message.Sign(this.CertificateConfig.Certificate.X509Cert);
        }

        private OzCertificate _certificate;
        /// <summary>
        /// Caches CertificateConfig.Certificate. SaveCertficiate resets the cache, so the next read
        /// picks up the config's current certificate.
        /// </summary>
        private OzCertificate Certificate
        {
            get
            {
                if (_certificate != null)
                    return _certificate;

                if (this.CertificateConfig == null)
                    return null;

                _certificate = this.CertificateConfig.Certificate;
                return _certificate;
            }
            set { _certificate = value; }
        }

        private OzConf_Certificate _certificateConfig;
        public OzConf_Certificate CertificateConfig
        {
            get
            {
                if (_certificateConfig != null)
                    return _certificateConfig;

                loadCertificate();
                return _certificateConfig;
            }
            set { _certificateConfig = value; }

        }

        const string certName = "PowerChat_Sign.Certificate";
        /// <summary>
        /// Reads, decrypts and deserializes an existing file. A file that fails to deserialize, or
        /// any exception, yields an empty config that is not written back. Only when the file is
        /// missing is an empty config created and saved through SaveCertficiate.
        /// </summary>
        private void loadCertificate()
        {
            try
            {
                string certDir = Path.Combine(this.DataDir, "PowerChat_Sign", "Certificate");
                string certConfPath = Path.Combine(certDir, "Signature.conf");

                ZenbeNex.CreateDirIfNe(certDir);

                if (File.Exists(certConfPath))
                {
                    _certificateConfig = OzSerialize.Deserialize_Env(OzFeatureEncryption.Decrypt(ZenbeNex.ReadFile(certConfPath)), out string errorMessage) as OzConf_Certificate;
                    if (_certificateConfig == null)
                    {
                        OzLogger.Log(LogSource, LogLevel.Error, "Error while lading certificate. " + errorMessage);
                        _certificateConfig = new OzConf_Certificate();
                        return;
                    }
                }

                if (_certificateConfig != null)
                {
                    return;
                }

                _certificateConfig = new OzConf_Certificate();
            }
            catch (Exception e)
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Error while lading certificate. " + e.Message);
                _certificateConfig = new OzConf_Certificate();
                return;
            }

            SaveCertficiate();
        }

        /// <summary>
        /// Serializes and encrypts the config, then overwrites Signature.conf; errors are logged.
        /// Nothing is written while no config is loaded.
        /// </summary>
        public void SaveCertficiate()
        {
            try
            {
                if (_certificateConfig == null)
                    return;

                string certDir = Path.Combine(this.DataDir, "PowerChat_Sign", "Certificate");
                string certConfPath = Path.Combine(certDir, "Signature.conf");

                ZenbeNex.CreateDirIfNe(certDir);
                var d = OzSerialize.Serialize_Env(_certificateConfig);
                var dd = OzFeatureEncryption.Encrypt(d);
                ZenbeNex.SaveFile(certConfPath, dd);

                _certificate = null;
            }
            catch (Exception e)
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Error while saving certificate. " + e.Message);
            }
        }
    }
}
