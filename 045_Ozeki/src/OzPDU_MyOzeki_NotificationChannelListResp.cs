/*
 * JSON reply carrying a configuration ID and the nested download configuration under the "config"
 * key.
 */
namespace Ozeki
{
    internal class OzPDU_MyOzeki_NotificationChannelListResp
    {
        [Newtonsoft.Json.JsonProperty("configurationId")]
        public string ConfigurationId;

        [Newtonsoft.Json.JsonProperty("config")]
        public OzPDU_MyOzeki_NotificationDownloadConfig Configuration;
    }
}
