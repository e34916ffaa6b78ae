/*
 * Request body reporting viewed notifications: the same device identity fields as the list
 * request, plus an array of ID and timestamp entries.
 */
namespace Ozeki
{
    internal class OzPDU_MyOzeki_NotificationViewedReq
    {
        [Newtonsoft.Json.JsonProperty("apiKeyHash")]
        public string ApiKeyHash;

        [Newtonsoft.Json.JsonProperty("deviceId")]
        public string DeviceID;

        [Newtonsoft.Json.JsonProperty("deviceName")]
        public string DeviceName;

        [Newtonsoft.Json.JsonProperty("appVersion")]
        public string AppVersion;

        [Newtonsoft.Json.JsonProperty("entries")]
        public OzPDU_MyOzeki_NotificationViewedEntry[] Entries;
    }
}
