/*
 * Reads the Twilio account SID, auth token and web server URL from a settings table, checking each
 * through OzValueValidator, which appends problems to the shared error buffer. Construct with a
 * logger, then call Configure; until then every property holds an empty string. The auth token is
 * kept in plain text here, while its settings entry is rewritten in encrypted form.
 */
using CyneTra;
using System;
using System.Text;

namespace ozDrvTwilio
{
    class TwilioConfig
    {
        public string AccountSID { get; set; }
        public string AuthToken { get; set; }
        public string WebServerUrl { get; set; }
        OzLogger logger;
        public TwilioConfig(OzLogger logger)
        {
            AccountSID = "";
            AuthToken = "";
            WebServerUrl = "";
            this.logger = logger;
        }
        public void Configure(ozHashtable settings, StringBuilder error)
        {
            OzValueProperties valueParams = OzValueValidator.CheckValue(
                logger,
                "AccountSID",
                settings,
                null,
                "",
                true,
                true,
                false,
                OzValueValidator.ValueCheckGeneral,
                false,
                error);
            AccountSID = valueParams.GetStringParamValue;
            valueParams = OzValueValidator.CheckValue(
                logger,
                "AuthToken",
                settings,
                null,
                "",
                true,
                true,
                false,
                OzValueValidator.ValueCheckGeneral,
                false,
                error);
            AuthToken = valueParams.GetStringParamValue;
            // A "_ENC_" prefix marks an encrypted token, so the five prefix characters are
            // stripped before decrypting.
            if (AuthToken.StartsWith("_ENC_"))
            {
                AuthToken = OzCypher.Decrypt(AuthToken.Substring(5), true);
            }
            // Only an existing uppercase key is overwritten, so a plain-text token read from
            // settings is stored back encrypted.
            if (settings.ContainsKey("AUTHTOKEN"))
            {
                settings["AUTHTOKEN"] = "_ENC_" + OzCypher.Encrypt(AuthToken, true);
                valueParams.ParamValue = settings["AUTHTOKEN"];
            }
            valueParams = OzValueValidator.CheckValue(
                logger,
                "WSURL",
                settings,
                null,
                "http://+:8089/",
                true,
                true,
                false,
                OzValueValidator.ValueCheckGeneral,
                false,
                error);
            WebServerUrl = valueParams.GetStringParamValue;
        }
    }
}
