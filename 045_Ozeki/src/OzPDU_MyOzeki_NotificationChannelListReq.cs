/*
 * Request body serialized to JSON under the attribute keys; it identifies the device by API key
 * hash, device ID, device token, name and app version.
 */
namespace Ozeki
{
    internal class OzPDU_MyOzeki_NotificationChannelListReq
    {
        [Newtonsoft.Json.JsonProperty("apiKeyHash")]
        public string ApiKeyHash;

        [Newtonsoft.Json.JsonProperty("deviceId")]
        public string DeviceId;

        [Newtonsoft.Json.JsonProperty("deviceToken")]
        public string DeviceToken;

        [Newtonsoft.Json.JsonProperty("deviceName")]
        public string DeviceName;

        [Newtonsoft.Json.JsonProperty("appVersion")]
        public string AppVersion;
    }
}
