/*
 * Holds the three connection settings that Configure reads from the settings table. Main calls
 * Configure from OnConfigure, and OnConnect later refuses to connect if any setting is empty.
 */
using System.Text;
using CyneTra;

namespace ozDrvTropo
{
    internal class TropoConfig
    {
        private OzLogger _ozLogger;

        public string WebServerUrl { get; private set; }

        public string MessagingToken { get; private set; }

        public string SendFromNumber { get; private set; }

        public TropoConfig(OzLogger ozLogger)
        {
            _ozLogger = ozLogger;
        }
        public void Configure(ozHashtable settings, StringBuilder error)
        {
            // The keys match the config form's text box names. The token and phone number fall
            // back to empty strings, so OnConnect fails until both are set.
            var prop = OzValueValidator.CheckValueOptDef(_ozLogger, "tWebServerUrl", settings, @"http://yourIPAddress/NG/receiveSms/", error);
            WebServerUrl = prop.GetStringParamValue;

            prop = OzValueValidator.CheckValueOptDef(_ozLogger, "tMessagingToken", settings, @"", error);
            MessagingToken = prop.GetStringParamValue;

            prop = OzValueValidator.CheckValueOptDef(_ozLogger, "tPhoneNumber", settings, @"", error);
            SendFromNumber = prop.GetStringParamValue;
        }
    }
}
