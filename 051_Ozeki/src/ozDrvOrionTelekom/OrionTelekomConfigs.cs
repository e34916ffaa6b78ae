/*
 * Reads the driver's settings from an ozHashtable into public fields, and adapts the core logger
 * to the driver's logger. OrionTelekomConfig.Configure runs six steps in a fixed order, and each
 * step validates one group of keys through OzValueValidator, with a default value and the shared
 * error builder. The three secret settings (account password, certificate password and proxy
 * password) share one rule. A stored value with the "_ENC_" prefix is decrypted into the field,
 * while a plain value stays in the field and its property value is replaced by "_ENC_" followed by
 * the encrypted text. OzLogConsumerNg turns each log message into one prefixed line for OzLogger.
 */
using System;
using System.Linq;
using System.Text;
using CyneTra;
using ozConnectionAPI;
using System.Collections;

namespace ozDrvOrionTelekom
{
    /// <summary>
    /// Holds the parsed settings as public fields that are filled only by Configure; until
    /// Configure has run they keep their type defaults.
    /// </summary>
    class OrionTelekomConfig
    {
        /// <summary>
        /// Supplies SmsServer, whose Encrypt and Decrypt methods are used for every secret setting.
        /// </summary>
        private OzConnectionEventsImpl _owner;
        private OzLogger _logger;

        public string PhoneNumber;
        public bool PhoneNumberOverridable;

        public string Username;
        public string Password;

        public string WebServerPrefix;
        public bool EnableIncomingSms;
        public bool EnableReceivingDeliveryReports;
        public string WebServerCertificatePath;
        public string WebServerCertificatePassword;

        public bool IsIpFilteringEnabled;
        public string AllowedIpAddresses;

        public string ProxyHost;
        public int ProxyPort;
        public string ProxyUsername;
        public string ProxyPassword;


        public OrionTelekomConfig(OzConnectionEventsImpl owner, OzLogger logger)
        {
            _owner = owner;
            _logger = logger;
        }

        public void Configure(ozHashtable settings, StringBuilder error)
        {
            // Every step receives the same error builder, so problems from all groups are gathered
            // in one pass instead of stopping at the first.
            this.configureIdentification(settings, error);
            this.configureCredentials(settings, error);
            this.configureWebServer(settings, error);
            this.configureWebServerCertificate(settings, error);
            this.configureIpFiltering(settings, error);
            this.configureProxy(settings, error);
        }


        private void configureIdentification(ozHashtable settings, StringBuilder error)
        {
            OzValueProperties prop = OzValueValidator.CheckValue(_logger, "tbPhoneNumber", settings, null,
                "+361000000000", false, true, false, 
                OzValueValidator.ValueCheckNonEmpty, false, error);
            this.PhoneNumber = prop.GetStringParamValue;

            prop = OzValueValidator.CheckValueOnOffOff(_logger, "cbPhoneNumberOverridable", settings, error);
            this.PhoneNumberOverridable = prop.GetBoolParamValue;
        }

        private void configureCredentials(ozHashtable settings, StringBuilder error)
        {
            OzValueProperties prop = OzValueValidator.CheckValue(_logger, "tbUsername", settings, null,
                "", false, true, false,
                OzValueValidator.ValueCheckNonEmpty, false, error);
            this.Username = prop.GetStringParamValue;

            prop = OzValueValidator.CheckValue(_logger, "tbPassword", settings, null, "",
                false, true, false, OzValueValidator.ValueCheckGeneral, false, error);
            this.Password = prop.GetStringParamValue;
            // An empty password skips both encryption and decryption, so it is never stored with
            // the prefix.
            if (string.IsNullOrEmpty(this.Password))
            {
                return;
            }

            // For a value "_ENC_x", the 5-character prefix is stripped and only x is decrypted. In
            // both branches the field ends up holding the plaintext.
            if (this.Password.StartsWith("_ENC_"))
            {
                this.Password = _owner.SmsServer.Decrypt(this.Password.Substring("_ENC_".Length));
            }
            else
            {
                // Only the property value changes here; the field keeps the plaintext that was
                // just read.
                prop.ParamValue = "_ENC_" + _owner.SmsServer.Encrypt(this.Password);
            }
        }

        private void configureWebServer(ozHashtable settings, StringBuilder error)
        {
            OzValueProperties prop = OzValueValidator.CheckValue(_logger, "tbWebServerPrefix", settings, null,
                "https://+:9010/", false, true, false, OzValueValidator.ValueCheckGeneral, false, error);
            this.WebServerPrefix = prop.GetStringParamValue;

            prop = OzValueValidator.CheckValueOnOffOff(_logger, "cbEnableIncomingSms", settings, error);
            this.EnableIncomingSms = prop.GetBoolParamValue;

            prop = OzValueValidator.CheckValueOnOffOff(_logger, "cbEnableReceivingDeliveryReports", settings, error);
            this.EnableReceivingDeliveryReports = prop.GetBoolParamValue;
        }

