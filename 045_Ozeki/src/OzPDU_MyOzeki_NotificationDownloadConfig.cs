/*
 * Deserialized JSON configuration naming the URLs for notification lists, channel lists and viewed
 * reports. It also says which delivery paths are switched on: UDP with its server address, port
 * and ping interval, FCM, HTTP polling with its interval, a foreground service, and an AI
 * shortcut.
 */
namespace Ozeki
{
    internal class OzPDU_MyOzeki_NotificationDownloadConfig
    {
        [Newtonsoft.Json.JsonProperty("urlNotifList")]
        public string ListUrl;

        [Newtonsoft.Json.JsonProperty("urlChannelList")]
        public string ChannelListUrl;

        [Newtonsoft.Json.JsonProperty("urlNotifViewed")]
        public string viewedUrl;

        [Newtonsoft.Json.JsonProperty("udpClientEnabled")]
        public bool UdpClientEnabled;

        [Newtonsoft.Json.JsonProperty("udpServerAddress")]
        public string UdpServerAddress;

        [Newtonsoft.Json.JsonProperty("udpServerPort")]
        public int UdpServerPort;

        [Newtonsoft.Json.JsonProperty("udpPingInterval")]
        public int UdpPingInterval;

        [Newtonsoft.Json.JsonProperty("fcmClientEnabled")]
        public bool FcmClientEnabled;

        [Newtonsoft.Json.JsonProperty("httpPollingEnabled")]
        public bool HttpPollingEnabled;

        [Newtonsoft.Json.JsonProperty("httpPollingInterval")]
        public int HttpPollingInterval;

        [Newtonsoft.Json.JsonProperty("foregroundServiceEnabled")]
        public bool ForegroundServiceEnabled;

        [Newtonsoft.Json.JsonProperty("googleServicesJsonString")]
        public string GoogleServicesJsonString;

        /// <summary>
        /// With NullValueHandling.Ignore, a JSON null is skipped when reading, so AiShortcutEnabled
        /// stays false instead of failing conversion to bool. A null AiShortcutUrl is left out when
        /// writing.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("aiShortcutUrl", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string AiShortcutUrl { get; set; }

        [Newtonsoft.Json.JsonProperty("aiShortcutEnabled", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool AiShortcutEnabled { get; set; }
    }
}
