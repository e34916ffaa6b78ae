/*
 * Request body for the notification list; besides the device identity it sends, in knownIds, the
 * notification IDs the client already holds.
 */
namespace Ozeki
{
    internal class OzPDU_MyOzeki_NotificationListReq
    {
        [Newtonsoft.Json.JsonProperty("apiKeyHash")]
        public string ApiKeyHash;

        [Newtonsoft.Json.JsonProperty("deviceId")]
        public string DeviceID;

        [Newtonsoft.Json.JsonProperty("deviceName")]
        public string DeviceName;

        [Newtonsoft.Json.JsonProperty("appVersion")]
        public string AppVersion;

        [Newtonsoft.Json.JsonProperty("knownIds")]
        public string[] KnownIDs;
    }
}