        private void configureWebServerCertificate(ozHashtable settings, StringBuilder error)
        {
            OzValueProperties prop = OzValueValidator.CheckValue(_logger, "tbWebServerCertificatePath", settings, null,
                "", true, true, false, OzValueValidator.ValueCheckGeneral, false, error);
            this.WebServerCertificatePath = prop.GetStringParamValue;

            prop = OzValueValidator.CheckValue(_logger, "tbWebServerCertificatePassword", settings, null,
                "", true, true, false, OzValueValidator.ValueCheckGeneral, false, error);
            this.WebServerCertificatePassword = prop.GetStringParamValue;
            // Same empty check and prefix rule as the account password.
            if (string.IsNullOrEmpty(this.WebServerCertificatePassword))
            {
                return;
            }
            if (this.WebServerCertificatePassword.StartsWith("_ENC_"))
            {
                this.WebServerCertificatePassword = _owner.SmsServer.Decrypt(this.WebServerCertificatePassword.Substring("_ENC_".Length));
            }
            else
            {
                prop.ParamValue = "_ENC_" + _owner.SmsServer.Encrypt(this.WebServerCertificatePassword);
            }
        }

        private void configureIpFiltering(ozHashtable settings, StringBuilder error)
        {
            OzValueProperties prop = OzValueValidator.CheckValueOnOffOff(_logger, "cbIsIpFilteringEnabled", settings, error);
            this.IsIpFilteringEnabled = prop.GetBoolParamValue;

            prop = OzValueValidator.CheckValue(_logger, "tbAllowedIpAddresses", settings, null, "82.214.89.118",
                false, true, false, OzValueValidator.ValueCheckGeneral, false, error);
            this.AllowedIpAddresses = prop.GetStringParamValue;
        }

        private void configureProxy(ozHashtable settings, StringBuilder error)
        {
            OzValueProperties prop = OzValueValidator.CheckValue(_logger, "tbProxyHost", settings, null,
                "", true, true, false, OzValueValidator.ValueCheckGeneral, false, error);
            this.ProxyHost = prop.GetStringParamValue;

            // Bounds passed to the port check: 0 through 65535, with 8080 as the default.
            ArrayList minMaxPort = new ArrayList() { 0, 65535 };
            prop = OzValueValidator.CheckValue(_logger, "tbProxyPort", settings, minMaxPort, 8080,
                true, true, false, OzValueValidator.ValueCheckBypassInt32MinMax, true, error);
            this.ProxyPort = prop.GetInt32ParamValue;

            prop = OzValueValidator.CheckValue(_logger, "tbProxyUsername", settings, null, "",
                true, true, false, OzValueValidator.ValueCheckGeneral, false, error);
            this.ProxyUsername = prop.GetStringParamValue;

            prop = OzValueValidator.CheckValue(_logger, "tbProxyPassword", settings, null, "",
                true, true, false, OzValueValidator.ValueCheckGeneral, false, error);
            this.ProxyPassword = prop.GetStringParamValue;
            if (string.IsNullOrEmpty(this.ProxyPassword))
            {
                return;
            }
            // Same prefix rule as the other secrets: decrypt when prefixed, otherwise replace the
            // property value with the encrypted form.
            if (this.ProxyPassword.StartsWith("_ENC_"))
            {
                this.ProxyPassword = _owner.SmsServer.Decrypt(this.ProxyPassword.Substring("_ENC_".Length));
            }
            else
            {
                prop.ParamValue = "_ENC_" + _owner.SmsServer.Encrypt(this.ProxyPassword);
            }
        }
    }

    class OzLogConsumerNg : Ozeki.IOzLogConsumer
    {
        private OzLogger _loggerNg;

        public OzLogConsumerNg(OzLogger loggerNg)
        {
            _loggerNg = loggerNg;
        }

        public void DoLog(Ozeki.OzLogMessage log)
        {
            // A Warning with prefix "P:a" and message "b" becomes "WARNING: P:a b".
            string str = this.getLogLevelPrefix(log) + String.Join(" ", log.LogPrefix, log.LogMessage);
            _loggerNg.Log(str);
        }

        /// <summary>
        /// Reset and Close do nothing; this consumer holds no buffers of its own.
        /// </summary>
        public void Reset() { }

        public void Close() { }

        private string getLogLevelPrefix(Ozeki.OzLogMessage log)
        {
            switch (log.LogLevel)
            {
                case Ozeki.LogLevel.Error: return "ERROR: ";
                case Ozeki.LogLevel.Warning: return "WARNING: ";
                case Ozeki.LogLevel.Info: return "INFO: ";
                case Ozeki.LogLevel.Debug: return "DEBUG: ";
                case Ozeki.LogLevel.Trace: return "TRACE: ";
                case Ozeki.LogLevel.None: return "NONE: ";
                // A level not listed above gets no prefix at all.
                default: return "";
            }
        }
    }
}
